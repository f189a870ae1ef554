using System;
using UnityEngine;

// Base of the panels that edit the settings of a special track segment; the track builder sets both fields.
public class SegmentSettingsUI : MonoBehaviour {
	[NonSerialized]
	public TrackSegment4 trackSegment;

	[NonSerialized]
	public TrackBuilder trackBuilder;

	// Settings that change the segment's shape need a new ghost, which takes them over from this panel
	protected void applyShapeSettings() {
		trackSegment.applySettingsFromUI(this);
		if (trackBuilder != null) {
			trackBuilder.generateNewGhost();
		}
	}
}
