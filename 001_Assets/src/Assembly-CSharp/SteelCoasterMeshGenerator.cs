/*
 * Generates a steel coaster track from a thick centre spine tube above two thinner side tubes,
 * with a flat collision slab and a build volume. prepare creates the extruders and must run before
 * sampleAt. sampleAt adds one cross-section of all three tubes per sample t. getMesh merges them
 * in the target object's local space.
 */
using UnityEngine;

public class SteelCoasterMeshGenerator : MeshGenerator {
	private TubeExtruder centerTubeExtruder;
	private TubeExtruder leftTubeExtruder;
	private TubeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	/// <summary>
	/// Side tubes: radius 0.02666 with 6 sides. Spine: radius 0.06613 with 8 sides.
	/// </summary>
	private const float sideTubesRadius = 0.02666f;
	private const int sideTubesVertCount = 6;
	private const float centerTubeRadius = 0.06613f;
	private const int centerTubeVertCount = 8;

	private const float buildVolumeHeight = 0.8f;

	public SteelCoasterMeshGenerator() : base() {

	}

	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.45234f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.centerTubeExtruder = new TubeExtruder (SteelCoasterMeshGenerator.centerTubeRadius, centerTubeVertCount);
		this.centerTubeExtruder.setUV(15, 14);
		this.leftTubeExtruder = new TubeExtruder (SteelCoasterMeshGenerator.sideTubesRadius, sideTubesVertCount);
		this.leftTubeExtruder.setUV(15, 14);
		this.rightTubeExtruder = new TubeExtruder (SteelCoasterMeshGenerator.sideTubesRadius, sideTubesVertCount);
		this.rightTubeExtruder.setUV(15, 14);

		// The collision slab spans both side tubes and is one side-tube radius high.
		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, SteelCoasterMeshGenerator.sideTubesRadius);

		this.buildVolumeMeshExtruder = new BoxExtruder (this.trackWidth, SteelCoasterMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders (new Extruder[] { this.centerTubeExtruder, this.leftTubeExtruder, this.rightTubeExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot (trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		// Side tubes sit ±0.22617 from the pivot along the sideways axis b.
		Vector3 leftTubePoint = centerPoint + b * this.trackWidth / 2f;
		Vector3 rightTubePoint = centerPoint - b * this.trackWidth / 2f;
		Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();

		// The spine centre is raised getCenterPointOffsetY (0.13255) along the normal.
		this.centerTubeExtruder.extrude (centerPointWithLift, tangent, normal);
		this.leftTubeExtruder.extrude (leftTubePoint, tangent, normal);
		this.rightTubeExtruder.extrude (rightTubePoint, tangent, normal);

		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);

		if (this.liftExtruder != null) {
			// The lift drops one spine radius below the spine centre, then half its own height
			// more: 0.13255 - 0.06613 = 0.06642 above the pivot, less half the chain height.
			this.liftExtruder.extrude (centerPointWithLift - normal * (SteelCoasterMeshGenerator.centerTubeRadius + this.chainLiftHeight / 2f), tangent, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion (trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		return MeshCombiner.start ().add (this.centerTubeExtruder, this.leftTubeExtruder, this.rightTubeExtruder).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY() {
		return 0.13255f;
	}

	public override float trackOffsetY() {
		return 0.25f;
	}

	public override float getTunnelOffsetY() {
		return 0.2f;
	}

	public override float getTunnelWidth() {
		return 0.7f;
	}

	public override float getTunnelHeight() {
		return 1.0f;
	}

	protected override float railHalfHeight() {
		// The rail half-height is the side-tube radius.
		return SteelCoasterMeshGenerator.sideTubesRadius;
	}
}
