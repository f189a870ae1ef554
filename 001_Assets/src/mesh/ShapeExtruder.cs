/*
 * Turns each extrude call into one ring of vertices. Each ring places the profile's x, y and z
 * along a frame built from the tangent and normal, then stitches the ring to the previous one
 * through connect. lastRingStart carries the previous ring's first vertex index between calls, so
 * the first ring after construction or end() adds vertices but no faces. The inherited vertices,
 * normals and uv lists grow in step, one entry each per addVertex.
 */
using UnityEngine;

// Extrudes a 2D profile (x to the right of the track, y up = against the track normal), wound clockwise for
// faces that look outwards; setInverted flips them. With faceSmoothing the profile corners share smoothed normals.
public class ShapeExtruder : Extruder {

	/// <summary>
	/// True treats the profile as a closed loop with count edges; false leaves an open strip with
	/// count - 1 edges.
	/// </summary>
	public bool connectLastVertexToFirst = true;
	public bool faceSmoothing;

	private Vector3[] shape = new Vector3[0];
	private Vector2[] uvCoords;
	private bool inverted;
	/// <summary>
	/// -1 means there is no previous ring to connect to.
	/// </summary>
	private int lastRingStart = -1;

	public void setShape(Vector3[] shape, bool faceSmoothing = false) {
		this.shape = shape;
		this.faceSmoothing = faceSmoothing;
	}

	public void setUVCoords(Vector2[] uvCoords) {
		this.uvCoords = uvCoords;
	}

	public void setInverted(bool inverted) {
		this.inverted = inverted;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
		Vector3 forward = tangent.normalized;
		// The normal must not be parallel to the tangent, or right and up collapse to zero.
		Vector3 right = Vector3.Cross (forward, normal).normalized;
		Vector3 up = Vector3.Cross (forward, right);

		int count = shape.Length;
		// For a 4-point profile, a closed loop gives 4 edges and an open one gives 3.
		int edges = connectLastVertexToFirst ? count : count - 1;
		Vector3[] points = new Vector3[count];
		for (int i = 0; i < count; i++) {
			points [i] = middlePoint + right * shape [i].x + up * shape [i].y + forward * shape [i].z;
		}
		// In an open profile the last entry is never written and stays zero.
		Vector3[] edgeNormals = new Vector3[count];
		for (int i = 0; i < edges; i++) {
			// Each edge normal is perpendicular to the extrusion direction and to the edge. The
			// modulo wraps the last edge of a closed profile back to point 0.
			edgeNormals [i] = Vector3.Cross (forward, points [(i + 1) % count] - points [i]).normalized * (inverted ? -1 : 1);
		}

		int ringStart = vertices.Count;
		if (faceSmoothing) {
			for (int i = 0; i < count; i++) {
				bool hasPrevious = i > 0 || connectLastVertexToFirst;
				bool hasNext = i < edges;
				// Smoothing sums the two neighbouring edge normals; for count 4, point 0 uses
				// edges 0 and 3. An open profile's end points get only their one edge.
				Vector3 vertexNormal = (hasNext ? edgeNormals [i] : Vector3.zero) + (hasPrevious ? edgeNormals [(i + count - 1) % count] : Vector3.zero);
				addVertex (points [i], vertexNormal.normalized, i);
			}
		} else {
			// Flat shading gives every edge its own pair of vertices, so a ring holds 2 * edges
			// vertices instead of count. Consecutive rings must share the same layout, because
			// connect uses the same offsets in both.
			for (int i = 0; i < edges; i++) {
				addVertex (points [i], edgeNormals [i], i);
				addVertex (points [(i + 1) % count], edgeNormals [i], (i + 1) % count);
			}
		}

		if (lastRingStart >= 0) {
			for (int i = 0; i < edges; i++) {
				// a and b are the in-ring offsets of edge i's two ends: profile indices when
				// smoothed, slots 2i and 2i+1 when flat.
				int a = faceSmoothing ? i : i * 2;
				int b = faceSmoothing ? (i + 1) % count : i * 2 + 1;
				if (inverted) {
					// Passing the ends swapped when inverted matches the flipped edge normals.
					connect (lastRingStart, ringStart, b, a);
				} else {
					connect (lastRingStart, ringStart, a, b);
				}
			}
		}
		lastRingStart = ringStart;
	}

	private void addVertex(Vector3 position, Vector3 normal, int shapeIndex) {
		vertices.Add (position);
		normals.Add (normal);
		// Falls back to the inherited uvCoord when no per-point UVs are set or the array is
		// shorter than the profile.
		uv.Add (uvCoords != null && shapeIndex < uvCoords.Length ? uvCoords [shapeIndex] : uvCoord);
	}

	public override void end() {
		// The next extrude then starts a fresh, unconnected piece.
		lastRingStart = -1;
	}
}
