/*
 * Mirrors the park's guest and money settings in sliders. On wake, each slider is set from the
 * current settings. The public setters, one per slider, write a changed value straight back into
 * the park settings. The money range uses a two-ended slider, so its min and max are read and
 * stored together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class ParkSettingsPanel : MonoBehaviour {
		public Slider maxGuestModifierSlider;

		public RangeSlider moneyRangeSlider;
		public Slider intensitySlider;
		public Slider happinessSlider;
		public Slider hungerSlider;
		public Slider thirstSlider;
		public Slider tirednessSlider;
		public Slider nauseaSlider;

		void Awake() {
			this.maxGuestModifierSlider.value = GameController.Instance.park.settings.maxGuestMultiplicator;
			this.moneyRangeSlider.set(GameController.Instance.park.settings.moneyRangeMin, GameController.Instance.park.settings.moneyRangeMax);
			this.intensitySlider.value = GameController.Instance.park.settings.intensityMean;
			this.happinessSlider.value = GameController.Instance.park.settings.happinessMultiplicator;
			this.hungerSlider.value = GameController.Instance.park.settings.hungerMultiplicator;
			this.thirstSlider.value = GameController.Instance.park.settings.thirstMultiplicator;
			this.tirednessSlider.value = GameController.Instance.park.settings.tirednessMultiplicator;
			this.nauseaSlider.value = GameController.Instance.park.settings.nauseaMultiplicator;
		}

		// called from UI
		public void setSpawnRate(float rate) {
			// The spawn-rate slider maps onto the maximum guest multiplier.
			GameController.Instance.park.settings.maxGuestMultiplicator = rate;
		}

		/// <summary>
		/// Both ends are stored in one call, since the range slider reports min and max together.
		/// </summary>
		public void setMoneyRange(float min, float max) {
			GameController.Instance.park.settings.moneyRangeMin = min;
			GameController.Instance.park.settings.moneyRangeMax = max;
		}

		/// <summary>
		/// Stores the mean intensity; each setter below stores one multiplier in the same way.
		/// </summary>
		public void setIntensityMean(float value) {
			GameController.Instance.park.settings.intensityMean = value;
		}

		public void setHappinessMultiplicator(float value) {
			GameController.Instance.park.settings.happinessMultiplicator = value;
		}

		public void setHungerMultiplicator(float value) {
			GameController.Instance.park.settings.hungerMultiplicator = value;
		}

		public void setThirstMultiplicator(float value) {
			GameController.Instance.park.settings.thirstMultiplicator = value;
		}

		public void setTirednessMultiplicator(float value) {
			GameController.Instance.park.settings.tirednessMultiplicator = value;
		}

		public void setNauseaMultiplicator(float value) {
			GameController.Instance.park.settings.nauseaMultiplicator = value;
		}
	}
}
