using UnityEngine;

/// <summary>
/// Like a ConsumableProduct but with longer duration.
/// </summary>
public abstract class OngoingEffectProduct : Product, ITickedWhileIdleItem{

	public int duration;
	public bool removeFromInventoryWhenDepleted;
	public bool destroyWhenDepleted;

	[Serialized]
	private float usedTime = 0;

	public void tick(Person person) {
		// Because this uses frame time instead of a passed delta, calling it more or less often
		// than once per frame changes the total effect.
		usedTime += Time.deltaTime; // We'll asume this is called every frame.

		// This is checked before any effect is applied. With a positive frame time, a duration of
		// 0 depletes on the first tick and never reaches the division.
		if(usedTime > duration) {
			onDepleted(person);
			return;
		}

		// Get the shop this was bought from
		ProductSettings productSettings = null;
		if(boughtFrom != null) {
			productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		}

		// Increase/Decrease stats of the guest / heal
		foreach(Ingredient ingredient in ingredients) {
			float factor = 1;
			if(productSettings != null) {
				factor = productSettings.getResourceSetting(ingredient.resource).percentage;
			}
			foreach(ConsumableEffect effect in ingredient.resource.effects) {
				// Spreads the amount over the duration. At 60 fps with duration 10, each frame
				// applies 1/600 of factor * defaultAmount.
				effect.applyTo(person, factor * ingredient.defaultAmount * Time.deltaTime / duration);
			}
		}
	}

	public virtual void onDepleted(Person person) {
		if(removeFromInventoryWhenDepleted) {
			person.removeFromInventory(this);
		}
		if(destroyWhenDepleted) {
			Kill();
		}
	}
}
