/*
 * Toggle that turns a left click on an already-on toggle into a confirm event instead of switching
 * it off, but only while a confirm listener exists. Other clicks toggle normally and raise a
 * separate event only if the state really changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrackBuilderToggle : Toggle {
		public delegate void OnConfirmClickHandler();
		public event OnConfirmClickHandler OnConfirmClick;

		public delegate void OnHasBeenChangedThroughClickHandler();

		public event OnHasBeenChangedThroughClickHandler OnHasBeenChangedThroughClick;

		public override void OnPointerClick(PointerEventData eventData) {
			bool wasOn = isOn;

			if (eventData.button == PointerEventData.InputButton.Left && isOn && OnConfirmClick != null) {
				OnConfirmClick.Invoke();
			} else {
				base.OnPointerClick(eventData);

				if (isOn != wasOn && OnHasBeenChangedThroughClick != null) {
					OnHasBeenChangedThroughClick.Invoke();
				}
			}
		}

		public void hideState() {
			graphic.canvasRenderer.SetAlpha(0f);
		}
	}
}
