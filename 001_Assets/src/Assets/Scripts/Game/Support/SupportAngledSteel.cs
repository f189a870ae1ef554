/*
 * Builds one straight steel column from an offset start point along the support direction to
 * whatever a raycast with layer mask 4096 hits. It adds a base piece, an extruded column mesh with
 * a matching bounding mesh, and middle decorator pieces along the length. If the ray hits nothing,
 * or the column would be shorter than 0.25 units, build returns before foundValidLocation is set
 * and creates no geometry.
 */
using UnityEngine;

public class SupportAngledSteel : SupportSteel
{
	protected override void build ()
	{
		Vector3 position = origin;
		if (supportOffsetOrientation == SupportOffsetOrientation.NORMAL)
		{
			position += normal * supportOffset;
		}
		else
		{
			position += Vector3.down * supportOffset;
		}

		Ray ray = new Ray (position, direction);
		RaycastHit hit;
		// The ray has unlimited range. With no hit, bottom keeps its previous value and nothing is
		// built.
		if (Physics.Raycast (ray, out hit, float.PositiveInfinity, 4096))
		{
			bottom = hit.point;
		}
		else
		{
			return;
		}

		if (position.y - bottom.y < 0.25f)
		{
			return;
		}

		transform.position = position;
		foundValidLocation = true;

		GameObject newBaseGO = (GameObject)Instantiate (supportBaseGO);
		newBaseGO.transform.parent = instance.transform;
		newBaseGO.transform.position = bottom;
		// The base faces the horizontal direction from the top toward the foot; y is zeroed so the
		// base stays upright.
		Vector3 dir = bottom - position;
		dir.y = 0.0f;
		newBaseGO.transform.forward = dir;

		instance.gameObject.AddComponent<MeshRenderer> ().sharedMaterial = material;
		Extruder extruder = getShapeExtruder ();
		// Two cross-sections, one at the top and one at the foot, give a single straight piece.
		// The vertices are then moved into instance-local space for both the mesh and the bounding
		// mesh.
		extruder.extrude (position, Vector3.down, Vector3.forward);
		extruder.extrude (bottom, Vector3.down, Vector3.forward);
		extruder.transform (instance.transform.worldToLocalMatrix);

		BoundingMesh boundingMesh = instance.AddComponent<BoundingMesh> ();
		boundingMesh.layers = BoundingVolume.Layers.Support;
		boundingMesh.setMesh (extruder.vertices.ToArray (), extruder.indizes.ToArray ());
		boundingVolumes.Add (boundingMesh);

		Mesh mesh = extruder.getMesh (Matrix4x4.identity);
		MeshFilter mf = instance.gameObject.AddComponent<MeshFilter> ();
		mf.mesh = mesh;
		generatedMeshes.Add (mesh);

		// Decorators are placed at distance d measured from the foot. For a 2.0-long column with
		// spacing 0.6, they go at 0.6 and 1.2, and 1.8 stops because 0.2 is not above 0.2. A
		// spacing of zero or less places only the first one, then breaks so the loop cannot run
		// forever.
		float remainingDistance = (position - bottom).magnitude;
		float d = 0.6f;
		while (remainingDistance - d > 0.2f)
		{
			GameObject newMiddleGO = (GameObject)Instantiate (supportMiddleGO);
			newMiddleGO.transform.parent = instance.transform;
			newMiddleGO.transform.position = bottom - direction * d;
			newMiddleGO.transform.up = -direction;

			if (middleDecoratorSpacings <= 0.0f)
				break;
			d += middleDecoratorSpacings;
		}
	}
}
