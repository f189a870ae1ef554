using System.Collections.Generic;
using UnityEngine;

// Sweeps a cross-section along a curve: every extrude() adds one ring of vertices and links it to the ring before,
// until end() closes the strip. uvCoord is the centre of a tile of the 16x16 track texture atlas picked by setUV().
public abstract class Extruder {

	public List<Vector3> vertices = new List<Vector3> ();
	public List<Vector3> normals = new List<Vector3> ();
	public List<int> indizes = new List<int> ();
	public List<Vector2> uv = new List<Vector2> ();
	public List<Vector2> uv2 = new List<Vector2> ();

	protected Vector2 uvCoord;

	public abstract void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal);

	public virtual void end() {
	}

	public void setUV(int x, int y) {
		this.uvCoord = new Vector2 ((x + 0.5f) / 16f, (y + 0.5f) / 16f);
	}

	public List<Vector3> getVertices() {
		return this.vertices;
	}

	public List<Vector3> getNormals() {
		return this.normals;
	}

	public List<int> getIndizes() {
		return this.indizes;
	}

	// Links the edge a->b of the ring starting at previous to the same edge of the ring starting at current,
	// wound so that the face looks along cross(tangent, b - a)
	protected void connect(int previous, int current, int a, int b) {
		indizes.Add (previous + a);
		indizes.Add (current + a);
		indizes.Add (previous + b);

		indizes.Add (current + a);
		indizes.Add (current + b);
		indizes.Add (previous + b);
	}

	public void transform(Matrix4x4 matrix) {
		for (int i = 0; i < vertices.Count; i++) {
			vertices [i] = matrix.MultiplyPoint3x4 (vertices [i]);
		}
		for (int i = 0; i < normals.Count; i++) {
			normals [i] = matrix.MultiplyVector (normals [i]).normalized;
		}
	}

	public Mesh getMesh(Matrix4x4 matrix) {
		List<Vector3> meshVertices = new List<Vector3> (vertices.Count);
		foreach (Vector3 vertex in vertices) {
			meshVertices.Add (matrix.MultiplyPoint3x4 (vertex));
		}
		List<Vector3> meshNormals = new List<Vector3> (normals.Count);
		foreach (Vector3 normal in normals) {
			meshNormals.Add (matrix.MultiplyVector (normal).normalized);
		}

		Mesh mesh = new Mesh ();
		mesh.SetVertices (meshVertices);
		mesh.SetNormals (meshNormals);
		mesh.SetUVs (0, uv);
		if (uv2.Count == vertices.Count) {
			mesh.SetUVs (1, uv2);
		}
		mesh.SetTriangles (indizes, 0);
		return mesh;
	}
}
