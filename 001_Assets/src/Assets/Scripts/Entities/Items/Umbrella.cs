using UnityEngine;

public class Umbrella : Product {

	public override float calculateValueFor(Person person) {
		// 10 / 0.16666667 is about 60, so value is rain chance times 60, clamped to 1..15. A
		// chance of 0.25 reaches the cap.
		return Mathf.Clamp(GameController.Instance.park.weatherController.Month.RainChance * 10/0.16666667f, 1, 15);
	}

	public override float calculateInterestFor(Person person) {
		if(!(person is Guest) || (person as Guest).isInInventory<Umbrella>()) { // Not interested at all
			return 0f;
		}
		if(GameController.Instance.park.weatherController.IsRaining) { // Really interested if it's raining
			return 0.8f;
		}
		return 0.05f; // Mild interest on other occasions
	}

}
