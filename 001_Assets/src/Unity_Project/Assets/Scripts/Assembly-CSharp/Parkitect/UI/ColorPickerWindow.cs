/*
 * Edits one entry of a copied color array with three sliders. Each slider change writes the new
 * color back into the copy and passes the whole array to OnColorsChanged listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	// Changes one of an object's custom colors with red, green and blue sliders.
	public class ColorPickerWindow : UIItemEntrySettingsWindowSingleton<ColorPickerWindow> {
		public delegate void OnColorsChangedHandler(Color[] colors);

		public event OnColorsChangedHandler OnColorsChanged;

		public Slider redSlider;
		public Slider greenSlider;
		public Slider blueSlider;
		public Image previewImage;

		private Color[] colors;
		private int colorIndex;
		private bool isSettingUp;

		public static ColorPickerWindow launch(Color[] colors, int colorIndex) {
			ColorPickerWindow instance = getInstance(ScriptableSingleton<UIAssetManager>.Instance.colorPickerWindowGO);
			instance.setup(colors, colorIndex);
			return instance;
		}

		protected override void Awake() {
			base.Awake();
			redSlider.onValueChanged.AddListener(onSliderChanged);
			greenSlider.onValueChanged.AddListener(onSliderChanged);
			blueSlider.onValueChanged.AddListener(onSliderChanged);
		}

		private void setup(Color[] colors, int colorIndex) {
			// Works on a clone, so the caller's array changes only through what listeners do with
			// the event.
			this.colors = (Color[]) colors.Clone();
			this.colorIndex = colorIndex;

			Color color = colors[colorIndex];
			// Setting a slider fires onSliderChanged; the flag stops those three calls from
			// storing a half-set color and raising events.
			isSettingUp = true;
			redSlider.value = color.r;
			greenSlider.value = color.g;
			blueSlider.value = color.b;
			isSettingUp = false;

			color.a = 1f;
			previewImage.color = color;
		}

		private void onSliderChanged(float value) {
			if (isSettingUp) {
				return;
			}

			// Alpha has no slider, so it is kept from the stored color; the preview then shows the
			// color opaque.
			Color color = new Color(redSlider.value, greenSlider.value, blueSlider.value, colors[colorIndex].a);
			colors[colorIndex] = color;
			color.a = 1f;
			previewImage.color = color;

			if (OnColorsChanged != null) {
				OnColorsChanged(colors);
			}
		}
	}
}
