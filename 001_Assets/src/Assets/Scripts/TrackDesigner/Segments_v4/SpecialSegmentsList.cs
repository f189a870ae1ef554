using System;
using UnityEngine;

// The special segments a tracked ride can be built with.
public class SpecialSegmentsList : ScriptableObject {
	public SpecialSegmentSettings[] specialSegments = new SpecialSegmentSettings[0];

	public bool hasSpecialSegment(SpecialSegmentSettings specialSegmentSettings) {
		return Array.IndexOf(this.specialSegments, specialSegmentSettings) >= 0;
	}
}
