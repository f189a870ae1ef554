/*
 * Builds an A-frame support: two tubes run from one shared top point, origin plus offset, down to
 * the ground on either side. Each leg's foot is found by a raycast. If either ray misses, nothing
 * is built. instantiateSupport adds each leg's base, tube mesh, bounding mesh and decorators, and
 * build finally adds an optional top piece.
 */
using UnityEngine;

public class SupportSteelABeams : SupportSteel {
	public Vector3 offset;
	protected override void build ()
	{
		// The two legs splay apart by half the left vector on each side of the down direction.
		Vector3 firstSupportDir = (direction + left * 0.5f).normalized;
		Vector3 secondSupportDir = (direction - left * 0.5f).normalized;
		
		Vector3 firstSupportBottom, secondSupportBottom;
		
		Vector3 center = origin + offset;
		
		Ray ray = new Ray (center, firstSupportDir);
		RaycastHit raycastHit;
		// Raycasts use the layer mask 4096 with unlimited range; the hit point becomes the leg's
		// foot.
		if (Physics.Raycast (ray, out raycastHit, float.PositiveInfinity, 4096)) {
			firstSupportBottom = raycastHit.point;
		} else {
			return;
		}
		
		ray = new Ray(center, secondSupportDir);
		if (Physics.Raycast (ray, out raycastHit, float.PositiveInfinity, 4096)) {
			secondSupportBottom = raycastHit.point;
		} else {
			return;
		}
		
		transform.position = center;
		
		foundValidLocation = true;
		instantiateSupport (firstSupportDir, center, firstSupportBottom);
		instantiateSupport (secondSupportDir, center, secondSupportBottom);

		if (supportTopGO != null) {
			GameObject top = Instantiate (supportTopGO);
			top.transform.parent = instance.transform;
			top.transform.position = center;
			top.transform.up = Vector3.up;
		}
	}

	private void instantiateSupport(Vector3 direction, Vector3 top, Vector3 bottom) {
		
		GameObject baseBlock = Instantiate (supportBaseGO);
		baseBlock.transform.parent = instance.transform;
		baseBlock.transform.position = bottom;
		
		// The base block faces horizontally away from the top, along the leg's outward lean.
		Vector3 towardsTop = bottom - top;
		towardsTop.y = 0;
		baseBlock.transform.forward = towardsTop;
		
		GameObject tube = new GameObject("Tube");
		tube.transform.parent = instance.transform;
		tube.transform.localPosition = Vector3.zero;
		tube.transform.localRotation = Quaternion.identity;
		tube.isStatic = true;
		tube.AddComponent<MeshRenderer>().sharedMaterial = material;
		
		Extruder e = new TubeExtruder(tubeRadius, tubeVertCount);
		e.setUV (15, 15);
		e.extrude (top, Vector3.down, Vector3.forward);
		e.extrude (bottom, Vector3.down, Vector3.forward);
		// The vertices are moved into instance-local space once, so the bounding mesh and the
		// render mesh share them. That is also why getMesh receives the identity matrix.
		e.transform (instance.transform.worldToLocalMatrix);	
		
		BoundingMesh bm = instance.AddComponent<BoundingMesh> ();
		bm.layers = BoundingVolume.Layers.Support;
		bm.setMesh (e.vertices.ToArray (), e.indizes.ToArray ());
		boundingVolumes.Add (bm);

		Mesh mesh = e.getMesh (Matrix4x4.identity);
		MeshFilter mf = tube.AddComponent<MeshFilter> ();
		mf.mesh = mesh;
		generatedMeshes.Add (mesh);
	
		// The same spacing rule as a straight pillar, measured along the slanted leg from its
		// foot. Each decorator is aligned with the leg.
		float height = (top - bottom).magnitude;
		float o = 0.6f;
		while (height - o > 0.2f) {
			GameObject MiddleGO = Instantiate (supportMiddleGO);
			MiddleGO.transform.parent = instance.transform;
			MiddleGO.transform.position = bottom - direction * o;
			MiddleGO.transform.up = -direction;
			if (middleDecoratorSpacings <= 0) {
				break;
			}
			o += middleDecoratorSpacings;
		}
		
	}
}
