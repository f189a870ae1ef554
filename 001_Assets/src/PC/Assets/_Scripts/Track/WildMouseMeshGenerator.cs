/*
 * Builds wild mouse track from two thin side tubes with no center tube, plus a collision box and a
 * closed build-volume box. prepare creates the extruders for each segment, and sampleAt extrudes
 * one frame per t into each of them. The lift, when present, runs along the center line at the
 * base class's center offset, which this class does not override. getMesh joins only the two side
 * tubes.
 */
using UnityEngine;

public class WildMouseMeshGenerator:MeshGenerator {
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	
	BoxExtruder collisionMeshExtruder;
	
	const float sideTubesRadius = 0.022835f;
	/// <summary>
	/// The side tubes use 8-sided rings, more than the suspended coaster's 6.
	/// </summary>
	const int sideTubesVertCount = 8;

	const float buildVolumeHeight = 0.7f;
	
	protected override void Initialize() {
		base.Initialize();
		// Each side tube sits 0.188 from the pivot. Crossbeams are spaced 0.3 apart.
		trackWidth = 0.376f;
		crossBeamSpacing = 0.3f;
	}
	
	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		
		collisionMeshExtruder = new BoxExtruder(trackWidth, sideTubesRadius);

		// Unlike the other generators, the build volume's width is the track width itself.
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		
		setModelExtruders(leftTubeExtruder, rightTubeExtruder);
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 p = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 sideways = Vector3.Cross(normal, tangent).normalized;
		Vector3 leftPoint = p + sideways*trackWidth/2;
		Vector3 rightPoint = p - sideways*trackWidth/2;

		// This point is used only by the lift extruder below.
		Vector3 centerPoint = p+normal*getCenterPointOffsetY();

		leftTubeExtruder.extrude(leftPoint, tangent, normal);
		rightTubeExtruder.extrude(rightPoint, tangent, normal);
		collisionMeshExtruder.extrude(p, tangent, normal);
		
		if(liftExtruder != null) {
			// The lift keeps the unflipped normal as its up direction.
			liftExtruder.extrude(centerPoint, tangent, normal);
		}
	}
	
	public override void afterExtrusion (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}
	
	public override Mesh getMesh (GameObject putMeshOnGO) {
		return MeshCombiner.start().add(leftTubeExtruder, rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return buildVolumeMeshExtruder;
	}
	
	public override float trackOffsetY () {
		return 0.2225f;
	}

	public override float getSupportOffsetY () {
		return 0.05f;
	}

	public override float getTunnelOffsetY () {
		return 0.15f;
	}

	/// <summary>
	/// The tunnel width reuses buildVolumeHeight, so it is 0.7.
	/// </summary>
	public override float getTunnelWidth () {
		return buildVolumeHeight;
	}

	public override float getTunnelHeight () {
		return 0.95f;
	}

	/// <summary>
	/// Half-height equals the side tube radius, matching the collision box height.
	/// </summary>
	protected override float railHalfHeight() {
		return sideTubesRadius;
	}
}
