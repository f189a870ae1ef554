using UnityEngine;

// A special segment (loop, helix, corkscrew...) the track builder offers, as configured in the AssetManager.
public class SpecialSegmentSettings : ScriptableObject {
	public string displayName;
	public Sprite preview;
	public TrackSegment4 segmentPrefab;
	public float curveAngle;
	public bool isInverted;
}
