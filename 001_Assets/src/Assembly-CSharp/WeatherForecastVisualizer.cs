/*
 * Fills this image with the part of the month still remaining, easing toward that value every
 * frame for as long as the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class WeatherForecastVisualizer : MonoBehaviour
    {
        private Image monthProgressImage;

        private void Awake()
        {
            this.monthProgressImage = this.GetComponent<Image>();
        }

        private void Start()
        {
            this.StartCoroutine(this.updateMonthProgress());
        }

        private IEnumerator updateMonthProgress()
        {
            while (true)
            {
                float fillAmount = 1f - Calendar.getMonthProgress();

                // For example, a progress of 0.25 gives a target of 0.75. Scaled deltaTime makes
                // the easing stop while the game is paused.
                this.monthProgressImage.fillAmount = Mathf.Lerp(this.monthProgressImage.fillAmount, fillAmount, Time.deltaTime);

                yield return null;
            }
        }
    }
}
