/*
 * Moves the track forward and sideways by equal amounts with one Bezier curve, changes its height
 * by the segment size and adds a 180-degree roll to deltaRotation. The sign of angle picks the
 * side and the direction of the roll.
 */
using UnityEngine;

public class Corkscrew4 : TrackSegment4 {
	[System.NonSerializedAttribute]
	[Serialized]
	public float angle = 0;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier curve0 = new CubicBezier();

		Vector3 sideCurve = Vector3.Cross(Vector3.up, previousSegment.getDirection()).normalized;
		float rollAngle = 180f;
		if (this.angle > 0f) {
			sideCurve = sideCurve * -1;
			rollAngle = rollAngle * -1;
		}

		curve0.p0 = previousSegment.getEndpoint();

		float lengthMult = previousSegment.getLengthMultiplicatorHorizontal();
		// The end lies (0.5 + size) horizontal units forward and the same distance against
		// sideCurve: size 1 with multiplier 1 gives 1.5 each way.
		curve0.p3 = curve0.p0 + previousSegment.getHorizontalDirection() * lengthMult * (0.5f + this.size) - sideCurve * lengthMult * (0.5f + this.size);

		// A previous end normal with an upward component lowers the end by size; otherwise the end
		// is raised. The sign of the roll follows the same choice.
		if (Vector3.Dot(previousSegment.getNormal(1f), Vector3.down) < 0f) {
			curve0.p3.y -= this.size;
			this.deltaRotation += -rollAngle;
		} else {
			curve0.p3.y += this.size;
			this.deltaRotation += rollAngle;
		}

		curve0.p1 = curve0.p0 + previousSegment.getDirection() * this.size;
		// The handles make the curve leave along the old direction and arrive heading against
		// sideCurve, the way it was shifted.
		curve0.p2 = curve0.p3 + sideCurve * this.size;

		this.addCurve(curve0);
	}

	public override float getAdditionalRotation () {
		return 180f;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.specialSegmentSettings.curveAngle;
	}

	public override bool canBuild(TrackSegment4 previousSegment) {
		// Only build, when the segmentbefore has no or a very small heightdifferenz

		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f) {
			return false;
		}

		return true;
	}
}
