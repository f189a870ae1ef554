/*
 * A numeric input field whose text is read and written in the invariant culture. getValue parses
 * the shown text, maps it through convertToUnits and clamps it at zero unless negatives are
 * allowed. raiseValue and lowerValue step the shown value to the next multiple of changeAmount,
 * and scrolling triggers them while the field is focused. Subclasses change formatting and unit
 * conversion by overriding setValue and convertToUnits.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class UIUnitInputField : MonoBehaviour, IScrollHandler
    {
        public InputField inputField { get; private set; }
        public Text unitText;

        public bool allowNegativeValues;
        public float changeAmount = 1f;

        protected virtual void Awake()
        {
            inputField = GetComponent<InputField>();
        }
    
        public virtual void setValue(float value)
        {
            inputField.text = value.ToString("N2", CultureInfo.InvariantCulture);
        }

        public virtual float getValue()
        {
            float v = convertToUnits(getDisplayedValue());

            if (!allowNegativeValues)
            {
                v = Mathf.Max(0f, v);
            }
            
            return v;
        }

        public float getDisplayedValue()
        {
            float v;
            // A failed parse leaves v at 0. AllowThousands lets the grouping commas written by
            // "N2" (1234.5 as "1,234.50") parse back.
            float.TryParse(inputField.text, NumberStyles.AllowDecimalPoint|NumberStyles.AllowThousands|NumberStyles.AllowLeadingSign| NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out v);
            return v;
        } 
        
        public virtual float convertToUnits(float value)
        {
            return value;
        }

        public void raiseValue()
        {
            // Returns before the decimal division below, which would throw on zero.
            if (changeAmount == 0)
            {
                return;
            }

            // Snaps up to the next multiple: with changeAmount 1, 2.3 becomes 3 and 3 becomes 4.
            float v = (float) Math.Floor((decimal) getDisplayedValue() / (decimal) changeAmount) * changeAmount + changeAmount;

            bool validated = false;
            // When validators are present, each one gets the new value as text and setValue is
            // skipped.
            foreach (var inputFieldValidator in GetComponents<IInputFieldValidator>())
            {
                inputFieldValidator.validate(v.ToString());
                validated = true;
            }
            
            if(!validated)
                setValue(convertToUnits(v));
        }

        public void lowerValue()
        {
            if (changeAmount == 0)
            {
                return;
            }

            // Snaps down: with changeAmount 1, both 2.3 and 3 become 2.
            float v = (float) Math.Ceiling((decimal) getDisplayedValue() / (decimal) changeAmount) * changeAmount - changeAmount;

            if (!allowNegativeValues)
            {
                v = Mathf.Max(0f,v);
            }

            bool validated = false;
            foreach (var inputFieldValidator in GetComponents<IInputFieldValidator>())
            {
                inputFieldValidator.validate(v.ToString());
                validated = true;
            }

            if(!validated)
                setValue(convertToUnits(v));
        }

        public void OnScroll(PointerEventData eventData)
        {
            if (!inputField.isFocused)
            {
                return;
            }

            // A positive scroll raises the value; zero or negative lowers it.
            if (eventData.scrollDelta.y > 0)
            {
                raiseValue();
            } else
            {
                lowerValue();
            }
        }
    }
}
