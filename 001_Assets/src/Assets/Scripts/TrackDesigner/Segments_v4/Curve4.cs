/*
 * Builds a flat turn of angle degrees as one Bezier curve. Its end lies on a chord derived from an
 * inner radius of size and an outer radius of 2.5 times size. initiateFromSettings forces size to
 * 1.
 */
using UnityEngine;

public class Curve4 : TrackSegment4 {
	[System.NonSerializedAttribute]
	[Serialized]
	public float angle = 0;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier curve0 = new CubicBezier();

		Vector3 curveDirection = previousSegment.getDirection();
		Vector3 curveAxis = previousSegment.getAxisDirection();

		float sign = Mathf.Sign(angle);

		float radiusInner = 1 * (float) this.size;
		float radiusOuter = 2.5f * (float) this.size;

		// At 90 degrees the law of cosines reduces to sqrt(outer² + inner²). Size 1 gives dTo
		// about 2.69 and phi about 21.8 degrees.
		float dTo = Mathf.Sqrt(radiusOuter*radiusOuter + radiusInner*radiusInner - 2 * radiusInner * radiusOuter * Mathf.Cos(90f*Mathf.Deg2Rad));
		float phi = (Mathf.Asin(radiusInner * Mathf.Sin(90f*Mathf.Deg2Rad)/dTo)) * Mathf.Rad2Deg;

		Debug.Log(dTo);

		// When the direction differs from the axis direction (dot below 0.8), phi becomes 45 minus
		// phi, which is 23.2 degrees for size 1.
		if (Vector3.Dot(curveDirection, curveAxis) < .8f) {
			phi = 45f - phi;
		}

		phi *= sign;

		Debug.Log("alpha " + phi);

		float vLden = radiusInner + radiusOuter;

		// Arc handle factor 4/3 tan(angle/4). At 90 degrees it is about 0.552, so size 1 gets
		// handles about 1.93 long.
		float b2c = 4f * Mathf.Tan(Mathf.Abs(angle)*Mathf.Deg2Rad/4f)/3f;

		curve0.p0 = previousSegment.getEndpoint();
		curve0.p1 = curve0.p0 + curveDirection * vLden * b2c;
		curve0.p3 = curve0.p0 + Quaternion.AngleAxis(phi, Vector3.up) * curveDirection * dTo;
		curve0.p2 = curve0.p3 - Quaternion.AngleAxis(angle, Vector3.up)  * curveDirection * vLden * b2c;

		this.addCurve(curve0);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.curveAngle;
		this.size = 1;
	}
}
