/*
 * Shows one swatch button per colour in an array and opens a colour picker window for the swatch
 * that is clicked. setColorSlots grows a reusable set of swatch objects, hides the spare ones and
 * repaints the rest. Edits coming back from the picker are written into the same array and raised
 * through OnColorsChanged. A click first closes any open picker, so at most one is open from here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {

public class UIColorPickerButton : MonoBehaviour {
	public delegate void OnColorsChangedHandler(Color[] colors);

	public delegate void OnSelectedHandler();

	public GameObject colorEntryGO;

	public event OnColorsChangedHandler OnColorsChanged;

	public event OnSelectedHandler OnSelected;

	public Color[] colors {
		get;
		private set;
	}

	private List<GameObject> colorEntries = new List<GameObject>();

	private ColorPickerWindow colorPickerWindow;

	/// <summary>
	/// colors is normally still empty here, so children placed in the prefab are removed and
	/// swatches are created only on demand.
	/// </summary>
	private void Awake() {
		if (colors == null || colors.Length <= 0) {
			// On-demand initialization mode, destroying all current children.
			foreach (Transform child in transform) {
				Destroy(child.gameObject);
			}
		}
	}

	public void setColorSlots(Color[] colors) {
		// The array is kept by reference, so onColorsChanged writes straight into the caller's
		// array.
		this.colors = colors;

		// With 3 existing entries and 5 colours, entries 3 and 4 are added. With 5 entries and 3
		// colours, entries 3 and 4 are hidden and kept for reuse.
		for (int colorIndex = colorEntries.Count; colorIndex < colors.Length; colorIndex++) {
			addColorEntry(colorIndex);
		}
		for (int colorIndex = colors.Length; colorIndex < colorEntries.Count; colorIndex++) {
			colorEntries[colorIndex].SetActive(false);
		}

		for (int colorIndex = 0; colorIndex < colors.Length; colorIndex++) {
			updateColorEntry(colorIndex);
		}
	}

	private void addColorEntry(int colorIndex) {
		// only instantiate the color entry prefab, in case we don't have enough color entry GameObjects available yet
		GameObject colorEntry = Instantiate(colorEntryGO);
		colorEntries.Add(colorEntry);

		colorEntry.GetComponent<RectTransform>().SetParent(transform, false);
		Button button = colorEntry.GetComponent<Button>();
		// The lambda captures its own colorIndex parameter, so each button keeps the index it was
		// created for.
		button.onClick.AddListener(()=>{
			onSelectedColorChanged(colorIndex);
		});
	}

	private void updateColorEntry(int colorIndex) {
		Color color = this.colors[colorIndex];
		// Swatches are drawn opaque whatever alpha is stored.
		color.a = 1.0f;

		colorEntries[colorIndex].SetActive(true);
		colorEntries[colorIndex].GetComponent<Image>().color = color;
	}

	private void onSelectedColorChanged(int selectedColorIndex) {
		ColorPickerWindow.closeOpenInstance();

		if (selectedColorIndex >= 0) {
			colorPickerWindow = ColorPickerWindow.launch(this.colors, selectedColorIndex);
			colorPickerWindow.OnColorsChanged += onColorsChanged;
			if (OnSelected != null) {
				OnSelected();
			}
		}
	}

	private void onColorsChanged(Color[] newColors) {
		// Keep alpha values, since picker window did not change them.
		for (int colorIndex = 0; colorIndex < colors.Length && colorIndex < newColors.Length; colorIndex++) {
			Color color = newColors[colorIndex];
			color.a = colors[colorIndex].a;
			colors[colorIndex] = color;
			updateColorEntry(colorIndex);
		}
		if (OnColorsChanged != null) {
			OnColorsChanged(this.colors);
		}
	}
	
	private void OnDestroy() {
		// Unsubscribes and closes the picker so it no longer calls back into this destroyed
		// button. Nothing is done while the game is quitting.
		if (GameController.Instance.isQuittingGame) {
			return;
		}
		if (this.colorPickerWindow != null) {
			this.colorPickerWindow.OnColorsChanged -= onColorsChanged;
			ColorPickerWindow.closeOpenInstance();
		}
	}
}
}
