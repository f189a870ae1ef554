/*
 * Builds a curve segment as one cubic Bezier from the previous endpoint: a flat quarter turn, or a
 * turn by curveAngle when the height changes.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class RightCurve4 : TrackSegment4 {
	[NonSerialized, Serialized]
	public float curveAngle;

	[NonSerialized, Serialized]
	public float deltaHeight;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier curve = new CubicBezier();
		
		// Widened by the ride's min90CurveSize unless the height changes by more than 2. For
		// example, size 1 with min90CurveSize 3 gives realSize 3 and a leg of 2.5.
		int realSize = size + (track.TrackedRide.min90CurveSize - 1);
		if (Mathf.Abs(deltaHeight) > 2f)
			realSize = size;
		
		// p0
		curve.p0 = previousSegment.getEndpoint();
		
		// p3
		Vector3 preBasedir = previousSegment.getDirection();
		preBasedir *= previousSegment.getLengthMultiplicator() * (realSize - 0.5f);
		Vector3 preEndPoint = curve.p0 + preBasedir;
		
		// 0.55191505 is the usual factor for approximating a quarter circle with one cubic Bezier.
		curve.p1 = curve.p0 + (preEndPoint - curve.p0) * 0.55191505f;
		if (deltaHeight != 0) {
			curve.p3 = preEndPoint + Quaternion.AngleAxis(curveAngle, Vector3.up) * preBasedir;
		} else {
			curve.p3 = preEndPoint + Vector3.Cross(Vector3.up, curve.p1 - curve.p0).normalized * (realSize - 0.5f);
		}
		
		// p2
		curve.p2 = curve.p3 - (curve.p3 - preEndPoint) * 0.55191505f;
		
		addCurve(curve);
	}
	
	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		
		curveAngle = settings.curveAngle;
		deltaHeight = settings.deltaHeight;
	}
}
