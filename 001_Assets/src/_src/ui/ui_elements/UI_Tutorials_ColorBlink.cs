/*
 * Blinks an Image between its starting colour and blinkColor until stopped, fading each way over
 * blinkInterval seconds of unscaled time.
 */
using System.Collections;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ButtonColorBlink : MonoBehaviour
	{
		public float blinkInterval = 1f;

		public Color blinkColor;

		private Image image;

		private Color originalColor;

		private void Awake()
		{
			this.image = base.GetComponent<Image>();
			// The colour captured in Awake is the one that stop fades back to.
			this.originalColor = this.image.color;
		}

		public void start()
		{
			base.StartCoroutine(this.colorFade());
		}

		private IEnumerator colorFade()
		{
			while (true)
			{
				// Alpha is left unchanged, and one full cycle lasts twice blinkInterval.
				this.image.CrossFadeColor(this.blinkColor, this.blinkInterval, true, false);
				yield return base.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(this.blinkInterval));
				this.image.CrossFadeColor(this.originalColor, this.blinkInterval, true, false);
				yield return base.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(this.blinkInterval));
			}
		}

		public void stop()
		{
			base.StopAllCoroutines();
			this.image.CrossFadeColor(this.originalColor, this.blinkInterval, true, false);
		}
	}
}
