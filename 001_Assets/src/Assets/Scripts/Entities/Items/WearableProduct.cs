using UnityEngine;

/// <summary>
/// Wearable items worn somewhere on a person's body.
/// </summary>
public class WearableProduct : Product {
	
	public enum BodyLocation {
		HEAD,
		FACE, // E.g. a bandana around their face
		BACK  // E.g. a shopping bag
	}

	public enum SeasonalPreference {
		WINTER, SPRING, SUMMER, AUTUMN, NONE
	}
	
	public BodyLocation bodyLocation;
	public TemperaturePreference temperaturePreference;
	public bool hideOnRides; // This gets removed when the person rides some attractions (e.g. hats)
	public bool dontHideHair; // Don't hide hair when the hat is removed
	public SeasonalPreference seasonalPreference = SeasonalPreference.NONE;

	public override float calculateValueFor(Person person) {
		// Fixed value, the same for every person.
		return 5;
	}

	public override float calculateInterestFor(Person person) {

		float interest = 0.5f;

		// The cast relies on WINTER to AUTUMN matching Calendar.Season in order. NONE skips the
		// season check.
		if(seasonalPreference != SeasonalPreference.NONE && Calendar.getSeason() != (Calendar.Season) seasonalPreference) {
			return 0f;
		}
		
		// At most one wearable per body location.
		foreach(WearableProduct ware in person.getFromInventory<WearableProduct>()) {
			if(ware.bodyLocation == bodyLocation) { // If there is already one like that, don't show interest
				return 0f;
			}
		}
		interest *= Utility.getTemperaturePreferenceMultiplicator(temperaturePreference);
		return interest;
	}

}
