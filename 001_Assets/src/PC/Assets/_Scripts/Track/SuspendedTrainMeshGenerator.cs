/*
 * Builds a suspended single-rail track from two extruded profiles: a narrow upper bar with a
 * downward stem, and a lower piece with wide top and bottom flanges joined by a web. Both profiles
 * are extruded at the same pivot, so the gap between them comes only from their coordinates. In
 * the upper profile the stem ends at -0.04206; the lower profile begins at -0.05333. prepare must
 * run before sampleAt, and getMesh joins only these two extruders. No lift extruder is placed
 * here.
 */
using UnityEngine;

public class SuspendedTrainMeshGenerator:MeshGenerator {
	ShapeExtruder topTubeExtruder;
	ShapeExtruder bottomTubeExtruder;
	
	BoxExtruder collisionMeshExtruder;
	
	const float buildVolumeWidth = 0.65f;
	const float buildVolumeHeight = -1.05f;

	protected override void Initialize() {
		base.Initialize();
		// trackWidth is 0.0313, which is the width of the upper bar (x from -0.01565 to 0.01565)
		// and also the width of the collision box.
		trackWidth = 0.0313f;
	}
	
	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		// This is assigned after base.prepare, so it replaces any spacing that call set.
		crossBeamSpacing = 0.166f;

		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

		topTubeExtruder = new ShapeExtruder();
		// Profile points are in cross-section coordinates, with y running from 0 down to -0.04206.
		// The stem is 0.00906 wide.
		topTubeExtruder.setShape(new Vector3[]{new Vector3(-trackWidth/2, 0f, 0f), new Vector3(trackWidth/2, 0f, 0f),
			new Vector3(trackWidth/2, -0.01242f, 0f), new Vector3(0.00453f, -0.01242f, 0f),
			new Vector3(0.00453f, -0.04206f, 0f), new Vector3(-0.00453f, -0.04206f, 0f),
			new Vector3(-0.00453f, -0.01242f, 0f), new Vector3(-trackWidth/2, -0.01242f, 0f)
		}, true);
		topTubeExtruder.setUV(15, 14);

		bottomTubeExtruder = new ShapeExtruder();
		// The flanges span 0.06494 and the web spans 0.01534. The profile is mirrored about x = 0.
		bottomTubeExtruder.setShape(new Vector3[]{new Vector3(-0.03247f, -0.05333f, 0f), new Vector3(0.03247f, -0.05333f, 0f),
			new Vector3(0.03247f, -0.06112f, 0f), new Vector3(0.00767f, -0.06112f, 0),
			new Vector3(0.00767f, -0.12051f, 0f), new Vector3(0.03247f, -0.12051f, 0f),
			new Vector3(0.03247f, -0.12784f, 0f), new Vector3(-0.03247f, -0.12784f, 0f),
			new Vector3(-0.03247f, -0.12051f, 0f), new Vector3(-0.00767f, -0.12051f, 0f),
			new Vector3(-0.00767f, -0.06112f, 0), new Vector3(-0.03247f, -0.06112f, 0f),
		}, true);
		bottomTubeExtruder.setUV(15, 14);

		// The collision box ignores the lower profile's width. It is only the bar width by 0.1.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);

		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;

		setModelExtruders(topTubeExtruder, bottomTubeExtruder);
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 p = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);

		// Both profiles share one frame per sample, so they stay aligned along curves and rolls.
		topTubeExtruder.extrude(p, tangent, normal);
		bottomTubeExtruder.extrude(p, tangent, normal);

		collisionMeshExtruder.extrude(p, tangent, normal);
	}
	
	public override void afterExtrusion (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}
	
	public override Mesh getMesh (GameObject putMeshOnGO) {
		return MeshCombiner.start().add(topTubeExtruder, bottomTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return buildVolumeMeshExtruder;
	}
	
	public override float getCenterPointOffsetY () {
		return 0.04751f;
	}
	
	public override float trackOffsetY () {
		return 1.45048f;
	}
	
	public override float getTunnelOffsetY () {
		return 0.35f;
	}
	
	public override float getTunnelWidth () {
		return 0.85f;
	}
	
	public override float getTunnelHeight () {
		return 1.5f;
	}

	public override int getInverted() {
		return -1;
	}

	/// <summary>
	/// Zero half-height here, unlike the tube tracks, which return their tube radius.
	/// </summary>
	protected override float railHalfHeight() {
		return 0f;
	}
}
