/*
 * Adds a single Bezier that drops 3 units from the previous segment's end, with its normal taken
 * from the turning tangent in the same way as LoopIn4.
 */
using UnityEngine;

public class LoopOut4 : TrackSegment4 {

    protected override void initiate(TrackSegment4 previousSegment) {
        CubicBezier curve = new CubicBezier();
        curve.p0 = previousSegment.getEndpoint();
        curve.p3 = curve.p0 - previousSegment.getHorizontalDirection() * 0.5f;
        curve.p3.z += 0.5f;
        curve.p3.y -= 3;
        curve.p1 = curve.p0 + previousSegment.getDirection() * 1.5f;
        // The last handle copies the offset of the previous segment's first handle, reversed, and
        // takes that handle's height, so the descent mirrors the curve before it.
        curve.p2 = curve.p3 + (previousSegment.getStartpoint() - previousSegment.curves[0].p1);
        curve.p2.y = previousSegment.curves[0].p1.y;
        addCurve(curve);
    }

    public override Vector3 getNormalPoint(float t) {
        if (t < 0.01f) {
            return base.getNormalPoint(t);
        }
        Vector3 tangent = getTangentPoint(t);
        Vector3 tangentBefore = getTangentPoint(t - 0.01f);
        Vector3 normalDirection = Vector3.Cross(tangent, -tangentBefore);
        return Vector3.Cross(tangent, normalDirection);
    }

    public override bool allowMultipleSupports() {
        return false;
    }

}
