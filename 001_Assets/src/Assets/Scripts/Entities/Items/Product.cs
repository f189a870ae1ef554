using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Product items, which are bought from ProductShops.
/// </summary>
public abstract class Product : Item, IExtractString {

	/// <summary>
	/// The recipe for this product.
	/// </summary>
	public Ingredient[] ingredients;
	/// <summary>
	/// The default price of this product, e.g. of a new park.
	/// </summary>
	public float defaultPrice;
	[HideInInspector]
	[Serialized]
	public ProductShop boughtFrom;
	[SerializeField]
	private string displayName;
	
	/// <summary>
	/// Calculate how valuable this product could be for guests already considering their stats.
	/// </summary>
	/// <returns>The value.</returns>
	public virtual float calculateValueFor(Person person) {
		// Starting at 0.1 keeps the value above zero even when no effect counts.
		float val = 0.1f;
		foreach(Ingredient ing in ingredients) {
			foreach(ConsumableEffect effect in ing.resource.effects) {
				float effectValue = Mathf.Abs(effect.amount);
				// Only effects that lower hunger, thirst or tiredness, or raise happiness, count,
				// weighted by how much the person needs them. Every other effect adds 0.
				if(effect.affectedStat == ConsumableEffect.AffectedStat.HUNGER && effect.amount < 0) {
					effectValue *= person.Hunger;
				}
				else if(effect.affectedStat == ConsumableEffect.AffectedStat.THIRST && effect.amount < 0) {
					effectValue *= person.Thirst;
				}
				else if(effect.affectedStat == ConsumableEffect.AffectedStat.TIREDNESS && effect.amount < 0) {
					effectValue *= person.Tiredness;
				}
				else if(effect.affectedStat == ConsumableEffect.AffectedStat.HAPPINESS && effect.amount > 0) {
					effectValue *= (1f - person.Happiness);
				}
				else {
					effectValue *= 0f;
				}
				val += effectValue;
			}
		}
		// Example: one effect of -0.5 hunger with hunger 0.6 gives (0.1 + 0.3) * 10 = 4, before
		// the generosity multiplicator.
		return val * 10 * person.getGenerosityMultiplicator();
	}

	public virtual float calculateInterestFor(Person person) {
		float interest = 0f;
		// Interest is the strongest single ingredient's interest, not the sum. It is 0 when there
		// are no ingredients.
		foreach(Ingredient ingredient in ingredients) {
			float interestHere = ingredient.resource.calculateInterestFor(person);
			if(interestHere > interest) {
				interest = interestHere;
			}
		}
		return interest;
	}

	/// <summary>
	/// Rate this product based on its ingredients and on the shop's customized ResourceSettings. Also adds thoughts to persons.
	/// </summary>
	/// <param name="person">Person.</param>
	public virtual void rate(Person person) {
		// Products not bought from a shop get no rating and cause no thoughts.
		if(boughtFrom == null)
			return;
		
		float combinedPercentage = 0;
		int i = 0;
		ProductSettings productSettings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
		foreach(Ingredient ingredient in ingredients) {
			ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
			combinedPercentage += resourceSettings.percentage;
			i += 1;
		}

		float percentage = 1f;
		// Mean of the shop's percentages over the ingredients. With no ingredients it stays at 1.
		if(i > 0) {
			percentage = combinedPercentage / i;
		}

		// Above 0.75 gives a happy thought and 0.25 to 0.75 gives none. Below 0.1 is angry, and
		// that check must come before the sad one for below 0.25.
		float priceRating = person.ratePriceStatisfaction(productSettings.price, calculateValueFor(person));
		// 0 = super overpriced, 0.5 = just right, 1 = super cheap
		if(priceRating > 0.75) {
			person.think(new Thought(I18N.GetString("This {0} from {1} is really worth the money!", getName(), boughtFrom.getCustomizedName()), Thought.Emotion.HAPPY, boughtFrom));
		}
		else if(priceRating < 0.1) {
			person.think(new Thought(I18N.GetString("This {0} from {1} is ridiculously expensive!", getName(), boughtFrom.getCustomizedName()), Thought.Emotion.ANGRY, boughtFrom));
		}
		else if(priceRating < 0.25) {
			person.think(new Thought(I18N.GetString("This {0} from {1} is a bit overpriced.", getName(), boughtFrom.getCustomizedName()), Thought.Emotion.SAD, boughtFrom));
		}

		// Example: percentage 1 and price rating 0.5 give 0.75. The same value goes to the shop
		// and to its settings for this product.
		float goodness = (percentage + priceRating) / 2;
		boughtFrom.receiveRating(goodness);
		(boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this).receiveRating(goodness);
	}

	public override string getName() {
		// displayName is the translation key. extractString yields it untranslated.
		return I18N.GetString(displayName);
	}

	public override string getDescription() {
		if(boughtFrom != null) {
			return I18N.GetString("{0}, bought from {1}", getName(), boughtFrom.getCustomizedName());
		}
		else {
			return base.getDescription();
		}
	}

	public IEnumerable<string> extractString() {
		yield return displayName;
	}
}
