/*
 * Builds suspended coaster track: a thick center tube, two thin side tubes, a flat collision box
 * and a closed build-volume box, all swept along a track segment. prepare must run first because
 * it creates fresh extruders for each segment. sampleAt then adds one cross-section frame at each
 * t to every extruder. getMesh combines only the three tubes into one mesh in the target object's
 * local space. getInverted returns -1, which flips the lift placement and the lift's up direction.
 */
using UnityEngine;

public class SuspendedCoasterMeshGenerator:MeshGenerator {
	public GameObject crossBeamVariationGO;

	TubeExtruder centerTubeExtruder;
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;

	BoxExtruder collisionMeshExtruder;
	
	/// <summary>
	/// The side tube radius is also the height of the collision box and the value of
	/// railHalfHeight.
	/// </summary>
	const float sideTubesRadius = 0.02575f;
	const int sideTubesVertCount = 6;
	
	const float centerTubeRadius = 0.07314f;
	const int centerTubeVertCount = 8;

	const float buildVolumeWidth = 0.95f;
	const float buildVolumeHeight = -1.2f;

	protected override void Initialize() {
		base.Initialize();
		trackWidth = 0.45234f;
	}

	/// <summary>
	/// Each call replaces all extruders, so geometry from an earlier segment never carries over
	/// into this one.
	/// </summary>
	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

		centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
		centerTubeExtruder.setUV(15, 14);

		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		
		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);

		collisionMeshExtruder = new BoxExtruder(trackWidth, sideTubesRadius);

		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		
		setModelExtruders(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder);
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 p = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// sideways is perpendicular to the normal and the tangent. With trackWidth 0.45234, each
		// side tube sits 0.22617 from the pivot.
		Vector3 sideways = Vector3.Cross(normal, tangent).normalized;
		Vector3 leftPoint = p + sideways*trackWidth/2;
		Vector3 rightPoint = p - sideways*trackWidth/2;

		// getCenterPointOffsetY is -0.14587, so the center tube lies 0.14587 against the normal
		// from the pivot.
		Vector3 centerPoint = p+normal*getCenterPointOffsetY();

		centerTubeExtruder.extrude(centerPoint, tangent, normal);
		
		leftTubeExtruder.extrude(leftPoint, tangent, normal);
		rightTubeExtruder.extrude(rightPoint, tangent, normal);
		collisionMeshExtruder.extrude(p, tangent, normal);

		// getInverted is -1, so the subtraction becomes an addition. The lift sits
		// centerTubeRadius plus half the chain lift height along the normal from the center tube,
		// and its up vector is the negated normal.
		if(liftExtruder != null) {
			liftExtruder.extrude(centerPoint-normal*(centerTubeRadius+chainLiftHeight/2)*getInverted(), tangent, normal*getInverted());
		}
	}
	
	public override void afterExtrusion (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	protected override GameObject getCrossBeamVariation (TrackSegment4 trackSegment, int beamNumber) {
		// Beams 0, 4, 8 and so on use the assigned variation object; every other beam uses the
		// base choice.
		if((beamNumber)%4 == 0) {
			return crossBeamVariationGO;
		}
		return base.getCrossBeamVariation(trackSegment, beamNumber);
	}
	
	/// <summary>
	/// Only the visible tubes go into the render mesh. The collision box and the build volume are
	/// returned by their own getters.
	/// </summary>
	public override Mesh getMesh (GameObject putMeshOnGO) {
		return MeshCombiner.start().add(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return buildVolumeMeshExtruder;
	}
	
	public override float getCenterPointOffsetY () {
		return -0.14587f;
	}
	
	public override float trackOffsetY () {
		return 1.4f;
	}

	public override float getTunnelOffsetY () {
		return 0.25f;
	}

	public override float getTunnelWidth () {
		return 1.65f;
	}

	public override float getTunnelHeight () {
		return 1.5f;
	}

	protected override float railHalfHeight() {
		return sideTubesRadius;
	}

	public override int getInverted() {
		return -1;
	}
}
