/*
 * Builds a rich-text tooltip on hover and shows it through the shared tooltip controller, then
 * hides it on exit. The text has a bold title, an optional description and one red bullet per
 * cannot-build reason. The title and description are also handed out for string extraction.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI {
	public class TrackBuilderTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString {
		public string title;
		[TextArea] public string description;

		[System.NonSerialized] public List<string> cantBuildReasons = new List<string>();

		private readonly StringBuilder stringBuilder = new StringBuilder();

		public void OnPointerEnter(PointerEventData eventData) {
			// The builder is reused, so it is reset here to keep text from the previous hover from
			// piling up.
			stringBuilder.Length = 0;
			stringBuilder
				.Append("<b>").Append(title).Append("</b>");
			if (!string.IsNullOrEmpty(description)) {
				stringBuilder
					.Append("\n\n").Append(description);
			}

			if (cantBuildReasons.Count > 0) {
				// This newline together with each bullet's leading newline leaves a blank line
				// before the reasons.
				stringBuilder.Append("\n");

				foreach (string cantBuildReason in cantBuildReasons) {
					stringBuilder
						.Append("\n")
						.Append("<color=red>• ").Append(cantBuildReason).Append("</color>");
				}
			}
			
			UITooltipController.Instance.showTooltip(stringBuilder.ToString(), false);
		}

		public void OnPointerExit(PointerEventData eventData) {
			UITooltipController.Instance.hideTooltip();
		}

		public IEnumerable<string> extractString() {
			yield return title;
			yield return description;
		}
	}
}
