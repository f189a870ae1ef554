/*
 * Sets the Toggle image to the enabled or disabled sprite, matching isOn, whenever
 * updateToggleSprite is called; the Toggle is taken from the same object in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class SmoothenToggle : MonoBehaviour {
		public Sprite disabledSprite;
		public Sprite enabledSprite;
		private Toggle toggle;
		
		private void Awake() {
			this.toggle = this.GetComponent<Toggle>();
		}

		public void updateToggleSprite() {
			if (this.toggle.isOn) {
				this.toggle.image.sprite = this.enabledSprite;
			}
			else {
				this.toggle.image.sprite = this.disabledSprite;
			}
		}
	}
}
