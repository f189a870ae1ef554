/*
 * Window for setting the park dimensions. Start pushes a game input lock and fills four input
 * fields from the park, and OnDestroy pops that lock, so the lock lasts as long as the window.
 * onParkSizeChanged resizes the park immediately whenever the fields pass validation. onDone first
 * asks for confirmation, then resizes, re-enables the scenario editor menus and fades the window
 * out before destroying it.
 */
namespace Parkitect.UI
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class ParkSizeSettingsWindow : MonoBehaviour
	{
		public InputField widthText;
		public InputField lengthText;
		public InputField heightText;
		public InputField landHeightText;

		public ScenarioEditorController scenarioEditorController;
		public Button doneButton;
		
		private ConfirmationBubble confirmationBubble;
		
		private RectTransform rectTransform;
		private CanvasGroup canvasGroup;
		
		private void Start()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
			this.canvasGroup = this.GetComponent<CanvasGroup>();
			
			GameController.Instance.pushGameInputLock();
			this.rectTransform.SetParent(UIWindowsController.Instance.transform, false);
			
			this.widthText.text = GameController.Instance.park.xSize.ToString();
			this.lengthText.text = GameController.Instance.park.zSize.ToString();
			this.heightText.text = GameController.Instance.park.ySize.ToString();
			this.landHeightText.text = GameController.Instance.park.landHeight.ToString();
		}

		public void onParkSizeChanged()
		{
			// A field that fails to parse leaves its value at 0, which validate rejects. Note that
			// resize takes width, height, length, landHeight, a different order from validate.
			int length; int.TryParse(this.lengthText.text, out length);
			int width; int.TryParse(this.widthText.text, out width);
			int height; int.TryParse(this.heightText.text, out height);
			int landHeight; int.TryParse(this.landHeightText.text, out landHeight);

			if (this.validate(length, width, height, landHeight))
			{
				GameController.Instance.park.resize(width, height, length, landHeight);
			}
		}

		/// <summary>
		/// Checks every field instead of stopping at the first failure, so each invalid field shows
		/// its own error. Length and width must be 20 to 500, height 10 to 50, and land height 1 up
		/// to height; for example, height 30 allows a land height of 30 but not 31.
		/// </summary>
		private bool validate(int length, int width, int height, int landHeight)
		{
			bool valid = true;
			
			if (length < 20 || length > 500)
			{
				FormValidation.showError(this.lengthText.GetComponent<RectTransform>(), I18N.GetString("Needs to be between 20 and 500"));
				valid = false;
			}

			if (width < 20 || width > 500)
			{
				FormValidation.showError(this.widthText.GetComponent<RectTransform>(), I18N.GetString("Needs to be between 20 and 500"));
				valid = false;
			}

			if (height < 10 || height > 50)
			{
				FormValidation.showError(this.heightText.GetComponent<RectTransform>(), I18N.GetString("Needs to be between 10 and 50"));
				valid = false;
			}

			if (landHeight < 1 || landHeight > height)
			{
				FormValidation.showError(this.landHeightText.GetComponent<RectTransform>(), I18N.GetString("Needs to be higher than 0 and lower than park height"));
				valid = false;
			}
			
			return valid;
		}

		private void OnDestroy()
		{
			GameController.Instance.popGameInputLock();
		}

		private IEnumerator animateHide()
		{
			float t = 0f;
			// Alpha falls linearly over about 0.2 seconds, because t grows by 5 per second.
			// Unscaled time keeps the fade running when the time scale is 0.
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);

				this.canvasGroup.alpha = 1f - t;

				yield return null;
			}

			// Destroying the window triggers OnDestroy, which releases the input lock.
			Destroy(this.gameObject);
		}

		public void onDone()
		{
			// A bubble is launched only while none is held. Its callback revalidates the fields,
			// and if validation fails the window stays open with the errors shown.
			if (this.confirmationBubble == null)
			{
				this.confirmationBubble = ConfirmationBubble.launch(this.doneButton.transform as RectTransform, () =>
				{
					int length; int.TryParse(this.lengthText.text, out length);
					int width; int.TryParse(this.widthText.text, out width);
					int height; int.TryParse(this.heightText.text, out height);
					int landHeight; int.TryParse(this.landHeightText.text, out landHeight);

					if (this.validate(length, width, height, landHeight))
					{
						GameController.Instance.park.resize(width, height, length, landHeight);
						
						this.scenarioEditorController.EnableMenus();
						
						this.StartCoroutine(this.animateHide());
					}
				});

				this.confirmationBubble.closeWhenFocusIsLost = false;
			}
		}
	}
}
