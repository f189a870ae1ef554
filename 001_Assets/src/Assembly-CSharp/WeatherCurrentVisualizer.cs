/*
 * Crossfades two images when the weather changes. The inactive image gets the current weather
 * sprite and fades in, then the active image fades out and is disabled, and the two swap roles.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Parkitect.UI
{
	public class WeatherCurrentVisualizer : MonoBehaviour
	{
		public Image[] weatherImages;

		private int activeImageIndex = 0;

		void Awake()
		{
			EventManager.Instance.OnWeatherChanged += onWeatherChanged;
		}

		private void onWeatherChanged()
		{
			// Coroutines cannot start on an inactive object, so weather changes while hidden are
			// skipped.
			if (this.gameObject.activeInHierarchy)
			{
				this.StartCoroutine(animateWeatherChange());
			}
		}

		private IEnumerator animateWeatherChange()
		{
			// Alternates between indices 0 and 1, so only the first two images are used.
			int nextImageIndex = (this.activeImageIndex + 1)%2;

			Image nextImage = this.weatherImages[nextImageIndex];
			Image currentImage = this.weatherImages[this.activeImageIndex];

			nextImage.sprite = GameController.Instance.park.weatherController.getCurrentWeatherSprite();

			nextImage.gameObject.SetActive(true);
			// As the first sibling, the incoming image draws beneath the current one until that
			// one fades away.
			nextImage.transform.SetAsFirstSibling();

			float t = 0;
			while (t < 1)
			{
				// Each fade lasts about one unscaled second, about two seconds in total.
				t += Time.unscaledDeltaTime;

				Color nextColor = nextImage.color;
				nextColor.a = Mathf.Lerp(0, 1, t);
				nextImage.color = nextColor;

				yield return null;
			}

			t = 0;
			while (t < 1)
			{
				t += Time.unscaledDeltaTime;

				Color currentColor = currentImage.color;
				currentColor.a = Mathf.Lerp(1, 0, t);
				currentImage.color = currentColor;

				yield return null;
			}

			currentImage.gameObject.SetActive(false);

			this.activeImageIndex = nextImageIndex;
		}
	}
}
