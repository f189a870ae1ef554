/*
 * Cubic Bezier curve with four serialized control points. Positions come from the Bernstein form
 * and directions from its derivative. inverseTransform converts the points into a transform's
 * local space.
 */
using UnityEngine;

public class CubicBezier : SerializedRawObject {
	[Serialized]
	public Vector3 p0;
	[Serialized]
	public Vector3 p1;
	[Serialized]
	public Vector3 p2;
	[Serialized]
	public Vector3 p3;

	public void drawDebug (Transform transform) {
		Debug.DrawLine(transform.TransformPoint(p0), transform.TransformPoint(p1), Color.cyan);
		Debug.DrawLine(transform.TransformPoint(p2), transform.TransformPoint(p3), Color.yellow);
	}

	public override string ToString () {
		return string.Format("[CubicBezier] " + this.p0.ToString("R") + " / " + this.p1.ToString("R") + " / " + this.p2.ToString("R") + " / " + this.p3.ToString("R"), new object[0]);
	}

	/// <summary>
	/// t = 0 gives p0, t = 1 gives p3, and t = 0.5 gives (p0 + 3 p1 + 3 p2 + p3) / 8.
	/// </summary>
	public Vector3 getPoint (float t) {
		float oneMinusT = 1 - t;
		return
		oneMinusT * oneMinusT * oneMinusT * p0 +
		3 * oneMinusT * oneMinusT * t * p1 +
		3 * oneMinusT * t * t * p2 +
		t * t * t * p3;
	}

	/// <summary>
	/// The derivative is a quadratic Bezier over three times the differences between control
	/// points. Only its normalized direction is returned.
	/// </summary>
	public Vector3 getTangentPoint (float t) {
		Vector3 tp0 = (this.p1 - this.p0) * 3f;
		Vector3 tp1 = (this.p2 - this.p1) * 3f;
		Vector3 tp2 = (this.p3 - this.p2) * 3f;
		float oneMinusT = 1 - t;
		return (oneMinusT * oneMinusT * tp0 + 2 * oneMinusT * t * tp1 + t * t * tp2).normalized;
	}

	/// <summary>
	/// Converts the points in place, so a second call applies the transform twice. The warning
	/// fires when all four points are equal.
	/// </summary>
	public void inverseTransform (Transform transform) {
		if (this.p0 == this.p1 && this.p0 == this.p2 && this.p0 == this.p3) {
			Debug.LogWarning("The control points on this curve appear to have not been set.");
		}
		this.p0 = transform.InverseTransformPoint(this.p0);
		this.p1 = transform.InverseTransformPoint(this.p1);
		this.p2 = transform.InverseTransformPoint(this.p2);
		this.p3 = transform.InverseTransformPoint(this.p3);
	}
}
