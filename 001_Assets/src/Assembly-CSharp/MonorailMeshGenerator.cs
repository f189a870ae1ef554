/*
 * Generates a monorail as one closed I-beam profile, with a thin power-rail tube running along one
 * side, plus a collision box and build volume. prepare creates the extruders and must run before
 * sampleAt. sampleAt adds one cross-section of each per sample t. getMesh merges the beam and tube
 * in the target object's local space. The overrides place cross beams, supports and tunnels
 * relative to the 0.25405 beam depth.
 */
using UnityEngine;

public class MonorailMeshGenerator : MeshGenerator {
	private ShapeExtruder beamExtruder;
	private TubeExtruder powerRailTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	/// <summary>
	/// Power-rail tube radius and its offsets to the side and along the normal, plus build volume
	/// size; the build volume width is also the tunnel width.
	/// </summary>
	private const float powerRailTubeRadius = 0.02666f, powerRailTubeOffsetNormal = 0.11156f, powerRailTubeOffsetLeft = 0.10158f, buildVolumeWidth = 0.7f, buildVolumeHeight = 0.8f;
	private const int powerRailTubeVertCount = 4;

	public MonorailMeshGenerator() : base() {

	}

	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.25068f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;

		this.beamExtruder = new ShapeExtruder ();
		float halfTrackWidth = this.trackWidth / 2f;
		// I-beam outline: full-width flanges at the top and bottom, 0.01815 thick, joined by a web
		// whose faces sit at ±0.06924. Total depth is 0.25405. The true flag closes the outline.
		this.beamExtruder.setShape (new Vector3[] {
			new Vector3(-halfTrackWidth, 0, 0),
			new Vector3(halfTrackWidth, 0, 0),
			new Vector3(halfTrackWidth, -0.01815f, 0),
			new Vector3(0.06924f, -0.02006f, 0),
			new Vector3(0.06924f, -0.23399f, 0),
			new Vector3(halfTrackWidth, -0.2359f, 0),
			new Vector3(halfTrackWidth, -0.25405f, 0),

			new Vector3(-halfTrackWidth, -0.25405f, 0),
			new Vector3(-halfTrackWidth, -0.2359f, 0),
			new Vector3(-0.06924f, -0.23399f, 0),
			new Vector3(-0.06924f, -0.02006f, 0),
			new Vector3(-halfTrackWidth, -0.01815f, 0)
		}, true);
		this.beamExtruder.setUV (15, 14);

		// A four-sided tube, so the power rail has a square-like section.
		this.powerRailTubeExtruder = new TubeExtruder (powerRailTubeRadius, MonorailMeshGenerator.powerRailTubeVertCount);
		this.powerRailTubeExtruder.setUV (14, 14);

		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, 0.1f);

		this.buildVolumeMeshExtruder = new BoxExtruder (MonorailMeshGenerator.buildVolumeWidth, MonorailMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders (new Extruder[] { this.beamExtruder, this.powerRailTubeExtruder });
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		// The tube sits 0.10158 to one side along b and 0.11156 along the normal, beside the web.
		Vector3 powerRailTubePoint = centerPoint + b * MonorailMeshGenerator.powerRailTubeOffsetLeft;

		Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();

		// The beam is hung from the pivot raised by the base class centre offset, so its top
		// flange starts there.
		this.beamExtruder.extrude (centerPointWithLift, tangent, normal);
		this.powerRailTubeExtruder.extrude (powerRailTubePoint + normal * MonorailMeshGenerator.powerRailTubeOffsetNormal, tangent, normal);

		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);

		if (this.liftExtruder != null) {
			// The lift is centred half its height below the beam's top.
			this.liftExtruder.extrude (centerPointWithLift - normal * this.chainLiftHeight / 2f, tangent, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion (trackSegment, putMeshOnGO);

	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		return MeshCombiner.start ().add (this.beamExtruder, this.powerRailTubeExtruder).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float getCrossBeamOffsetY() {
		// About half the beam depth (0.25405 / 2 ≈ 0.12703), so cross beams sit mid-web.
		return 0.12703f;
	}

	public override float getSupportOffsetY() {
		// Equals the full beam depth, so supports attach at the beam's underside.
		return 0.25405f;
	}

	public override float trackOffsetY() {
		return 0.26f;
	}

	public override float getTunnelOffsetY() {
		return 0.2f;
	}

	public override float getTunnelWidth() {
		return MonorailMeshGenerator.buildVolumeWidth;
	}

	public override float getTunnelHeight() {
		return 1.05f;
	}

	protected override float railHalfHeight() {
		return 0f;
	}
}
