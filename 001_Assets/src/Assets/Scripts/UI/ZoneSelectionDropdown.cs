/*
 * Dropdown that lists the park's zones after a leading "none" entry, rebuilds its options whenever
 * the park's zones change, and raises a serializable event when the selected zone changes.
 * Dropdown index i maps to loadedZones[i-1], so the options and loadedZones are always filled
 * together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class ZoneSelectionDropdown : MonoBehaviour {

		private Dropdown dropdown;
		
		private Zone selectedZone;

		private List<Zone> loadedZones = new List<Zone>();

		private void Awake() {
			dropdown = GetComponent<Dropdown>();
			loadZonesData();
			GameController.Instance.park.OnZonesChanged += loadZonesData;
		}

		[SerializeField]
		private OnSelectedZoneChanged onSelectedZoneChanged;
		
		public void onValueChanged(int index) {
			// Index 0 and anything past the list mean no zone; with three zones, index 3 selects
			// loadedZones[2].
			if (index <= 0 || index > loadedZones.Count) {
				setSelectedZone(null);
			} else {
				setSelectedZone(loadedZones[index-1]);
			}
		}

		private void loadZonesData() {
			loadedZones.Clear();
			dropdown.options.Clear();
			
			Dropdown.OptionData noneSelectedOption = new Dropdown.OptionData();
			noneSelectedOption.text = I18N.GetString("No zone selected");
			dropdown.options.Add(noneSelectedOption);
			
			foreach (Zone zone in GameController.Instance.park.getZones()) {
				Dropdown.OptionData optionData = new Dropdown.OptionData();
				optionData.text = zone.Name;

				dropdown.options.Add(optionData);
				loadedZones.Add(zone);
			}

			dropdown.RefreshShownValue();

			// Rebuilding the options does not touch selectedZone, so the shown value is restored
			// from it here.
			updateDropdownValue();
		}

		private void updateDropdownValue() {
			if (selectedZone == null) {
				dropdown.value = 0;
			} else {
				int index = loadedZones.IndexOf(selectedZone);
				// A selected zone that is missing from the rebuilt list shows the none entry.
				if (index < 0) {
					index = 0;
				} else {
					index++;
				}
				
				dropdown.value = index;
			}
		}

		public void setSelectedZone(Zone zone) {
			if (zone == selectedZone) {
				return;
			}
			
			this.selectedZone = zone;
			
			updateDropdownValue();
			
			onSelectedZoneChanged.Invoke(zone);
		}

		public Zone getSelectedZone() {
			return selectedZone;
		}

	}

	[System.Serializable]
	public class OnSelectedZoneChanged : UnityEvent<Zone> { }
}
