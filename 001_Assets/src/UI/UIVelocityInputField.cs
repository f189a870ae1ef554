/*
 * An input field for velocities: the unit label, the displayed text and the conversion from
 * displayed numbers all come from TextUtility's velocity helpers.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UIVelocityInputField : UIUnitInputField
    {
        protected override void Awake()
        {
            base.Awake();
            unitText.text = TextUtility.getVelocityUnit();
        }

        public override void setValue(float value)
        {
            inputField.text = TextUtility.formatVelocityValue(value, 2);
        }

        public override float convertToUnits(float value)
        {
            return TextUtility.convertFromDisplayVelocity(value);
        }
    }
}
