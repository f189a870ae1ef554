/*
 * Builder list entry for a decoration item. On top of the base entry, it adds up to three
 * customization controls to customizationControlsPanel, depending on which components the prefab
 * carries: a paletted color picker, a free color picker and a size changer. Each control is
 * created the first time a prefab needs it. After that it is only shown, hidden and pointed at the
 * new prefab, so one entry can be reused for different items. Color changes re-render the preview
 * without caching, and selecting a control submits the entry's button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DecoBuilderEntry : UIItemEntry
    {
        public Transform customizationControlsPanel;
        
        private UIColorPickerPalettedButton colorPickerPalettedButton;
        private UIColorPickerButton colorPickerButton;
        private UISizeChangerButton sizeChangerButton;
        /// <summary>
        /// Kept in a field so the paletted picker's handler, which is subscribed only once, writes
        /// into the prefab currently shown rather than the one present when the handler was added.
        /// </summary>
        private CustomColorsPaletted currentCustomColorsPaletted;
        
        public override void setObject(SerializedMonoBehaviour itemPrefab)
        {
            base.setObject(itemPrefab);
            
            CustomColorsPaletted customColorsPaletted = itemPrefab.GetComponent<CustomColorsPaletted>();
            currentCustomColorsPaletted = customColorsPaletted;
            // A component with an empty index array counts as having nothing to customize, so the
            // picker is hidden.
            if (customColorsPaletted != null && customColorsPaletted.customColorIndizes.Length > 0)
            {
                if (colorPickerPalettedButton == null)
                {
                    colorPickerPalettedButton = Instantiate(UIAssetManager.Instance.uiColorPickerPalettedButton);
                    colorPickerPalettedButton.transform.SetParent(customizationControlsPanel, false);
                    // Placed first so the paletted picker comes before the other controls in the
                    // panel.
                    colorPickerPalettedButton.transform.SetAsFirstSibling();
                    // Sharing this entry's ToggleGroup lets only one picker toggle in the group be
                    // on at a time.
                    colorPickerPalettedButton.group = GetComponent<ToggleGroup>();
                    colorPickerPalettedButton.onColorChanged += delegate (int colorIndex, int newPaletteIndex)
                    {
                        // The chosen palette index is written straight into the prefab's
                        // component. The preview is then re-rendered with caching off, so the new
                        // colors show.
                        currentCustomColorsPaletted.customColorIndizes[colorIndex] = newPaletteIndex;
                        renderItemEntry(false);
                    };
                    colorPickerPalettedButton.onSelected += delegate ()
                    {
                        // Submitting the entry's button means that using the picker also selects
                        // this item.
                        button.OnSubmit(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
                    };           
                }
                else
                {
                    colorPickerPalettedButton.gameObject.SetActive(true);
                }
                colorPickerPalettedButton.setColorPalette(customColorsPaletted.colorPalette, customColorsPaletted.customColorIndizes);
            }
            else if (colorPickerPalettedButton != null)
            {
                colorPickerPalettedButton.gameObject.SetActive(false);
            }
            
            CustomColors customColors = itemPrefab.GetComponent<CustomColors>();
            // Same create-once-then-reuse pattern as the paletted picker; a zero-length color
            // array hides the button.
            if (customColors != null && customColors.getColors().Length > 0)
            {
                if (colorPickerButton == null)
                {
                    colorPickerButton = Instantiate(UIAssetManager.Instance.uiColorPickerButton);
                    colorPickerButton.transform.SetParent(customizationControlsPanel, false);
                    
                    colorPickerButton.OnColorsChanged += delegate (Color[] newColors)
                    {
                        renderItemEntry(false);
                    };

                    colorPickerButton.OnSelected += delegate ()
                    {
                        button.OnSubmit(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
                    };
                }
                else
                {
                    colorPickerButton.gameObject.SetActive(true);
                }

                colorPickerButton.setColorSlots(customColors.getColors());
            }
            else if (colorPickerButton != null)
            {
                colorPickerButton.gameObject.SetActive(false);
            }

            CustomSize customSize = itemPrefab.GetComponent<CustomSize>();
            if (customSize != null)
            {
                if (sizeChangerButton == null)
                {
                    sizeChangerButton = Instantiate(UIAssetManager.Instance.uiSizeChangerButton);
                    sizeChangerButton.transform.SetParent(customizationControlsPanel, false);
                    sizeChangerButton.GetComponent<Toggle>().group = GetComponent<ToggleGroup>();

                    // A size change alters the price, so the price is updated before the item is
                    // submitted.
                    sizeChangerButton.onSizeChanged += delegate (float newSize)
                    {
                        updatePrice();
                        button.OnSubmit(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
                    };
                }
                else
                {
                    sizeChangerButton.gameObject.SetActive(true);
                }

                sizeChangerButton.setCustomSize(customSize);
            }
            else if (sizeChangerButton != null)
            {
                sizeChangerButton.gameObject.SetActive(false);
            }
        }

        protected override void renderItemEntry(bool cache)
        {
            // Without a raw image there is nothing to draw the preview into.
            if (rawImage == null)
            {
                return;
            }
            
            // The loading texture stays until PreviewRenderer calls onItemRendered with the
            // result.
            rawImage.texture = UIAssetManager.Instance.loadingTexture;
            PreviewRenderer.Instance.render(item.gameObject, onItemRendered, cache);
        }
    }
}
