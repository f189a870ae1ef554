using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI {
	/// <summary>
	/// Base for popup windows where only one instance per type is tracked. getInstance creates the
	/// window under the windows controller on the first call and returns the same one until close
	/// clears it. The window is clamped on screen, then fades and scales in vertically. A left
	/// click outside it closes it with the reverse animation, after which it is destroyed.
	/// </summary>
	public class UIItemEntrySettingsWindowSingleton<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
		where T : UIItemEntrySettingsWindowSingleton<T>, new() {
		public delegate void OnCloseHandler();

		public event OnCloseHandler onClose;

		protected static UIItemEntrySettingsWindowSingleton<T> instance;
		private bool hovered;
		private CanvasGroup canvasGroup;

		protected virtual void Awake() {
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
			StartCoroutine(animateOpen());
		}

		protected static T getInstance(T tGO) {
			if (instance == null) {
				instance = Instantiate(tGO);
				instance.transform.SetParent(UIWindowsController.Instance.transform, false);
				instance.transform.SetAsLastSibling();
			}

			return (T) instance;
		}

		public static void closeOpenInstance() {
			if (instance != null) {
				instance.close();
			}
		}

		public void close() {
			if (onClose != null) {
				onClose();
			}

			// The instance is cleared before the close animation, so a new one can open while this
			// one fades out.
			instance = null;

			StartCoroutine(animateClose());
		}

		IEnumerator animateClose() {
			float t = 0;
			while (t < 1) {
				t += Time.unscaledDeltaTime * 10;
				canvasGroup.alpha = 1 - t;
				transform.localScale = new Vector3(1, 1 - t, 1);
				yield return null;
			}

			Destroy(gameObject);
		}

		IEnumerator animateOpen() {
			canvasGroup.alpha = 0;

			// Clamping waits until the end of the first frame, and the window stays invisible
			// until then.
			yield return new WaitForEndOfFrame();

			GetComponent<RectTransform>().ClampToScreenBounds();

			float t = 0;
			while (t < 1) {
				t += Time.unscaledDeltaTime * 10;
				// The last step is capped so the window ends at exactly full alpha and scale.
				t = Mathf.Min(t, 1);
				canvasGroup.alpha = t;
				transform.localScale = new Vector3(1, t, 1);
				yield return null;
			}

			canvasGroup.alpha = 1;
			transform.localScale = Vector3.one;
		}

		public void OnPointerEnter(PointerEventData eventData) {
			hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			hovered = false;
		}

		void Update() {
			// hovered follows the pointer, so clicks inside the window do not close it.
			if (Input.GetMouseButtonDown(0) && !hovered) {
				close();
			}
		}
	}
}
