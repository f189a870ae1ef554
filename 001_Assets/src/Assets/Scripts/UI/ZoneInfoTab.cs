/*
 * Shows a zone's color and area. A picked color is written back to the zone, and the area text is
 * refreshed every five seconds of real time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class ZoneInfoTab : ObjectInfoTab<Zone> {

		[SerializeField]
		private UIColorPickerButton colorPickerButton;

		[SerializeField]
		private Text zoneInfoText;

		public override void setObject(Zone zone) {
			base.setObject(zone);

			colorPickerButton.setColorSlots(new Color[] {zone.Color});
			colorPickerButton.OnColorsChanged += newColors => {
				getObject().Color = newColors[0];
			};
			
			// Stopping first leaves only one refresh loop running when the tab is given another
			// zone.
			StopAllCoroutines();
			StartCoroutine(updateZoneInfoUI());
		}

		private IEnumerator updateZoneInfoUI() {
			while (true) {
				int tiles = getObject().getLandPatches().Count;
				// Each land patch counts as 3 m by 3 m, so 4 patches give 36 square meters.
				float sqMeters = tiles*Mathf.Pow(3f,2);
				string infoText = I18N.GetString("Area: {0}",TextUtility.formatArea(sqMeters)); 
				zoneInfoText.text = infoText;
				yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(5));
			}
		}

		public void focusCamera() {
			GameController.Instance.cameraController.panTo(getObject().getCenterPoint());
		}

		public void remove(RectTransform buttonRectTransform) {
			ConfirmationBubble.launch(buttonRectTransform,()=>getObject().remove());
		}
		
	}
}
