using System;
using UnityEngine;
using UnityEngine.UI;

public class HelixSettingsUI : SegmentSettingsUI {
	public Slider deltaHeightSlider;

	[NonSerialized]
	public float deltaHeight;

	public virtual void Start() {
		deltaHeightSlider.value = deltaHeight;

		deltaHeightSlider.onValueChanged.AddListener(delegate(float value) {
			// Heights snap to quarter units like the rest of the track
			float newValue = Mathf.Round(value * 4f) / 4f;
			if (newValue != deltaHeight) {
				deltaHeight = newValue;
				applyShapeSettings();
			}
		});
	}
}
