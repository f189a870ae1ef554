/*
 * Builds one cubic Bezier that bends left from the previous segment's end, with both legs running
 * through a corner point placed ahead along the previous direction.
 */
using System;
using UnityEngine;

/// <summary>
/// Track curve that turns left
/// </summary>
public class LeftCurve4 : TrackSegment4 {

    /// <summary>
    /// Angle of the curve
    /// </summary>
    [NonSerialized][Serialized]
    public float curveAngle;

    /// <summary>
    /// Delta height of the end point
    /// </summary>
    [NonSerialized][Serialized]
    public float deltaHeight;

    protected override void initiate(TrackSegment4 previousSegment) {
        CubicBezier curve = new CubicBezier();
        // Sets the leg length. With size 3 and min90CurveSize 2 this gives 4, so the corner sits
        // 3.5 direction lengths ahead; a height change above 2 drops the extra length.
        int heightAdjust = size + (track.TrackedRide.min90CurveSize - 1);
        if (Mathf.Abs(deltaHeight) > 2) {
            heightAdjust = size;
        }
        curve.p0 = previousSegment.getEndpoint();
        Vector3 previousDirection = previousSegment.getDirection();
        previousDirection *= previousSegment.getLengthMultiplicator() * (heightAdjust - 0.5f);
        Vector3 doubleP3 = curve.p0 + previousDirection;
        curve.p1 = curve.p0 + (doubleP3 - curve.p0) * 0.55191505f;
        if (deltaHeight != 0) {
            curve.p3 = doubleP3 + Quaternion.AngleAxis(curveAngle, Vector3.up) * previousDirection;
        } else {
            // Cross(up, direction) points to the right, so subtracting it sends the end leg left.
            // When there is a height change, the end instead follows the previous direction
            // rotated by curveAngle.
            curve.p3 = doubleP3 - Vector3.Cross(Vector3.up, curve.p1 - curve.p0).normalized * (heightAdjust - 0.5f);
        }
        curve.p2 = curve.p3 - (curve.p3 - doubleP3) * 0.55191505f;
        addCurve(curve);
    }

    public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
        base.initiateFromSettings(settings, isPreview);
        curveAngle = settings.curveAngle;
        deltaHeight = settings.deltaHeight;
    }

}
