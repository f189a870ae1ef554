/*
 * Generates a spinning coaster track as two round side tubes, with a flat collision slab and a
 * build volume. Initialize sets the track spacing and asks for cross beams bent to the track
 * shape. prepare creates the extruders and must run before sampleAt, which adds one cross-section
 * per sample t. getMesh merges the two tubes in the target object's local space.
 */
using UnityEngine;

public class SpinningCoasterMeshGenerator : MeshGenerator {
	private TubeExtruder leftTubeExtruder;
	private TubeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.022835f;
	private const int sideTubesVertCount = 8;

	private const float buildVolumeHeight = 0.8f;

	public SpinningCoasterMeshGenerator() : base() {

	}

	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.376f;
		// Cross beams every third of a unit, bent to follow the track instead of staying straight.
		this.crossBeamSpacing = 0.33333334f;
		this.bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.leftTubeExtruder = new TubeExtruder (SpinningCoasterMeshGenerator.sideTubesRadius, sideTubesVertCount);
		this.leftTubeExtruder.setUV(15, 14);
		this.rightTubeExtruder = new TubeExtruder (SpinningCoasterMeshGenerator.sideTubesRadius, sideTubesVertCount);
		this.rightTubeExtruder.setUV(15, 14);

		// The collision slab is one tube radius high and spans both tubes.
		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, SpinningCoasterMeshGenerator.sideTubesRadius);

		// The build volume width comes from getTunnelWidth (0.9), so the two stay equal.
		this.buildVolumeMeshExtruder = new BoxExtruder (this.getTunnelWidth(), SpinningCoasterMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot (trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		// Tubes sit ±0.188 from the pivot along the sideways axis b.
		Vector3 leftTubePoint = centerPoint + b * this.trackWidth / 2f;
		Vector3 rightTubePoint = centerPoint - b * this.trackWidth / 2f;
		Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();

		this.leftTubeExtruder.extrude (leftTubePoint, tangent, normal);
		this.rightTubeExtruder.extrude (rightTubePoint, tangent, normal);

		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);

		if (this.liftExtruder != null) {
			this.liftExtruder.extrude (centerPointWithLift, tangent, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion (trackSegment, putMeshOnGO);
	
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		return MeshCombiner.start ().add (this.leftTubeExtruder, this.rightTubeExtruder).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float trackOffsetY() {
		return 0.15f;
	}

	public override float getSupportOffsetY() {
		return 0.05f;
	}

	public override float getTunnelOffsetY() {
		return 0.03f;
	}

	public override float getTunnelWidth() {
		return 0.9f;
	}

	public override float getTunnelHeight() {
		// Tied to the build volume height, so tunnel and build volume share the same 0.8 height.
		return SpinningCoasterMeshGenerator.buildVolumeHeight;
	}

	protected override float railHalfHeight() {
		// The rail half-height is the tube radius.
		return SpinningCoasterMeshGenerator.sideTubesRadius;
	}
}
