/*
 * A whole-number slider for the offset; a changed integer value is applied and, through
 * applyShapeSettings, a new ghost is generated.
 */
using System;
using UnityEngine.UI;

public class HalfLoopSettingsUI : SegmentSettingsUI {
	public Slider offsetSlider;

	[NonSerialized]
	public int offset;

	public virtual void Start() {
		offsetSlider.wholeNumbers = true;
		offsetSlider.value = offset;

		offsetSlider.onValueChanged.AddListener(delegate(float value) {
			if ((int)value != offset) {
				offset = (int)value;
				applyShapeSettings();
			}
		});
	}
}
