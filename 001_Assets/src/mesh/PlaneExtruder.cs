/*
 * Builds a flat strip one ring per extrude() call: each ring is a left and right vertex spaced
 * width apart across the curve, plus a copy with flipped normals when double sided. Consecutive
 * rings are joined by connect() until end(), after which the next call starts a fresh strip with
 * its length reset to zero.
 */
using UnityEngine;

// Extrudes a flat strip of the given width, facing against the normal (and both ways when double sided).
// setUVRange spans u across the strip and repeats v along its length like BoxExtruder.
public class PlaneExtruder : Extruder {

	private float width;
	private bool doubleSided;
	/// <summary>
	/// Starting as ended makes the first extrude() open a new strip without linking to anything.
	/// </summary>
	private bool ended = true;
	private Vector3 lastMiddlePoint;
	private float totalLength;
	private float uvLeft;
	private float uvRight;
	private float uvRepeatDistance;
	private float uvRepeatCount;

	public PlaneExtruder(float width, bool doubleSided = false) {
		this.width = width;
		this.doubleSided = doubleSided;
	}

	public void setUVRange(float uvLeft, float uvRight, float uvRepeatDistance, float uvRepeatCount) {
		this.uvLeft = uvLeft;
		this.uvRight = uvRight;
		this.uvRepeatDistance = uvRepeatDistance;
		this.uvRepeatCount = uvRepeatCount;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
		this.totalLength = this.ended ? 0 : this.totalLength + (middlePoint - this.lastMiddlePoint).magnitude;

		Vector3 crossVec = Vector3.Cross (normal, tangent).normalized;
		Vector3 left = middlePoint + crossVec * width / 2;
		Vector3 right = middlePoint - crossVec * width / 2;
		Vector3 faceNormal = Vector3.Cross (tangent, right - left).normalized;

		Vector2 uvLeftCoord = this.uvCoord;
		Vector2 uvRightCoord = this.uvCoord;
		if (this.uvRepeatDistance > 0) {
			// Rounding gives a whole number of repeats per uvRepeatDistance; for example distance
			// 4 and count 1.3 round to 5, so v reaches 5 after 4 units.
			float yPos = this.totalLength / this.uvRepeatDistance * Mathf.RoundToInt (this.uvRepeatDistance * this.uvRepeatCount);
			uvLeftCoord = new Vector2 (this.uvLeft, yPos);
			uvRightCoord = new Vector2 (this.uvRight, yPos);
		}

		int sides = this.doubleSided ? 2 : 1;
		int ringStart = vertices.Count;
		for (int side = 0; side < sides; side++) {
			vertices.Add (left);
			vertices.Add (right);
			normals.Add (side == 0 ? faceNormal : -faceNormal);
			normals.Add (side == 0 ? faceNormal : -faceNormal);
			uv.Add (uvLeftCoord);
			uv.Add (uvRightCoord);
		}

		if (!this.ended) {
			// Each ring adds sides * 2 vertices, so the previous ring begins that many entries
			// earlier.
			int lastRingStart = ringStart - sides * 2;
			connect (lastRingStart, ringStart, 0, 1);
			if (this.doubleSided) {
				// Running the back copy's edge from 3 to 2 reverses its winding to match
				// -faceNormal.
				connect (lastRingStart, ringStart, 3, 2);
			}
		}
		this.lastMiddlePoint = middlePoint;
		this.ended = false;
	}

	public override void end() {
		this.ended = true;
	}
}
