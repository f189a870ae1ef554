/*
 * Offers one hire method per staff type; each passes that type's prefab id to the park's
 * spawnPerson, without the costume choice the management tabs offer.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class StaffManagementWindow : UIWindow {
		public void hireJanitor() {
			GameController.Instance.park.spawnPerson(Prefabs.Janitor);
		}

		public void hireHandyman() {
			GameController.Instance.park.spawnPerson(Prefabs.Handyman);
		}

		public void hireMechanic() {
			GameController.Instance.park.spawnPerson(Prefabs.Mechanic);
		}

		public void hireSecurity() {
			GameController.Instance.park.spawnPerson(Prefabs.Security);
		}

		public void hireEntertainer() {
            GameController.Instance.park.spawnPerson(Prefabs.Entertainer);
		}
	}
}
