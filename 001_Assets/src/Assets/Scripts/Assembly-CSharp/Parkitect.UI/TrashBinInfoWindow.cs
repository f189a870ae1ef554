/*
 * Info window for a trash bin. It listens for changes to the bin's contents and redraws a fill
 * slider, coloured from a gradient, plus the times-emptied and total-collected counters. It stops
 * listening when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class TrashBinInfoWindow : ObjectInfoWindow<TrashBin> {
		[SerializeField] private PaletteGradient sliderColorPaletteGradient;
		[SerializeField] private Slider fillStateSlider;
		[SerializeField] private Text timesEmptiedText;
		[SerializeField] private Text totalVolumeText;

		protected override void onSetupWindow() {
			base.onSetupWindow();

			getObject().OnContentsChanged += onContentsChanged;

			updateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			getObject().OnContentsChanged -= onContentsChanged;
		}

		private void onContentsChanged() {
			updateUI();
		}

		private void updateUI() {
			// Fill is contents divided by volume. For example, 3 of 12 gives 0.25, which sets both
			// the slider position and the gradient colour.
			float fillState = getObject().Contents / getObject().volume;

			fillStateSlider.normalizedValue = fillState;
			fillStateSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(fillState);

			timesEmptiedText.text = TextUtility.formatNumber(getObject().timesEmptied, 0);
			totalVolumeText.text = TextUtility.formatNumber(getObject().totalCollectedVolume, 2);
		}
	}
}
