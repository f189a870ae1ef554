/*
 * Forwards right clicks on this slot to the nearest UIColorPaletteButton above it in the
 * hierarchy. Left clicks, presses and releases do nothing.
 */
using UnityEngine.EventSystems;

namespace Parkitect.UI {
public class UIColorPaletteButtonSlot : UnityEngine.MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {
	private UIColorPaletteButton colorPaletteButton;

	private void Start() {
		this.colorPaletteButton = this.GetComponentInParent<UIColorPaletteButton>();
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (eventData.button == PointerEventData.InputButton.Right) {
			// The parent button is looked up once in Start; with no such ancestor, clicks are
			// ignored.
			if ((UnityEngine.Object) this.colorPaletteButton != (UnityEngine.Object) null)
				this.colorPaletteButton.triggerOnRightClicked();
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
	}

	public void OnPointerUp(PointerEventData eventData) {
	}
}
}
