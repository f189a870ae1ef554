/*
 * Builds a vertical loop from four quarter-circle Beziers. Two arcs rise from the entry and two
 * from the exit toward the top, each shifted sideways in steps so that the exit ends offset from
 * the entry. The exit half is then reversed so that all four curves run in travel order. The
 * normal comes from how the tangent turns and is blended with the base normal near the ends.
 * canBuild requires level track before the loop, whose end normal points within 0.5° of straight
 * down.
 */
using System;
using UnityEngine;

/// <summary>
/// Track loop segment that rises into a vertical loop and comes back down, with a sideways offset between entry and exit
/// </summary>
public class Loop4 : TrackSegment4 {

    /// <summary>
    /// -1 for left, 1 for right
    /// </summary>
    [NonSerialized]
    [Serialized]
    public int direction;

    protected override void initiate(TrackSegment4 previousSegment) {
        float radhor = getRealSize();
        float extenderHorizontal = 1.05f;
        float extenderVertical = 1.3f;

        float lengthMultiplicator = previousSegment.getLengthMultiplicatorHorizontal();
        radhor *= lengthMultiplicator;
        Vector3 previousDirection = previousSegment.getHorizontalDirection();
        // Sets the sideways offset of the whole loop: direction picks the side and
        // loopHorizontalSize sets the amount.
        Vector3 horizontalDirection = Vector3.Cross(Vector3.up, previousDirection).normalized * direction * track.TrackedRide.loopHorizontalSize;
        float halfRad = (radhor + 1 * lengthMultiplicator);
        // first quarter circle
        CubicBezier trackCurve1 = getQuarterCircle(halfRad, previousSegment.getEndpoint(), previousDirection, Vector3.up);
        // Pulls the first arc's end back by 5% and down by 30% of halfRad, then adds a quarter of
        // the sideways step.
        trackCurve1.p3 -= previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve1.p2 -= previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve1.p3 -= Vector3.up * halfRad * (extenderVertical - 1);
        trackCurve1.p2 -= Vector3.up * halfRad * (extenderVertical - 1) / 2;
        trackCurve1.p3 += horizontalDirection * lengthMultiplicator / 2 / 2;
        trackCurve1.p2 += horizontalDirection * lengthMultiplicator / 2 / 4;
        // middle of loop
        CubicBezier trackCurve2 = getQuarterCircle(radhor / 2, trackCurve1.p3, Vector3.up, -previousDirection);
        trackCurve2.p3 += previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve2.p2 += previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve2.p3 += horizontalDirection * lengthMultiplicator / 2 / 2;
        trackCurve2.p2 += horizontalDirection * lengthMultiplicator / 2 / 4;
        // Re-aims the first handle along the first arc's end tangent so that the two curves join
        // without a kink.
        trackCurve2.p1 = trackCurve2.p0 + (trackCurve1.p3 - trackCurve1.p2).normalized * (trackCurve2.p1 - trackCurve2.p0).magnitude;
        // second quarter circle
        CubicBezier trackCurve3 = getQuarterCircle(halfRad, trackCurve1.p0 + previousDirection * (radhor + 2 * lengthMultiplicator) + horizontalDirection * lengthMultiplicator, -previousDirection, Vector3.up);
        trackCurve3.p3 += previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve3.p2 += previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve3.p3 -= Vector3.up * halfRad * (extenderVertical - 1);
        trackCurve3.p2 -= Vector3.up * halfRad * (extenderVertical - 1) / 2;
        trackCurve3.p3 -= horizontalDirection * lengthMultiplicator / 2 / 2;
        trackCurve3.p2 -= horizontalDirection * lengthMultiplicator / 2 / 4;
        // last quarter circle ending at end point
        CubicBezier trackCurve4 = getQuarterCircle(radhor / 2, trackCurve3.p3, Vector3.up, previousDirection);
        trackCurve4.p3 -= previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve4.p2 -= previousDirection * halfRad * (extenderHorizontal - 1);
        trackCurve4.p3 -= horizontalDirection * lengthMultiplicator / 2 / 2;
        trackCurve4.p2 -= horizontalDirection * lengthMultiplicator / 2 / 4;
        trackCurve4.p1 = trackCurve4.p0 + (trackCurve3.p3 - trackCurve3.p2).normalized * (trackCurve4.p1 - trackCurve4.p0).magnitude;
        // Reverses the exit half so it runs from the top down to the exit. The two halves meet:
        // with radhor 3 and lengthMultiplicator 1, halfRad is 4, and curves 2 and 4 both end 2.5
        // ahead, 4.3 up and half a step sideways, while the exit lies 5 ahead.
        Vector3 temp = trackCurve3.p3;
        Vector3 temp2 = trackCurve3.p2;
        trackCurve3.p3 = trackCurve3.p0;
        trackCurve3.p2 = trackCurve3.p1;
        trackCurve3.p0 = temp;
        trackCurve3.p1 = temp2;
        temp = trackCurve4.p3;
        temp2 = trackCurve4.p2;
        trackCurve4.p3 = trackCurve4.p0;
        trackCurve4.p2 = trackCurve4.p1;
        trackCurve4.p0 = temp;
        trackCurve4.p1 = temp2;

        // The order matters: the segment runs through the entry arc, then the top, then the two
        // reversed exit arcs.
        addCurve(trackCurve1);
        addCurve(trackCurve2);
        addCurve(trackCurve4);
        addCurve(trackCurve3);
    }

    /// <summary>
    /// Goes size along direction to a corner, then size along up, with each handle placed
    /// 0.55191505 of the way toward the corner on its leg.
    /// </summary>
    CubicBezier getQuarterCircle(float size, Vector3 start, Vector3 direction, Vector3 up) {
        CubicBezier curve = new CubicBezier();
        curve.p0 = start;
        Vector3 doubleP3 = curve.p0 + direction * size;
        curve.p1 = curve.p0 + (doubleP3 - curve.p0) * 0.55191505f;
        curve.p3 = doubleP3 + up * size;
        curve.p2 = curve.p3 - (curve.p3 - doubleP3) * 0.55191505f;
        return curve;
    }

    public override Vector3 getNormalPoint(float t) {
        Vector3 tangent = getTangentPoint(t);
        Vector3 tangentBefore = getTangentPoint(t - 0.01f);
        Vector3 normalDirection = Vector3.Cross(tangent, -tangentBefore).normalized;
        Vector3 normal = Vector3.Cross(tangent, normalDirection).normalized;
        // interpolate if near connecting segment
        if (t < 0.1f || t > 0.9f) {
            // Gives the distance to the nearer end. For example, at t = 0.95 this is 0.05, which
            // yields an even blend with the base normal, and the blend is pure base normal at the
            // very ends.
            float deltaT = Mathf.Min(t, Mathf.Abs(t - 1));
            return Vector3.Lerp(base.getNormalPoint(t), normal, deltaT / 0.1f);
        }
        return normal;
    }

    public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
        base.initiateFromSettings(settings, isPreview);
        // A zero angle gives 1, since Mathf.Sign treats zero as positive.
        direction = (int)Mathf.Sign(settings.specialSegmentSettings.curveAngle);
    }

    public override bool canBeBanked() {
        return false;
    }

    public override bool canBuild(TrackSegment4 previousSegment) {
        if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
            return false;
        }
        if (Vector3.Angle(previousSegment.getNormal(1), Vector3.down) > 0.5f) {
            return false;
        }
        return true;
    }

    protected override int getMinimumSize() {
        return 3;
    }

    public override int getMaximumSize() {
        return 7;
    }

    public override bool allowMultipleSupports() {
        return false;
    }

}
