using UnityEngine;

// Extrudes a round tube: a regular polygon of vertCount corners around the curve, smoothed unless faceSmoothing is off.
public class TubeExtruder : ShapeExtruder {

	public TubeExtruder(float radius, int vertCount) {
		Vector3[] circle = new Vector3[vertCount];
		for (int i = 0; i < vertCount; i++) {
			float angle = -2f * Mathf.PI * i / vertCount;
			circle [i] = new Vector3 (Mathf.Cos (angle) * radius, Mathf.Sin (angle) * radius, 0f);
		}
		setShape (circle, true);
	}
}
