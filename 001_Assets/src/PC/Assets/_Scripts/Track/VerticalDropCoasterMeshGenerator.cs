/*
 * Builds vertical drop coaster track from two side tubes and a raised center tube, all with the
 * same radius, plus a collision box and a closed build-volume box. For a segment within about
 * 11.5° of vertical, sampleAt leaves the center tube out and getCrossBeamVariation returns the
 * flat crossbeam object. prepare must run before sampleAt to create the extruders. getMesh then
 * joins the three tubes into one mesh in the target's local space.
 */
using UnityEngine;

public class VerticalDropCoasterMeshGenerator:MeshGenerator {
	public GameObject flatCrossbeamGO;

	TubeExtruder centerTubeExtruder;
	TubeExtruder leftTubeExtruder;
	TubeExtruder rightTubeExtruder;
	
	BoxExtruder collisionMeshExtruder;
	
	const float tubesRadius = 0.03421f;
	const int tubesVertCount = 6;

	const float buildVolumeWidth = 0.92f;
	const float buildVolumeHeight = 0.85f;

	protected override void Initialize() {
		base.Initialize();
		// The side tubes sit 0.23736 to each side of the pivot. Crossbeams are spaced a third of a
		// unit apart and follow the track's bend.
		trackWidth = 0.47472f;
		crossBeamSpacing = 0.33333334f;
		bendCrossBeamsToTrackShape = true;
	}

	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

		centerTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		centerTubeExtruder.setUV(15, 14);

		leftTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		leftTubeExtruder.setUV(15, 14);
		
		rightTubeExtruder = new TubeExtruder(tubesRadius, tubesVertCount);
		rightTubeExtruder.setUV(15, 14);

		// The collision box uses the tube radius as its height, the same value that railHalfHeight
		// returns.
		collisionMeshExtruder = new BoxExtruder(trackWidth, tubesRadius);

		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		
		setModelExtruders(centerTubeExtruder, leftTubeExtruder, rightTubeExtruder);
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 p = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 sideways = Vector3.Cross(normal, tangent).normalized;
		Vector3 leftPoint = p + sideways*trackWidth/2;
		Vector3 rightPoint = p - sideways*trackWidth/2;

		// useFlatTrackType takes no t and reads only the segment. So in one segment the center
		// tube is either extruded at every sample or at none, and a center mesh is never partial.
		if(!useFlatTrackType(trackSegment)) {
			// The offset is 0.33222 along the normal from the pivot.
			Vector3 centerPoint = p+normal*getCenterPointOffsetY();
			centerTubeExtruder.extrude(centerPoint, tangent, normal);
		}
		
		leftTubeExtruder.extrude(leftPoint, tangent, normal);
		rightTubeExtruder.extrude(rightPoint, tangent, normal);
		collisionMeshExtruder.extrude(p, tangent, normal);

		if(liftExtruder != null) {
			// The lift sits half its height against the normal from the pivot. There is no
			// getInverted factor here, unlike on suspended track.
			liftExtruder.extrude(p-normal*(chainLiftHeight/2), tangent, normal);
		}
	}

	protected override GameObject getCrossBeamVariation (TrackSegment4 trackSegment, int beamNumber) {
		if(useFlatTrackType(trackSegment)) {
			return flatCrossbeamGO;
		}
		return base.getCrossBeamVariation(trackSegment, beamNumber);
	}

	/// <summary>
	/// The segment counts as flat if the first curve's start-to-control direction, or the segment
	/// direction, is within about 11.5° of straight up or down. That angle is the arccos of 0.98.
	/// </summary>
	bool useFlatTrackType(TrackSegment4 trackSegment) {
		return Mathf.Abs(Vector3.Dot((trackSegment.curves[0].p1-trackSegment.curves[0].p0).normalized, Vector3.up)) > 0.98f ||
			Mathf.Abs(Vector3.Dot((trackSegment.getDirection()), Vector3.up)) > 0.98f;
	} 
	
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
		return 0.33222f;
	}

	/// <summary>
	/// Zero offset keeps the crossbeams at the pivot height.
	/// </summary>
	public override float getCrossBeamOffsetY () {
		return 0f;
	}
	
	public override float trackOffsetY () {
		return 0.41f;
	}

	public override float getTunnelOffsetY () {
		return 0.35f;
	}

	public override float getTunnelWidth () {
		return 0.95f;
	}
	
	public override float getTunnelHeight () {
		return 1.3f;
	}
	
	protected override float railHalfHeight() {
		return tubesRadius;
	}
}
