/*
 * Builds a straight segment as one cubic Bézier that starts at the previous segment's endpoint and
 * runs along its direction for size times its length multiplicator, with the control points at
 * thirds.
 */
using UnityEngine;

public class Straight4 : TrackSegment4 {

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier curve0 = new CubicBezier();

		Vector3 offset = previousSegment.getDirection() * previousSegment.getLengthMultiplicator() * this.size;
		curve0.p0 = previousSegment.getEndpoint();
		curve0.p1 = curve0.p0 + offset / 3f;
		curve0.p2 = curve0.p0 + offset * 2f / 3f;
		curve0.p3 = curve0.p0 + offset;

		this.addCurve(curve0);
	}
}
