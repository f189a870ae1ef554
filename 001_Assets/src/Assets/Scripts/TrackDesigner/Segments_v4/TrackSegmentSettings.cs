/*
 * Carries the options chosen for a new track segment, including a bit field of special flags.
 */
using UnityEngine;

public class TrackSegmentSettings  {

	public TrackSegment4.SpecialFlags special;
	public float curveAngle;
	public float deltaHeight;
	public float deltaRotation;
	public int size = 1;
	public TrackSegment4 segmentPrefab;
	public SpecialSegmentSettings specialSegmentSettings;
	public SegmentSettingsUI specialSegmentSettingsUI;

	/// <summary>
	/// True when any of the given bits is set.
	/// </summary>
	public bool hasSpecialFlag (TrackSegment4.SpecialFlags checkedFlag) {
		return (this.special & checkedFlag) > 0;
	}

	/// <summary>
	/// Sets or clears exactly the given bits and leaves the others unchanged.
	/// </summary>
	public void setSpecialFlag (TrackSegment4.SpecialFlags checkedFlag, bool value) {
		if (value) {
			this.special |= checkedFlag;
		} else {
			this.special = this.special & ~checkedFlag;
		}
	}
}
