using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Resource that is contained in a product. A resource has effect and can be percieved as a concrete food or drink.
/// </summary>
public class Resource : ReferenceableScriptableObject, IExtractString {

	public Texture resourceTexture;
	[SerializeField]
	private string displayName;
	/// <summary>
	/// The default cost on resources. These are usually multiplied by 0.06f because a shop usually sets a higher price.
	/// </summary>
	public float costs;
	public ConsumableEffect[] effects;

	/// <summary>
	/// Gets the default settings for this resource.
	/// </summary>
	/// <returns>The resource settings.</returns>
	public ResourceSettings getResourceSettings() {
		// A fresh settings object on every call, with percentage at its default of 1.
		return new ResourceSettings{ resource = this };
	}

	/// <summary>
	/// Calculates the interest a person has on this resource
	/// </summary>
	/// <returns>The interest.</returns>
	/// <param name="person">Person.</param>
	public float calculateInterestFor(Person person) {
		float interest = 0;
		foreach(ConsumableEffect effect in effects) {
			// The guard compares the raw need with the interest found so far, but the value stored
			// is the sigmoid of that need. Effects that relieve no need leave interest at 0.
			if(effect.affectedStat == ConsumableEffect.AffectedStat.HUNGER && effect.amount < 0 && person.Hunger > interest) {
				interest = Utility.normalizedSigmoid(0f, 1f, person.Hunger);
			}
			else if(effect.affectedStat == ConsumableEffect.AffectedStat.THIRST && effect.amount < 0 && person.Thirst > interest) {
				interest = Utility.normalizedSigmoid(0f, 1f, person.Thirst);
			}
			else if(effect.affectedStat == ConsumableEffect.AffectedStat.TIREDNESS && effect.amount < 0 && person.Tiredness > interest) {
				interest = Utility.normalizedSigmoid(0f, 1f, person.Tiredness);
			}
			else if(effect.affectedStat == ConsumableEffect.AffectedStat.HAPPINESS && effect.amount > 0 && (1f - person.Happiness) > interest) {
				interest = Utility.normalizedSigmoid(0f, 1f, (1f - person.Happiness));
			}
		}
		return interest;
	}

	public void setDisplayName(string displayName) {
		this.displayName = displayName;
	}

	public string getName() {
		// Returned untranslated, unlike Product.getName.
		return displayName;
	}

	public IEnumerable<string> extractString() {
		yield return displayName;
	}
}
