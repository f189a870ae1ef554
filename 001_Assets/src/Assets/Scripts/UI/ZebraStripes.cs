/*
 * Colors each child's Image by cycling through the color array in child order, and redoes this
 * whenever the child list changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class ZebraStripes : UIBehaviour {

		[SerializeField] private Color[] colors;

		private void OnTransformChildrenChanged() {
			updateStripes();
		}

		public void updateStripes() {
			int i = 0;
			foreach (Transform child in transform) {
				Image image = child.GetComponent<Image>();
				if (image != null) {
					image.color = colors[i % colors.Length];
				}

				// Children without an Image still advance the counter, so each color follows
				// position: with two colors, the fourth child gets colors[1].
				i++;
			}
		}
	}
}
