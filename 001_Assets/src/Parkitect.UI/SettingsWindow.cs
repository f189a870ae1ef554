/*
 * Modal settings window. Awake registers close with EscapeHierarchy, takes a game input lock,
 * hides the game UI and reparents the window under the scaled overlay, and Start then fades it in
 * from alpha 0. close undoes those steps in the same order and fades out, destroying the object at
 * the end, so each close pops the one lock pushed in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SettingsWindow : UIBehaviour
	{
		public Image background;

		private CanvasGroup canvasGroup;
		
		protected override void Awake()
		{
			base.Awake();
				
			EscapeHierarchy.Instance.push(close);

			// Without a GameController the input lock and game UI steps are skipped, here and in
			// close.
			if (GameController.Instance != null)
			{
				GameController.Instance.pushGameInputLock();
				GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.GameUI, false);
			}

			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0f;

			transform.SetParent(UIScaledOverlayController.Instance.rectTransform, false);
		}

		protected override void Start()
		{
			base.Start();
			
			StartCoroutine(animateFadeIn());
		}

		public void close()
		{
			if (UIWindowsController.Instance != null)
			{
				foreach(UIWindowFrame window in UIWindowsController.Instance.getWindows())
					UIWindowsController.Instance.resolveWindowCollisions(window);
			}

			EscapeHierarchy.Instance.remove(close);
			
			if (GameController.Instance != null)
			{
				GameController.Instance.popGameInputLock();
				GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.GameUI, true);
			}
			
			StartCoroutine(animateFadeOut());
		}

		private IEnumerator animateFadeIn()
		{
			float t = 0f;

			// t grows by five times the unscaled frame time, so it reaches 1 after about 0.2
			// seconds, and each frame lerps the current alpha toward the target by t, so the last
			// frame with t = 1 lands exactly on the target.
			while (t < 1f)
			{
				// must be unscaled so it still works when the game is paused
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
				
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);
				yield return null;
			}
		}

		private IEnumerator animateFadeOut()
		{
			float t = 0f;
			
			while (t < 1f)
			{
				// must be unscaled so it still works when the game is paused
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
				
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, t);
				yield return null;
			}
			
			Destroy(gameObject);
		}
	}
}
