/*
 * A slider whose fill colour follows a gradient, plus an arrow showing the direction of change.
 * negativeToPositive set to false reverses which end of the gradient counts as the high value.
 * Callers ease the value with lerpValue and signal a new target with updateArrowIndicator.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class PersonStatusBar : MonoBehaviour
	{
		[SerializeField] private PaletteGradient sliderColorPaletteGradient;
		[SerializeField] private Slider slider;
		[SerializeField] private Image deltaArrow;

		[SerializeField] private bool negativeToPositive = true;


		public void lerpValue(float value, float t)
		{
			// Moves a fraction t of the way from the shown value. Example: shown 0.2, target 0.6,
			// t 0.5 gives 0.4, and with negativeToPositive false the colour is taken at 0.6.
			this.slider.normalizedValue = Mathf.Lerp(this.slider.normalizedValue, value, t);
			float normalized01Value = this.slider.normalizedValue;

			if (!this.negativeToPositive)
				normalized01Value = 1f - normalized01Value;

			this.slider.fillRect.GetComponent<Image>().color = this.sliderColorPaletteGradient.gradient.Evaluate(normalized01Value);
		}

		public void updateArrowIndicator(float value)
		{
			// StartCoroutine does not run on an inactive object, so inactive bars are skipped.
			if (!gameObject.activeInHierarchy)
				return;

			if (Mathf.Approximately(this.slider.normalizedValue, value))
			{
				this.deltaArrow.enabled = false;
				return;
			}

			this.deltaArrow.enabled = true;

			bool isIncreasing = this.slider.normalizedValue < value;
			// With negativeToPositive true, a falling value counts as good. Good takes gradient
			// colour 0 and bad takes colour 1. Example: shown 0.5, target 0.7 gives arrow scale +1
			// and colour 1.
			bool isGood = isIncreasing;
			if (this.negativeToPositive)
				isGood = !isGood;

			if (isIncreasing)
				StartCoroutine(lerpArrowXScale(1f));
			else
				StartCoroutine(lerpArrowXScale(-1f));

			if (isGood)
				this.deltaArrow.color = this.sliderColorPaletteGradient.gradient.Evaluate(0f);
			else
				this.deltaArrow.color = this.sliderColorPaletteGradient.gradient.Evaluate(1f);

		}

		private IEnumerator lerpArrowXScale(float toScale)
		{
			Vector3 arrowScale = this.deltaArrow.transform.localScale;
			Vector3 targetScale = new Vector3(toScale, 1f, 1f);

			float t = 0f;
			while (t < 1f)
			{
				// Multiplying unscaled time by 5 flips the arrow in about 0.2 seconds, even when
				// the game is paused.
				t += Time.unscaledDeltaTime * 5f;
				this.deltaArrow.transform.localScale = Vector3.Lerp(arrowScale, targetScale, t);
				yield return null;
			}

			this.deltaArrow.transform.localScale = targetScale;
		}
	}
}
