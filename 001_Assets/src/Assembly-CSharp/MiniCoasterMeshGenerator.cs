/*
 * Generates a small coaster track from two mirrored open channel profiles swept along the segment,
 * plus a flat collision slab and a build volume box. prepare creates the extruders and must run
 * before sampleAt, which adds one cross-section per sample t. getMesh then merges the two profiles
 * into a mesh in the target object's local space. The remaining overrides return fixed offsets and
 * tunnel sizes for this track type.
 */
using UnityEngine;

public class MiniCoasterMeshGenerator : MeshGenerator {
	private ShapeExtruder leftTubeExtruder;
	private ShapeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float buildVolumeHeight = 0.75f;

	public MiniCoasterMeshGenerator() : base() {

	}

	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.2798f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.leftTubeExtruder = new ShapeExtruder ();
		// Open channel outline, 0.06481 tall and 0.02672 deep, with flanges 0.00567 thick pointing
		// toward negative x. The false flag leaves the outline unclosed.
		this.leftTubeExtruder.setShape (new Vector3[] { 
			new Vector3(0f, 0f, 0f), 
			new Vector3(0f, -0.06481f, 0f), 
			new Vector3(-0.02672f, -0.06481f, 0f), 
			new Vector3(-0.02672f, -0.05915f, 0f), 
			new Vector3(-0.0063f, -0.05915f, 0f), 
			new Vector3(-0.0063f, -0.00567f, 0f), 
			new Vector3(-0.02672f, -0.00567f, 0f), 
			new Vector3(-0.02672f, 0f, 0f)
		}, false);
		this.leftTubeExtruder.setUV (15, 14);

		this.rightTubeExtruder = new ShapeExtruder ();
		// Same outline with x negated, so the right channel's flanges point the opposite way.
		this.rightTubeExtruder.setShape (new Vector3[] { 
			new Vector3(0f, 0f, 0f), 
			new Vector3(0f, -0.06481f, 0f), 
			new Vector3(0.02672f, -0.06481f, 0f), 
			new Vector3(0.02672f, -0.05915f, 0f), 
			new Vector3(0.0063f, -0.05915f, 0f), 
			new Vector3(0.0063f, -0.00567f, 0f), 
			new Vector3(0.02672f, -0.00567f, 0f), 
			new Vector3(0.02672f, 0f, 0f)
		}, false);
		// Negating x reverses the outline's winding. This extruder alone of the pair is set
		// inverted.
		this.rightTubeExtruder.setInverted (true);
		this.rightTubeExtruder.setUV (15, 14);

		// The collision slab is 0.03 high and spans both channels.
		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, 0.03f);

		// The build volume width here is the track width itself (0.2798).
		this.buildVolumeMeshExtruder = new BoxExtruder (this.trackWidth, MiniCoasterMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders (new Extruder[] { this.leftTubeExtruder, this.rightTubeExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		// Channels sit ±0.1399 from the pivot along the sideways axis b.
		Vector3 leftTubePoint = centerPoint + b * this.trackWidth / 2f;
		Vector3 rightTubePoint = centerPoint - b * this.trackWidth / 2f;

		this.leftTubeExtruder.extrude(leftTubePoint, tangent, normal);
		this.rightTubeExtruder.extrude (rightTubePoint, tangent, normal);

		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);

		if (this.liftExtruder != null) {
			Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();
			// The lift is centred half its height below the point 0.03 above the pivot, so its top
			// lies at that point.
			this.liftExtruder.extrude (centerPointWithLift - normal * this.chainLiftHeight / 2f, tangent, normal);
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

	public override float getCenterPointOffsetY() {
		return 0.03f;
	}

	/// <summary>
	/// Friction wheels use the same 0.03 offset as the centre point.
	/// </summary>
	public override float getFrictionWheelOffsetY() {
		return this.getCenterPointOffsetY ();
	}

	public override float trackOffsetY() {
		return 0.14f;
	}

	public override float getTunnelOffsetY() {
		return 0.065f;
	}

	public override float getTunnelWidth() {
		return 0.65f;
	}

	public override float getTunnelHeight() {
		return 0.8f;
	}

	/// <summary>
	/// Zero here, so the rails add no half-height offset.
	/// </summary>
	protected override float railHalfHeight() {
		return 0f;
	}

	public override float getSupportOffsetY() {
		return 0.06f;
	}
}
