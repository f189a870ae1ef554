/*
 * Adds a trim-brake toggle to the brake settings; the max speed field is editable only while the
 * toggle is on.
 */
using System;
using UnityEngine.UI;

public class BlockBrakeSettingsUI : BrakeSettingsUI
{
    public Toggle actAsTrimBrakeToggle;

    [NonSerialized]
    public bool actAsTrimBrake;

    public override void Start()
    {
        base.Start();
        
        if (!trackSegment.track.TrackedRide.canConfigureBrakeMaxSpeed)
        {
            actAsTrimBrakeToggle.gameObject.SetActive(false);
            return;
        }

        // Only a real change pushes the settings to the segment and updates the field.
        actAsTrimBrakeToggle.onValueChanged.AddListener(delegate(bool value)
        {
            if (value != actAsTrimBrake)
            {
                actAsTrimBrake = value;
                
                trackSegment.applySettingsFromUI(this);
                maxSpeedInput.inputField.interactable = actAsTrimBrake;
            }
        });

        // The listener is already attached, but it ignores this because the value equals
        // actAsTrimBrake.
        actAsTrimBrakeToggle.isOn = actAsTrimBrake;
        maxSpeedInput.inputField.interactable = actAsTrimBrake;
    }
}
