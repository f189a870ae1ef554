/*
 * Base for a menu toggle button that slides up and down as it is selected, hovered, hidden or
 * shown, and that can also be flipped by a hotkey. onChanged reads the toggle state, moves the
 * button and calls the subclass's onSelected or onDeselected. Every move first stops running
 * coroutines, so only the latest slide plays.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI {
public abstract class UIMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	[KeyMapping]
	public string hotkeyIdentifier;

	private RectTransform rectTransform;
	private Toggle toggle;
	/// <summary>
	/// While set, hover and toggle changes leave the position and the selection callbacks alone.
	/// </summary>
	private bool hidden = false;

	private Hotkey hotkey;
	
	protected abstract void onSelected();
	protected abstract void onDeselected();

	private void Awake() {
		this.toggle = this.GetComponent<Toggle>();
		this.rectTransform = this.GetComponent<RectTransform>();

		// The hotkey stays null when no identifier is set or the identifier is unknown; OnEnable
		// passes it on regardless.
		if (!string.IsNullOrEmpty(hotkeyIdentifier)) {
			KeyMapping keyMapping = InputManager.Instance.getKeyMapping(hotkeyIdentifier);
			if (keyMapping != null) {
				hotkey = new Hotkey(keyMapping);
				// Pressing the hotkey flips the toggle state.
				hotkey.onKeyDown = () => {
					this.toggle.isOn = !this.toggle.isOn;
				};
			} else {
				Debug.LogWarning("Using non-existant hotkey for this menu button: " + hotkeyIdentifier);
			}
		}
	}

	private void OnEnable() {
		HotkeyManager.Instance.registerHotkey(hotkey);
	}

	private void OnDisable() {
		if (GameController.Instance.isQuittingGame) {
			return;
		}
		HotkeyManager.Instance.unregisterHotkey(hotkey);
	}

	public void onChanged() {
		if (this.toggle == null || this.hidden) {
			return;
		}

		if (this.toggle.isOn) {
			this.StopAllCoroutines();
			// Anchored y positions: -6 when selected, -12 when hovered, -15 at rest, -50 when
			// hidden.
			this.StartCoroutine(animateMoveTo(-6, 0));
			this.onSelected();
		} else {
			this.StopAllCoroutines();
			this.StartCoroutine(animateMoveTo(-15, 0));
			this.onDeselected();
		}
	}

	#region IPointerEnterHandler implementation

	public void OnPointerEnter(PointerEventData eventData) {
		// Hover only lifts a button that is unselected and visible, after a delay of 0.05 seconds.
		if (!this.toggle.isOn && !this.hidden) {
			this.StopAllCoroutines();
			this.StartCoroutine(animateMoveTo(-12, 0.05f));
		}
	}

	#endregion

	#region IPointerExitHandler implementation

	public void OnPointerExit(PointerEventData eventData) {
		if (!this.toggle.isOn && !this.hidden) {
			this.StopAllCoroutines();
			this.StartCoroutine(animateMoveTo(-15, 0));
		}
	}

	#endregion

	public void hideInstantly() {
		this.hidden = true;
		// Jumps straight to the hidden position without animating and without deactivating the
		// object.
		Vector3 pos = this.rectTransform.anchoredPosition;
		pos.y = -50;
		this.rectTransform.anchoredPosition = pos;
	}

	public void hide() {
		this.hidden = true;
		this.StopAllCoroutines();
		this.StartCoroutine(this.animateHide());
	}

	public void show() {
		this.hidden = false;
		this.StopAllCoroutines();
		// The object is reactivated first, because a coroutine cannot start on an inactive object.
		gameObject.SetActive(true);
		this.StartCoroutine(animateMoveTo(-15, 0));
	}

	public void setSelected(bool selected) {
		if (this.toggle.isOn != selected) {
			this.toggle.isOn = selected;
		}
	}

	/// <summary>
	/// Each frame moves a fraction of the remaining distance, using unscaled time so the slide
	/// still plays when the time scale is zero. At 60 fps each frame covers about a sixth of the
	/// gap. Within 0.01 of the target it snaps to the exact value.
	/// </summary>
	private IEnumerator animateMoveTo(float targetPosition, float waitTime) {
		if (waitTime > 0) {
			yield return new WaitForSeconds(waitTime);
		}

		Vector3 position = this.rectTransform.anchoredPosition;
		while (Mathf.Abs(position.y - targetPosition) > 0.01f) {
			position.y = Mathf.Lerp(position.y, targetPosition, Time.unscaledDeltaTime * 10);
			this.rectTransform.anchoredPosition = position;
			yield return null;
		}

		position.y = targetPosition;
		this.rectTransform.anchoredPosition = position;
	}

	private IEnumerator animateHide() {
		// Deactivates only after the slide ends. A StopAllCoroutines from show or hover in the
		// meantime cancels the deactivation.
		yield return this.StartCoroutine(animateMoveTo(-50, 0));
		this.gameObject.SetActive(false);
	}
}
}
