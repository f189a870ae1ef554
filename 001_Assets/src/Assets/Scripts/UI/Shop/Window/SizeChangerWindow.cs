/*
 * Offers one size value through a slider and a text field that stay in step, and reports each
 * change through onSizeChanged. launch fetches the shared window instance from its prefab and sets
 * the range and starting value. Both controls feed setCurrentValue, which updates the other
 * control and raises the event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SizeChangerWindow : UIItemEntrySettingsWindowSingleton<SizeChangerWindow>
    {
        public Slider sizeSlider;
        public InputField sizeInputField;
        
        public event OnSizeChangedHandler onSizeChanged;

        public delegate void OnSizeChangedHandler(float newSize);

        private float currentValue;

        public static SizeChangerWindow launch(float minSize, float maxSize, float currentSize)
        {
            SizeChangerWindow instance = SizeChangerWindow.getInstance(ScriptableSingleton<UIAssetManager>.Instance.sizeChangerWindowGO);

            instance.setup(minSize, maxSize, currentSize);

            return instance;
        }

        private void setup(float minSize, float maxSize, float currentSize)
        {
            sizeSlider.onValueChanged.AddListener(delegate(float value)
            {
                setCurrentValue(value);
            });

            sizeInputField.onEndEdit.AddListener(delegate(String stringValue)
            {
                float value = minSize;
                // float.TryParse sets 0 on failure, which overwrites the minSize assigned above.
                // The clamp then moves 0 into range; for example, it becomes minSize when minSize
                // is above 0.
                float.TryParse(stringValue, out value);

                value = Mathf.Clamp(value, minSize, maxSize);
                setCurrentValue(value);
            });

            // The range is set before the first value so the slider can show that value within the
            // new bounds.
            sizeSlider.minValue = minSize;
            sizeSlider.maxValue = maxSize;
            
            setCurrentValue(currentSize);
        }

        private void setCurrentValue(float currentValue)
        {
            // Breaks the loop in which setting sizeSlider.value fires onValueChanged, which calls
            // back here with the same value. It also means a value equal to the stored one raises
            // no event.
            if (this.currentValue == currentValue)
                return;
            
            this.currentValue = currentValue;
            // Shown with two decimals; for example, 1.5 is shown as 1.50.
            sizeInputField.text = currentValue.ToString("F2");
            sizeSlider.value = currentValue;

            if (onSizeChanged != null)
            {
                onSizeChanged(currentValue);
            }
        }
    }
}
