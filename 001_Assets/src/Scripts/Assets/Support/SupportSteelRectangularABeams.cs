/*
 * Builds an A-frame support with rectangular beams. Its two legs start at the outer ends of the
 * track, which come from the ride's track width. Raycasts along the two splayed directions find
 * the feet, and the build stops if either misses. One BoxExtruder produces a crossbeam plus both
 * legs. That single mesh also serves as the Support-layer bounding mesh.
 */
using UnityEngine;

public class SupportSteelRectangularABeams : SupportTrackedRide {
	public float width;
	public float height;

	protected override void build ()
	{
		
		// The ends lie half the track width to either side of the track point, along left.
		Vector3 rightEnd = origin + left * track.TrackedRide.meshGenerator.trackWidth / 2f;
		Vector3 leftEnd = origin - left * track.TrackedRide.meshGenerator.trackWidth / 2f;
		
		Vector3 firstSupportDir = (direction + left * 0.5f).normalized;
		Vector3 secondSupportDir = (direction - left * 0.5f).normalized;
		
		Vector3 firstSupportBottom, secondSupportBottom;
		
		Ray ray = new Ray (rightEnd, firstSupportDir);
		RaycastHit raycastHit;
		if (Physics.Raycast (ray, out raycastHit, float.PositiveInfinity, 4096)) {
			firstSupportBottom = raycastHit.point;
		} else {
			return;
		}
		
		ray = new Ray(leftEnd, secondSupportDir);
		if (Physics.Raycast (ray, out raycastHit, float.PositiveInfinity, 4096)) {
			secondSupportBottom = raycastHit.point;
		} else {
			return;
		}
		
		transform.position = origin;

		GameObject firstBase = Instantiate (supportBaseGO);
		firstBase.transform.parent = instance.transform;
		firstBase.transform.position = firstSupportBottom;
		Vector3 towardsTop = firstSupportBottom - origin;
		towardsTop.y = 0;
		firstBase.transform.forward = towardsTop;

		GameObject secondBase = Instantiate (supportBaseGO);
		secondBase.transform.parent = instance.transform;
		secondBase.transform.position = secondSupportBottom;
		towardsTop = secondSupportBottom - origin;
		towardsTop.y = 0;
		secondBase.transform.forward = towardsTop;

		instance.AddComponent<MeshRenderer>().sharedMaterial = material;
		
		// The crossbeam runs along left between the two ends, lengthened by half the beam width on
		// each side, with closed ends.
		BoxExtruder e = new BoxExtruder(width, height);
		e.setUV (15, 15);
		e.closeEnds = true;

		e.extrude (leftEnd - left * width / 2f, left, normal);
		e.extrude (rightEnd + left * width / 2f, left, normal);
		e.end ();

		// Closed ends are turned off for the legs, which run straight down from each track end to
		// its raycast foot.
		e.closeEnds = false;
		e.extrude (rightEnd, Vector3.down, Vector3.forward);
		e.extrude (firstSupportBottom, Vector3.down, Vector3.forward);
		e.end ();
		
		e.extrude (leftEnd, Vector3.down, Vector3.forward);
		e.extrude (secondSupportBottom, Vector3.down, Vector3.forward);
		
		// Converting to instance-local space once lets the bounding mesh and getMesh(identity)
		// share the same vertices.
		e.transform (instance.transform.worldToLocalMatrix);	
		
		BoundingMesh bm = instance.AddComponent<BoundingMesh> ();
		bm.layers = BoundingVolume.Layers.Support;
		bm.setMesh (e.vertices.ToArray (), e.indizes.ToArray ());
		boundingVolumes.Add (bm);
		
		Mesh mesh = e.getMesh (Matrix4x4.identity);
		
		MeshFilter mf = instance.AddComponent<MeshFilter> ();
		mf.mesh = mesh;
		
		generatedMeshes.Add (mesh);

		if (supportTopGO != null) {
			GameObject top = Instantiate (supportTopGO);
			top.transform.parent = instance.transform;
			top.transform.position = origin;
			top.transform.up = Vector3.up;
		}
	}
}
