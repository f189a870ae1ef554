/*
 * Fills the window with one toggle per palette color, all in one ToggleGroup so only one can be
 * on, and reports the chosen color's index through onColorChanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	// Picks one of a palette's colors; the window's children are the palette's colors.
	public class ColorPickerPaletteWindow : UIItemEntrySettingsWindowSingleton<ColorPickerPaletteWindow> {
		public delegate void OnColorChangedHandler(int newPaletteIndex);

		public event OnColorChangedHandler onColorChanged;

		public Toggle colorEntryGO;

		private ToggleGroup toggleGroup;

		public static ColorPickerPaletteWindow launch(Palette palette, int paletteIndex) {
			ColorPickerPaletteWindow instance = getInstance(ScriptableSingleton<UIAssetManager>.Instance.colorPickerPaletteWindowGO);
			instance.setup(palette, paletteIndex);
			return instance;
		}

		private void setup(Palette palette, int paletteIndex) {
			if (toggleGroup == null) {
				toggleGroup = gameObject.AddComponent<ToggleGroup>();
			}

			// Removes toggles left from an earlier launch before building new ones.
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}

			for (int i = 0; i < palette.colors.Length; i++) {
				Toggle entry = Instantiate(colorEntryGO);
				entry.transform.SetParent(transform, false);
				entry.group = toggleGroup;
				entry.isOn = i == paletteIndex;

				Color color = palette.colors[i];
				// Shown opaque, whatever alpha the palette color has.
				color.a = 1f;
				entry.targetGraphic.color = color;

				// Copied so each listener reports its own index.
				int index = i;
				entry.onValueChanged.AddListener((bool selected) => {
					// A toggle switched off because another was chosen fires with selected false,
					// which is ignored.
					if (selected && onColorChanged != null) {
						onColorChanged(index);
					}
				});
			}
		}
	}
}
