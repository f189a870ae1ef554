/*
 * Remembers which toggles in the group were on, so the group can be switched off and restored
 * later. A second push is ignored until restoreState runs, and restoring only switches the toggles
 * back on if no other toggle is on.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrackBuilderToggleGroup : ToggleGroup {
		private readonly List<Toggle> activeToggles = new List<Toggle>();

		public void pushState() {
			if (activeToggles.Count > 0)
				return;

			foreach (Toggle toggle in ActiveToggles()) {
				activeToggles.Add(toggle);
			}
		}

		public void pushStateAndTurnOff() {
			pushState();
			SetAllTogglesOff();
		}

		public void restoreState() {
			if (!AnyTogglesOn()) {
				foreach (Toggle toggle in activeToggles) {
					toggle.isOn = true;
				}
			}

			activeToggles.Clear();
		}
	}
}
