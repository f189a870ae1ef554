/*
 * Edits a launch segment's target speed within bounds that callers set before Start; the range
 * defaults from 0 to unbounded. Entered values are clamped, shown back, and applied only when they
 * differ from the current speed.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class LaunchSpeedSettingsUI : SegmentSettingsUI {
	public UIVelocityInputField speedInput;

	[NonSerialized]
	public float targetSpeed;

	private float minSpeed;
	private float maxSpeed = float.PositiveInfinity;

	public void setMinSpeed(float minSpeed) {
		this.minSpeed = minSpeed;
	}

	public void setMaxSpeed(float maxSpeed) {
		this.maxSpeed = maxSpeed;
	}

	public virtual void Start() {
		speedInput.setValue(targetSpeed);

		speedInput.inputField.onEndEdit.AddListener(delegate(string value) {
			float newValue = Mathf.Clamp(speedInput.getValue(), minSpeed, maxSpeed);
			speedInput.setValue(newValue);
			if (newValue != targetSpeed) {
				targetSpeed = newValue;
				trackSegment.applySettingsFromUI(this);
			}
		});
	}
}
