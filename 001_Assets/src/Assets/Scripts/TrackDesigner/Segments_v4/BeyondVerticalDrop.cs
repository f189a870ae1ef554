/*
 * Track piece that continues from a flat segment whose end normal points within 1 degree of
 * straight down. It drops by the segment's real size while moving 1.5 length units forward.
 */
using UnityEngine;

public class BeyondVerticalDrop : TrackSegment4 {
	protected override void initiate(TrackSegment4 previousSegment) {
		float lengthMult = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDir = previousSegment.getHorizontalDirection();
		float downLength = 1.5f * lengthMult;

		CubicBezier curve0 = new CubicBezier();
		curve0.p0 = previousSegment.getEndpoint();
		curve0.p3 = curve0.p0 + horizontalDir * downLength + Vector3.down * this.getRealSize();
		// The first handle reaches 3 units forward and the second sits 1.5 above the end point.
		// The curve therefore leaves horizontally and arrives heading straight down.
		curve0.p1 = curve0.p0 + horizontalDir * (3f) * lengthMult;
		curve0.p2 = curve0.p3 + Vector3.up * 1.5f;
		this.addCurve(curve0);
	}

	public override bool canBeBanked () {
		return false;
	}

	public override bool canBuild(TrackSegment4 previousSegment) {
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			return false;
		}

		float angle = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		if (Mathf.Abs(Mathf.DeltaAngle(angle, 0)) > 1f) {
			return false;
		}

		return true;
	}

	protected override int getMinimumSize() {
		return 5;
	}
}
