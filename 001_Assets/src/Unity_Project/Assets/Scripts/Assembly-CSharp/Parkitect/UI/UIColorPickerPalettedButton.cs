using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Parkitect.UI {
/// <summary>
/// Each swatch is a toggle that maps a slot to an index into the palette's colors.
/// </summary>
public class UIColorPickerPalettedButton : MonoBehaviour {
	public delegate void OnColorChangedHandler(int colorIndex, int newPaletteIndex);

	public delegate void OnSelectedHandler();

	public GameObject colorEntryGO;

	public ToggleGroup group {
		private get;
		set;
	}

	public event OnColorChangedHandler onColorChanged;

	public event OnSelectedHandler onSelected;

	/// <summary>
	/// The array is kept by reference. Picks from the palette window are written into it in place.
	/// </summary>
	public int[] paletteIndizes {
		get;
		private set;
	}

	public Palette palette {
		get;
		private set;
	}

	private List<GameObject> colorEntries = new List<GameObject>();

	private void Awake() {
		// Destroy all children to start with a clean slate, in case the prefab was manipulated.
		foreach (Transform child in this.transform) {
			Destroy(child.gameObject);
		}
	}

	public void setColorPalette(Palette palette, int[] paletteIndizes) {
		this.palette = palette;
		this.paletteIndizes = paletteIndizes;
		for (int colorIndex = colorEntries.Count; colorIndex < paletteIndizes.Length; colorIndex++) {
			addColorEntry(colorIndex);
		}

		for (int colorIndex = paletteIndizes.Length; colorIndex < colorEntries.Count; colorIndex++) {
			colorEntries[colorIndex].SetActive(false);
		}

		for (int colorIndex = 0; colorIndex < paletteIndizes.Length; colorIndex++) {
			updateColorEntry(colorIndex);
		}
	}

	private void addColorEntry(int colorIndex) {
		GameObject newEntry = Instantiate(colorEntryGO);
		this.colorEntries.Add(newEntry);

		newEntry.GetComponent<RectTransform>().SetParent(transform, false);

		Toggle toggle = newEntry.GetComponent<Toggle>();
		// The group is read when the entry is created, so it must be set before setColorPalette.
		// Changing it later does not move existing toggles.
		toggle.group = group;
		toggle.onValueChanged.AddListener((bool selected)=>{
			// Runs on both select and deselect, so deselecting also closes the window.
			UIItemEntrySettingsWindowSingleton<ColorPickerPaletteWindow>.closeOpenInstance();

			if (selected) {
				ColorPickerPaletteWindow colorPickerPaletteWindow = ColorPickerPaletteWindow.launch(palette, paletteIndizes[colorIndex]);
				colorPickerPaletteWindow.onClose += onColorPickerClosed;
				Vector3 position = this.transform.position;
				// Places the window half this rect's width to the right of this button.
				position.x += this.GetComponent<RectTransform>().sizeDelta.x / 2;
				colorPickerPaletteWindow.transform.position = position;
				colorPickerPaletteWindow.onColorChanged += (int newPaletteIndex) => {
					paletteIndizes[colorIndex] = newPaletteIndex;
					this.updateColorEntry(colorIndex);
					if (this.onColorChanged != null) {
						this.onColorChanged(colorIndex, newPaletteIndex);
					}
				};

				if (onSelected != null) {
					this.onSelected();
				}
			}
		});
	}

	private void updateColorEntry(int colorIndex) {
		// Every value in paletteIndizes must be a valid index into palette.colors.
		Color color = palette.colors[paletteIndizes[colorIndex]];
		color.a = 1.0f;
		colorEntries[colorIndex].GetComponent<Image>().color = color;
	}

	private void onColorPickerClosed() {
		// This is a hack. Sometimes the toggle group is unable to release its toggle,
		// which means there is something wrong using the OnColorChangedHandler and/or the ColorPickerPaletteWindow.
		// The following resets all toggles of the sibling in order to be able to select it again.
		bool activeSelf = this.gameObject.activeSelf;
		this.gameObject.SetActive(true); // For disabled game objects the toggle group might be disabled as well
		this.group.SetAllTogglesOff();
		// Restores the original active state after the toggles are reset.
		this.gameObject.SetActive(activeSelf);
	}
}
}
