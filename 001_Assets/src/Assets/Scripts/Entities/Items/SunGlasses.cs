using UnityEngine;

/// <summary>
/// Wearable items worn somewhere on a person's body.
/// </summary>
public class Sunglasses : WearableProduct {

	public override float calculateValueFor(Person person) {
		// Example: cloudiness 0.25 gives 2. Cloudiness at or below 0.0625, including 0 (which
		// divides to infinity), clamps to 8.
		return Mathf.Clamp(0.5f / GameController.Instance.park.weatherController.Month.AverageCloudiness, 1, 8); // 8 is max luxury rating
	}

	public override float calculateInterestFor(Person person) {
		if(!(person is Guest) || (person as Guest).isInInventory<Sunglasses>()) { // Not interested at all
			return 0f;
		}
		if(GameController.Instance.park.weatherController.IsRaining) { // Not interested in wet situations
			return 0;
		}
		// 0.2 under clear skies, down to 0 when fully cloudy.
		return (1f - GameController.Instance.park.weatherController.Month.AverageCloudiness) * 0.2f;
	}

}
