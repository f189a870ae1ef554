/*
 * Builds half a loop going down from a flat segment whose end normal points within 1 degree of
 * straight up. The first quarter circle goes forward and down; the second keeps going down and
 * turns back, so the track ends heading the opposite way. An offset shifts the end sideways by
 * offset horizontal units, shared between the quarters by their vertical lengths. Vertical legs
 * are rounded to quarter units; horizontal legs are not.
 */
using UnityEngine;

public class HalfLoopDown : TrackSegment4 {
	public HalfLoopSettingsUI segmentSettingsUIGO;
	[System.NonSerializedAttribute]
	[Serialized]
	protected int offset = 0;

	protected override void initiate(TrackSegment4 previousSegment) {
		float fullSize = 1 + this.size;
		float lengthMult = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 direction = previousSegment.getHorizontalDirection();
		Vector3 sidePerp = Vector3.Cross(Vector3.up, direction).normalized * (float)offset;

		// With size 2 and multiplier 1: fullSize 3, offsetDistance ceil(1.5) = 2, distanceAround
		// 2, distanceBelow and realDistanceBelow 3, overall 5. The end lies 5 below and 1 ahead of
		// the start.
		float offsetDistance = Mathf.CeilToInt(fullSize/2f) * lengthMult;
		float distanceAround = Mathf.RoundToInt(offsetDistance * 4f) / 4f;
		float distanceBelow = fullSize * lengthMult;
		float realDistanceBelow = Mathf.RoundToInt(distanceBelow * 4f) / 4f;
		float realOverallDistance = distanceAround + realDistanceBelow;

		CubicBezier curve0 = this.getQuarterCircle(previousSegment.getEndpoint(), direction * offsetDistance, Vector3.down * distanceAround);
		// The first quarter's end takes 2/5 of the sideways shift and its second handle half of
		// that. The second quarter adds the remaining 3/5, for a total of offset times the
		// multiplier.
		curve0.p3 += sidePerp * lengthMult * (distanceAround / realOverallDistance);
		curve0.p2 += sidePerp * lengthMult * (distanceAround / realOverallDistance) / 2f;

		CubicBezier curve1 = this.getQuarterCircle(curve0.p3, Vector3.down * realDistanceBelow, -direction * distanceBelow);
		curve1.p1 += sidePerp * lengthMult * (realDistanceBelow / realOverallDistance) / 2f;
		curve1.p3 += sidePerp * lengthMult * (realDistanceBelow / realOverallDistance);
		curve1.p2 += sidePerp * lengthMult * (realDistanceBelow / realOverallDistance);

		this.addCurve(curve0);
		this.addCurve(curve1);
	}

	public override float getAdditionalRotation () {
		return 180f;
	}

	public override bool canControlBanking () {
		return false;
	}

	public override bool allowMultipleSupports () {
		return false;
	}

	private CubicBezier getQuarterCircle (Vector3 start, Vector3 firstDirection, Vector3 secondDirection) {
		CubicBezier curve = new CubicBezier();

		curve.p0 = start;
		Vector3 middle = curve.p0 + firstDirection;
		curve.p1 = curve.p0 + (middle - curve.p0) * 0.55191502449f;
		curve.p3 = middle + secondDirection;
		curve.p2 = curve.p3 - (curve.p3 - middle) * 0.55191502449f;

		return curve;
	}

	/// <summary>
	/// Crosses the tangent with a horizontal side vector, giving a normal in the loop's plane that
	/// is perpendicular to the track.
	/// </summary>
	public override Vector3 getNormalPoint (float t) {
		Vector3 tangent = this.getTangentPoint(t);
		Vector3 center = Vector3.Cross(this.getHorizontalDirection(), Vector3.up).normalized;
		return Vector3.Cross(tangent, center).normalized;
	}

	public override bool canBuild(TrackSegment4 previousSegment) {
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			return false;
		}

		float angle = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		if (Mathf.Abs(Mathf.DeltaAngle(angle, 180f)) > 1f) {
			return false;
		}

		return true;
	}

	public override SegmentSettingsUI loadSettingsToUI () {
		HalfLoopSettingsUI settings = (HalfLoopSettingsUI)UnityEngine.MonoBehaviour.Instantiate(this.segmentSettingsUIGO);
		settings.offset = this.offset;
		return settings;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI) {
		if (settingsUI is HalfLoopSettingsUI) {
			HalfLoopSettingsUI halfLoopSettingsUI = (HalfLoopSettingsUI)settingsUI;
			this.offset = halfLoopSettingsUI.offset;
		}
	}
}
