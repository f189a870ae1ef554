/*
 * Edits a segment's train target velocity. On end of edit, the input is clamped to the ride's
 * per-segment range, shown back, and applied to the segment only if it differs from the current
 * value.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class ChangeTrainTargetVelocitySettingsUI : SegmentSettingsUI {
	public UIVelocityInputField targetVelocityInput;

	[NonSerialized]
	public float targetVelocity;

	public virtual void Start() {
		targetVelocityInput.setValue(targetVelocity);

		targetVelocityInput.inputField.onEndEdit.AddListener(delegate(string value) {
			TrackedRide trackedRide = trackSegment.track.TrackedRide;
			float newValue = Mathf.Clamp(targetVelocityInput.getValue(), trackedRide.minPerSegmentVelocity, trackedRide.maxPerSegmentVelocity);
			targetVelocityInput.setValue(newValue);
			if (newValue != targetVelocity) {
				targetVelocity = newValue;
				trackSegment.applySettingsFromUI(this);
			}
		});
	}
}
