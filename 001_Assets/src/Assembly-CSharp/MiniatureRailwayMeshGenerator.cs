/*
 * Generates a miniature railway track from two box rails and a wide flat board laid on top of
 * them, plus a collision slab and a build volume. prepare builds the extruders and must run before
 * sampleAt. sampleAt adds one cross-section of each part per sample t. getMesh merges the rails
 * and board in the target object's local space.
 */
using UnityEngine;

public class MiniatureRailwayMeshGenerator : MeshGenerator {
	public Material beamMaterial;

	private BoxExtruder leftBeamExtruder;
	private BoxExtruder rightBeamExtruder;
	private BoxExtruder collisionMeshExtruder;
	private BoxExtruder boardMeshExtruder;

	/// <summary>
	/// Rail cross-section: 0.03159 wide, 0.03662 tall.
	/// </summary>
	private const float sideBeamWidth = 0.03159f, sideBeamHeight = 0.03662f;
	private const float buildVolumeHeight = 0.85f;

	public MiniatureRailwayMeshGenerator() : base() {
		
	}

	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.26108f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		// Cross beam spacing is reset on every prepare call rather than in Initialize.
		this.crossBeamSpacing = 0.25f;

		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.leftBeamExtruder = new BoxExtruder(MiniatureRailwayMeshGenerator.sideBeamWidth, MiniatureRailwayMeshGenerator.sideBeamHeight);
		this.leftBeamExtruder.setUV(0, 9);
		this.rightBeamExtruder = new BoxExtruder(MiniatureRailwayMeshGenerator.sideBeamWidth, MiniatureRailwayMeshGenerator.sideBeamHeight);
		this.rightBeamExtruder.setUV(0, 9);

		this.collisionMeshExtruder = new BoxExtruder(this.trackWidth, MiniatureRailwayMeshGenerator.sideBeamHeight);

		this.buildVolumeMeshExtruder = new BoxExtruder(this.trackWidth, MiniatureRailwayMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		// The board is twice the track width (0.52216) and 0.01 thick, so it extends past both
		// rails.
		this.boardMeshExtruder = new BoxExtruder (this.trackWidth * 2f, 0.01f);
		this.boardMeshExtruder.setUV (3, 0);

		this.setModelExtruders (new Extruder[] { this.leftBeamExtruder, this.rightBeamExtruder, this.boardMeshExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();

		// Rails sit ±0.13054 from the pivot along the sideways axis.
		this.leftBeamExtruder.extrude (centerPoint + b * this.trackWidth / 2f, tangent, normal);
		this.rightBeamExtruder.extrude (centerPoint - b * this.trackWidth / 2f, tangent, normal);
		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);
		// The board is raised one rail height (0.03662) along the normal.
		this.boardMeshExtruder.extrude (centerPoint + normal * MiniatureRailwayMeshGenerator.sideBeamHeight, tangent, normal);

		if (this.liftExtruder != null) {
			this.liftExtruder.extrude (centerPointWithLift, tangent, normal);
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		return MeshCombiner.start ().add (this.leftBeamExtruder, this.rightBeamExtruder, this.boardMeshExtruder).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY() {
		return 0.01831f;
	}

	public override float trackOffsetY() {
		return 0.06692f;
	}

	public override float getTunnelOffsetY() {
		// Derived from the other offsets: 0.06692 - 0.01831 - 0.005 = 0.04361.
		return trackOffsetY () - railHalfHeight () - 0.005f;
	}

	public override float getTunnelWidth() {
		return 0.6f;
	}

	public override float getTunnelHeight() {
		return 0.92f;
	}

	protected override float railHalfHeight() {
		return 0.01831f;
	}
}
