/*
 * Shows the transport system builder button only while the park has at least one deliveries
 * building; it is checked on Awake and whenever the public method is called.
 */
using UnityEngine;

namespace Parkitect.UI {
	public class UtilityBuildingBuilderWindow : UIWindow {

		[SerializeField]
		private RectTransform transportSystemBuilderButton;
		
		protected override void Awake() {
			base.Awake();
			setTransportSystemBuilderEnabledState();
		}

		public void setTransportSystemBuilderEnabledState() {
			transportSystemBuilderButton.gameObject.SetActive(GameController.Instance.park.deliveriesBuildings.Count>0);
		}
		
	}
}
