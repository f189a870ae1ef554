/*
 * A palette of four color slots, each a child button built from colorEntryGO. Clicking a slot
 * makes it the selected index and raises OnSelectedColorChanged. A right click on the palette
 * raises OnRightClicked. Colors start black and are set by index from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UIColorPaletteButton : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
	{
		public GameObject colorEntryGO;

		private List<GameObject> colorEntries = new List<GameObject>();

		public Color[] colors
		{
			get;
			private set;
		}

		public int selectedColorIndex
		{
			get;
			private set;
		}

		public UIColorPaletteButton()
		{
		}

		private void addColorEntry(int colorIndex)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.colorEntryGO);
			gameObject.GetComponent<RectTransform>().SetParent(base.transform, false);
			Button button = gameObject.GetComponent<Button>();
			Color entryColor = this.colors[colorIndex];
			// At creation the slot image is drawn opaque even if the stored color has alpha.
			// setColor later writes the color as given, alpha included.
			entryColor.a = 1f;
			gameObject.GetComponent<Image>().color = entryColor;
			// Captures colorIndex, so each slot's listener reports its own index.
			button.onClick.AddListener(() => {
				this.selectedColorIndex = colorIndex;
				if (this.OnSelectedColorChanged != null)
				{
					this.OnSelectedColorChanged(colorIndex);
				}
			});
			this.colorEntries.Add(gameObject);
		}

		private void Awake()
		{
			// colors.Length fixes the slot count that setColor and setColorSlots check against.
			this.colors = new Color[4];
			for (int i = 0; i < this.colors.Length; i++)
			{
				this.colors[i] = Color.black;
			}
			// Children placed under the palette beforehand are destroyed before the slots are
			// built.
			foreach (Transform transforms in base.transform)
			{
				UnityEngine.Object.Destroy(transforms.gameObject);
			}
			this.colorEntries.Clear();
			for (int j = 0; j < this.colors.Length; j++)
			{
				this.addColorEntry(j);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				this.triggerOnRightClicked();
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}

		public void setColor(Color color, int colorIndex)
		{
			// Indices outside 0..3 are ignored.
			if (colorIndex < 0 || colorIndex >= this.colors.Length)
			{
				return;
			}
			this.colors[colorIndex] = color;
			this.colorEntries[colorIndex].GetComponent<Image>().color = color;
		}

		public void setColorSlots(Color[] colors)
		{
			// Copies up to the shorter of the two arrays; the remaining slots keep their colors.
			for (int i = 0; i < this.colors.Length && i < colors.Length; i++)
			{
				this.setColor(colors[i], i);
			}
		}

		public void setSelectedColorIndex(int selectedColorIndex)
		{
			if (selectedColorIndex < 0 || selectedColorIndex >= this.colors.Length)
			{
				return;
			}
			// Unlike a click, this sets the index without raising OnSelectedColorChanged.
			this.selectedColorIndex = selectedColorIndex;
		}

		public void triggerOnRightClicked()
		{
			if (this.OnRightClicked != null)
			{
				this.OnRightClicked(this);
			}
		}

		public event UIColorPaletteButton.OnSelectedColorChangedHandler OnSelectedColorChanged;

		public event UIColorPaletteButton.OnRightClickedHandler OnRightClicked;

		public delegate void OnRightClickedHandler(UIColorPaletteButton colorPaletteButton);

		public delegate void OnSelectedColorChangedHandler(int selectedColorIndex);
	}
}
