using UnityEngine;

public class ParkMap : Product {

	// This item gets very valuable over time because that's how it is in real life, you might actually want one of these to keep track of attractions.
	public override float calculateValueFor(Person person) {
		// Value is the attraction count divided by 4. Fewer than 3 attractions gives the 0.75
		// floor, and 32 or more gives the cap of 8.
		return Mathf.Clamp(GameController.Instance.park.getAttractions().Count * 2f / 8f, 0.75f, 8f); // Rate 8/8 attractions means that a map is really worth
	}

	public override float calculateInterestFor(Person person) {
		if(!(person is Guest) || ((person as Guest).ownsParkMap)) { // This guest already owns a park map
			return 0;
		}
		// Rises linearly with attractions plus shops and peaks at 0.8 from 30 on. For example, 15
		// gives 0.4.
		return Mathf.InverseLerp(0f, 30f, GameController.Instance.park.getAttractions().Count + GameController.Instance.park.getShops().Count) * 0.8f; // Habe a minimum amount of attractions before considering buying a map
	}

}
