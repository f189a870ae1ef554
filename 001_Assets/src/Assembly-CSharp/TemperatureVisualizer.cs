/*
 * Rewrites this Text with the formatted park temperature each time the temperature-changed event
 * fires; until then the text stays as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class TemperatureVisualizer : MonoBehaviour
	{
		private Text temperatureText;

		void Awake()
		{
			this.temperatureText = this.GetComponent<Text>();

			EventManager.Instance.OnTemperatureChanged += onTemperatureChanged;
		}

		private void onTemperatureChanged()
		{
			this.temperatureText.text = TextUtility.formatTemperature(GameController.Instance.park.weatherController.Temperature);
		}
	}
}
