/*
 * Entry button for one special track segment. Setting segmentSettings shows the segment's preview
 * sprite and adds a translated tooltip. Toggling the entry on selects that segment on the track
 * builder, and toggling it off selects none.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrackBuilderSpecialSegmentEntry : MonoBehaviour {
		private SpecialSegmentSettings __segmentSettings;

		public TrackBuilder trackBuilder { get; set; }
		public TrackBuilderToggle toggle { get; private set; }

		public SpecialSegmentSettings segmentSettings {
			get { return __segmentSettings; }
			set {
				__segmentSettings = value;
				
				GetComponent<Image>().sprite = value.preview;
				UITooltip uiTooltip = gameObject.AddComponent<UITooltip>();
				uiTooltip.text = I18N.GetString(value.displayName);
			}
		}

		void Awake() {
			toggle = GetComponent<TrackBuilderToggle>();
		}

		/// <summary>
		/// trackBuilder must be assigned before the toggle first fires.
		/// </summary>
		public void onChangeValue(bool value) {
			if (value) {
				trackBuilder.changeUseSpecialSegment(segmentSettings);	
			} else {
				trackBuilder.changeUseSpecialSegment(null);	
			}
		}
	}
}
