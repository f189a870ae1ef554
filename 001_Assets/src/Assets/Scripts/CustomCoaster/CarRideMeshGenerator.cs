/*
 * Builds a flat road: a plane the width of the track, a box bumper along each edge and a box beam
 * under the center, plus a thin collision box and a build-volume box. prepare creates and
 * registers the extruders. sampleAt places each of them relative to the pivot frame at every
 * sample. getMesh merges the four visual strips into one group on the single material.
 */
using UnityEngine;

public class CarRideMeshGenerator : MeshGenerator {

	private const float sideTubesRadius = 0.01272f;
	private const float buildVolumeHeight = 0.81f;
	private const float bumperWidth = 0.0241f;
	private const float bumperHeight = 0.03827f;
	private const float bumperOffsetY = 0.00798f;
	private const float centerBeamWidth = 0.03658f;
	private const float centerBeamHeight = 0.03172f;

	private PlaneExtruder roadExtruder;
	private BoxExtruder rightBumperExtruder, leftBumperExtruder, centerBeamExtruder;
	private BoxExtruder collisionMeshExtruder;

	private Vector3 previousTangent;

	public CarRideMeshGenerator () : base () {
	}

	protected override void Initialize () {
		base.Initialize ();
		// Road width 0.75; the bumper placement, collision box and build volume all derive from
		// it.
		this.trackWidth = 0.75f;
	}

	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare (trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer> ().sharedMaterial = material;

		this.roadExtruder = new PlaneExtruder (this.trackWidth, true);
		this.roadExtruder.setUVRange (0.01f, 0.865f, 1f, 1f);

		this.rightBumperExtruder = new BoxExtruder (bumperWidth, bumperHeight);
		this.rightBumperExtruder.setUV (14, 15);
		this.leftBumperExtruder = new BoxExtruder (bumperWidth, bumperHeight);
		this.leftBumperExtruder.setUV (14, 15);
		this.centerBeamExtruder = new BoxExtruder (centerBeamWidth, centerBeamHeight);
		this.centerBeamExtruder.setUV (15, 14);

		// Collision box as wide as the road and only 0.01272 thick.
		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, sideTubesRadius);

		this.buildVolumeMeshExtruder = new BoxExtruder (this.trackWidth, buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		// Seeded with the start tangent and overwritten after every sample, so it holds the
		// tangent of the most recent sample.
		this.previousTangent = trackSegment.getTangentPoint (0);

		this.setModelExtruders (new Extruder[] { this.roadExtruder, this.rightBumperExtruder, this.leftBumperExtruder, this.centerBeamExtruder } );
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);

		Vector3 normal = trackSegment.getNormal (t);
		Vector3 middlePoint = this.getTrackPivot (trackSegment.getPoint (t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 crossVec = Vector3.Cross (normal, tangent).normalized;

		Vector3 centerPoint = middlePoint + normal * this.getCenterPointOffsetY ();
		this.roadExtruder.extrude (middlePoint, tangent, normal);
		// Bumpers sit trackWidth/2 + bumperWidth/2 = 0.375 + 0.01205 = 0.38705 to each side, so
		// each bumper's inner face meets the road edge. Each is also shifted 0.00798 along
		// -normal.
		this.rightBumperExtruder.extrude (middlePoint - crossVec * (trackWidth / 2f + bumperWidth / 2) - normal * bumperOffsetY, tangent, normal);
		this.leftBumperExtruder.extrude (middlePoint + crossVec * (trackWidth / 2f + bumperWidth / 2) - normal * bumperOffsetY, tangent, normal);
		// Shifted by half its own height (0.01586) along -normal, so one face of the beam lies in
		// the road plane.
		this.centerBeamExtruder.extrude (middlePoint - normal * centerBeamHeight / 2f, tangent, normal);
		this.collisionMeshExtruder.extrude (middlePoint, tangent, normal);

		// When liftExtruder is set, it follows centerPoint, which is the pivot moved by
		// getCenterPointOffsetY, rather than the road plane.
		if (liftExtruder != null)
			liftExtruder.extrude (centerPoint, tangent, normal);

		this.previousTangent = tangent;
	}

	public override Mesh getMesh (GameObject putMeshOnGO) {
		return MeshCombiner.start ().add (new Extruder[] { 
			this.roadExtruder,
			this.rightBumperExtruder,
			this.leftBumperExtruder,
			this.centerBeamExtruder
		} ).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh (GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder () {
		return this.buildVolumeMeshExtruder;
	}

	public override float getSupportOffsetY () {
		return 0.03f;
	}

	public override float trackOffsetY () {
		return 0.02f;
	}

	public override float getTunnelOffsetY () {
		return 0.0175f;
	}

	public override float getTunnelWidth () {
		return 0.75f;
	}

	/// <summary>
	/// Tunnel height reuses the build volume height.
	/// </summary>
	public override float getTunnelHeight () {
		return buildVolumeHeight;
	}

	protected override float railHalfHeight () {
		return 0f;
	}
}
