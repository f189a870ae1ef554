/*
 * Shows a max speed field that writes changed values back to the segment, hidden when the ride
 * cannot configure brake speed.
 */
using System;
using Parkitect.UI;

public class BrakeSettingsUI : SegmentSettingsUI {
	public UIVelocityInputField maxSpeedInput;

	[NonSerialized]
	public float maxSpeed;

	public virtual void Start()
	{
		if (!trackSegment.track.TrackedRide.canConfigureBrakeMaxSpeed)
		{
			maxSpeedInput.gameObject.SetActive(false);
			return;
		}

		maxSpeedInput.setValue(maxSpeed);
		
		// Only a changed value is stored and applied.
		maxSpeedInput.inputField.onValueChanged.AddListener(delegate(string value)
		{
			float newValue = maxSpeedInput.getValue();
			if (newValue != maxSpeed)
			{
				maxSpeed = newValue;
				trackSegment.applySettingsFromUI(this);
			}
		});
	}
}
