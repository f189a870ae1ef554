/*
 * Bends the track from the previous segment's slope to the slope that getSlopeAngle gives for
 * deltaHeight, using one Bezier curve. The angle difference becomes a height gain per unit. That
 * gain, quantized to eighths, decides how many extra units the curve needs. The end point is
 * placed forward by that length and up or down by the gain, and the handle lengths come from the
 * rise and the new slope.
 */
using UnityEngine;

public class ChangeHeight4 : TrackSegment4 {
	const float maxHeightSubdivisionsPerUnit = 8f;
	[System.NonSerializedAttribute]
	[Serialized]
	public float deltaHeight = 0f;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier curve0 = new CubicBezier();
		curve0.p0 = previousSegment.getEndpoint();

		// Slope of the previous end in degrees, positive when it heads upward.
		float angle1 = Vector3.Angle(previousSegment.getDirection(), previousSegment.getHorizontalDirection()) * Mathf.Sign(previousSegment.getDirection().y);
		float angle2 = this.getSlopeAngle(previousSegment.getLengthMultiplicatorHorizontal(), this.deltaHeight);

		float dAngle = Mathf.DeltaAngle(angle1, angle2);
		if (Mathf.Abs(dAngle) < .1f) {
			Debug.LogWarning("deltaAngle is 0!");
		}

		float h = this.deltaHeight;

		float dAngleAbs = Mathf.Abs(dAngle);
		if (dAngleAbs < 90f) {
			// Works out to length multiplier times tan(dAngle) / 2: multiplier 1 and 45 degrees
			// give h = 0.5. Differences of 90 degrees or more use 1, and the clamp keeps h within
			// 0 to 1.
			h = previousSegment.getLengthMultiplicatorHorizontal() / Mathf.Sin((90f - dAngleAbs) * Mathf.Deg2Rad) * Mathf.Sin(dAngleAbs * Mathf.Deg2Rad) / 2f;
		} else {
			h = 1f;
		}
		h = Mathf.Clamp01(h);

		// |2h| is rounded to eighths, divided by maxDeltaHeightPerUnit and rounded up. For h 0.5
		// and a limit of 0.5 that gives 2 subdivisions, so size 1 becomes realSize 2.
		float quantizedHeight = Mathf.RoundToInt(Mathf.Abs(h * 2f) * maxHeightSubdivisionsPerUnit)/maxHeightSubdivisionsPerUnit;
		int curveSubdivisions = Mathf.CeilToInt(quantizedHeight/this.track.TrackedRide.maxDeltaHeightPerUnit);
		float realSize = this.size + (curveSubdivisions - 1);
		float ceiledSize = realSize;
		float lengthMultiplikator = previousSegment.getLengthMultiplicator();
		Vector3 direction = previousSegment.getDirection();

		// A near-vertical previous direction would put the end mostly above or below the start, so
		// the horizontal direction and multiplier are used instead.
		if (Mathf.Abs(Vector3.Dot(Vector3.down, direction)) > .8f) {
			direction = previousSegment.getHorizontalDirection();
			lengthMultiplikator = previousSegment.getLengthMultiplicatorHorizontal();
		}

		// A slope of 85 degrees or more at either end shortens the forward reach by half a unit.
		if (Mathf.Abs(angle2) >= 85 || Mathf.Abs(angle1) >= 85) {
			ceiledSize -= 0.5f;
		}

		Debug.Log(angle2 + " / " + angle1 + " / " + dAngle + " / " + h + " / " + previousSegment.getLengthMultiplicator() + " / " + direction);

		curve0.p3 = curve0.p0 + direction * lengthMultiplikator * ceiledSize;

		Debug.Log(previousSegment.getLengthMultiplicatorHorizontal() + " / " + realSize + " / " + curve0.p3);

		float multHeight = Mathf.Sign(dAngle);

		// The rise follows the sign of dAngle but flips when the previous tangent at its end is
		// near vertical.
		if (Mathf.Abs(Vector3.Dot(Vector3.down, previousSegment.getTangentPoint(1f))) > .8f) {
			multHeight = -multHeight;
		}

		curve0.p3.y += h * multHeight * realSize;

		// Rounding
		curve0.p3.y = Mathf.RoundToInt(curve0.p3.y * maxHeightSubdivisionsPerUnit) / maxHeightSubdivisionsPerUnit;

		// Off lines
		float halfer = 0.1f;
		// The first handle length is the rise divided by sin(dAngle), or 0.1 when dAngle is
		// exactly zero. The second is one tenth of realSize.
		if (dAngle != 0f) {
			halfer = Mathf.Abs(curve0.p3.y - curve0.p0.y)/Mathf.Sin(dAngleAbs * Mathf.Deg2Rad);
		}

		float factor = 0.1f * realSize;

		// For a target slope that is not flat the two lengths swap, so the end handle follows the
		// rise.
		if (Mathf.Abs(angle2) > .3f) {
			float tmp = factor;
			factor = halfer;
			halfer = tmp;
		}

		curve0.p1 = curve0.p0 + previousSegment.getDirection() * halfer;
		// The end handle points back along the horizontal direction tilted by angle2, so the curve
		// arrives at the target slope.
		curve0.p2 = curve0.p3 - Quaternion.AngleAxis(angle2, Vector3.Cross(previousSegment.getHorizontalDirection(), Vector3.up)) * previousSegment.getHorizontalDirection() * factor;

		this.addCurve(curve0);

		Debug.Log(previousSegment.curves[0] + " to " + curve0);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		this.deltaHeight = settings.deltaHeight;
	}
}
