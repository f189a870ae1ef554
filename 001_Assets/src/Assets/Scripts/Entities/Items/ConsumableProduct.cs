using UnityEngine;

/// <summary>
/// Items that can be consumed by guests.
/// </summary>
public class ConsumableProduct : Product, CarriedItem {

	private const float minConsumptionCooldown = 6f; // In seconds
	private const float maxConsumptionCooldown = 10f;

	/// <summary>
	/// How many "bites" it takes to consume this
	/// </summary>
	[Tooltip("How many \"bites\" it takes to consume this")]
	public int portions = 5;
	public TemperaturePreference temperaturePreference;
	public ConsumeAnimation consumeAnimation;
	public GameObject trash;

	[Serialized]
	private int amountsConsumed = 0;
	private float consumptionCooldown;
	
	public enum ConsumeAnimation {
		GENERIC,
		DRINK_STRAW,
		LICK,
		WITH_HANDS
	}

	/// <summary>
	/// Reset the consumption cooldown.
	/// </summary>
	private void resetConsumptionCooldown() {
		// Each gap between bites is drawn anew, between 6 and 10 seconds, so bites come at uneven
		// intervals.
		consumptionCooldown = Random.Range(minConsumptionCooldown, maxConsumptionCooldown);
	}

	public override void onPutInHand(Hand hand) {
		base.onPutInHand(hand);
		// Restart the cooldown here so the first bite comes 6 to 10 seconds after the item is
		// taken in hand.
		resetConsumptionCooldown();
	}

	/// <summary>
	/// Tick this instance for the given person.
	/// </summary>
	/// <param name="person">The person who is carrying this for now.</param>
	/// <param name="deltaTime">The time passed since the last tick.</param>
	public void tick(Person person, float deltaTime) {
		consumptionCooldown -= deltaTime;
		// At most one bite per tick, however far below zero the cooldown falls. The reset in
		// onConsume drops any overshoot.
		if(consumptionCooldown < 0) { // Perform this item's effect
			onConsume(person);
		}
	}

	/// <summary>
	/// Called when a person actually starts consuming this.
	/// </summary>
	/// <param name="person">Person.</param>
	private void onConsume(Person person) {
		// Count the bite before the depletion check below, so the last portion triggers disposal
		// in the same call.
		amountsConsumed += 1;
		resetConsumptionCooldown();

		// Do animation
		switch(consumeAnimation) {
			case ConsumeAnimation.GENERIC:
				person.animator.Play(Person.animationConsumeGeneric);
				break;
			case ConsumeAnimation.DRINK_STRAW:
				person.animator.Play(Person.animationConsumeDrinkStraw);
				break;
			case ConsumeAnimation.LICK:
				person.animator.Play(Person.animationConsumeLick);
				break;
			case ConsumeAnimation.WITH_HANDS:
				person.animator.SetTrigger(Person.animationTriggerConsumeWithHands);
				break;
		}

		// Get the shop this was bought from
		ProductSettings productSettings = null;
		if(boughtFrom != null) {
			productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		}

		// Increase/Decrease stats of the person / heal
		if(ingredients != null) {
			foreach(Ingredient ingredient in ingredients) {
				float factor = 1;
				if(productSettings != null) {
					factor = productSettings.getResourceSetting(ingredient.resource).percentage;
				}
				foreach(ConsumableEffect effect in ingredient.resource.effects) {
					// Each bite applies one share of the ingredient. Example: defaultAmount 10, 5
					// portions, shop percentage 0.8 gives 1.6 per bite and 8 over the whole item.
					effect.applyTo(person, factor * ingredient.defaultAmount / portions);
				}
			}
		}

		// Check if this is being depleted
		if(amountsConsumed >= portions) {
			// The trash is created and put in the inventory before this item is killed and removed
			// from it.
			if(trash != null) {
				Trash thrownAway = Instantiate(trash).GetComponent<Trash>();
				thrownAway.Initialize();
				person.addToInventory(thrownAway);
			}
			animatedKill();
			person.FoodConsumed++;
			person.removeFromInventory(this);
			// Clears a WITH_HANDS trigger the last bite may have set, so it is not left pending
			// once the item is gone.
			person.animator.ResetTrigger(Person.animationTriggerConsumeWithHands);
		}
	}

	public override float calculateInterestFor(Person person) {
		float interest = base.calculateInterestFor(person);
		// Base interest is scaled by how well the temperature preference suits the conditions.
		interest *= Utility.getTemperaturePreferenceMultiplicator(temperaturePreference);
		return interest;
	}

}
