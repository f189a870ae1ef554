/*
 * Track piece that shifts sideways by size and ends facing its starting direction, built as one
 * cubic Bezier.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class SBend : TrackSegment4 {
	[NonSerialized, Serialized]
	public int direction;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier curve = new CubicBezier();
		int realSize = getRealSize();
		
		float lengthMul = previousSegment.getLengthMultiplicatorHorizontal();
		
		Vector3 perpDir = previousSegment.getHorizontalDirection();
		// direction, plus or minus 1, picks which side the bend goes to.
		Vector3 right = Vector3.Cross(Vector3.up, perpDir).normalized * direction;
		curve.p0 = previousSegment.getEndpoint();
		
		// With realSize 4 and lengthMul 1, p1 = p0 + 2·dir, p3 = p0 + 4·dir + size·right and p2 =
		// p3 - 2·dir, so both ends stay parallel to dir.
		curve.p1 = curve.p0 + perpDir * ((float)realSize / 2) * lengthMul;
		curve.p3 = curve.p0 + perpDir * ((float)realSize) * lengthMul + right * size * lengthMul;
		
		curve.p2 = curve.p3 - perpDir * ((float)realSize / 2) * lengthMul;

		addCurve(curve);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		
		direction = (int) Mathf.Sign(settings.specialSegmentSettings.curveAngle);
	}

	public override bool canBuild(TrackSegment4 previousSegment)
	{
		// Only allowed after a segment whose direction has no vertical part.
		if (Mathf.Abs(previousSegment.getDirection().y) > Mathf.Epsilon) 
			return false;

		return true;
	}

	protected override int getMinimumSize()
	{
		return 3;
	}
}
