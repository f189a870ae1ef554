/*
 * Generates the track mesh for one segment as two box-section side beams, plus support frames
 * placed along the segment where the track stands high enough. prepare must run first because it
 * builds every extruder and seeds the random generator. sampleAt is then called for each sample
 * position t and lays down one cross-section of beams, collision box and optional lift.
 * afterExtrusion walks the segment at even distances and adds the support frames to the shared
 * supportConnectorExtruder. getMesh then merges that extruder with both beams into one mesh in the
 * target object's local space.
 */
using UnityEngine;
using System;

public class MineTrainCoasterMeshGenerator : MeshGenerator {
	public Material beamMaterial;
	public GameObject[] crossBeamGOs;

	private BoxExtruder leftBeamExtruder;
	private BoxExtruder rightBeamExtruder;

	private BoxExtruder supportConnectorExtruder;

	private BoxExtruder collisionMeshExtruder;

	/// <summary>
	/// Cross-section sizes for the beams and support parts, in world units. The top beam length
	/// also sets how far apart supports are spaced in afterExtrusion.
	/// </summary>
	private const float sideBeamWidth = 0.04782f, sideBeamHeight = 0.03054f, supportConnectorTopBeamWidth = 0.0943f, supportConnectorTopBeamHeight = 0.09284f, supportConnectorTopBeamLength = 0.80f, supportConnectorTopBeamOffsetY = 0.08744f, supportConnectorBottomBeamWidth = 0.085f, supportConnectorBottomBeamHeight = 0.08294f, supportConnectorBottomBeamLength = 1.05f, supportConnectorPoleWidth = 0.05645f, supportConnectorPoleOffset = 0.30893f;
	private const float buildVolumeHeight = 0.85f;

	/// <summary>
	/// Seeded again on each prepare, so getCrossBeamVariation repeats the same choices for a
	/// segment at the same position.
	/// </summary>
	private System.Random randomGenerator;

	public MineTrainCoasterMeshGenerator() : base() {
		
	}

	/// <summary>
	/// trackWidth must be set here, before prepare, because prepare sizes the collision extruder
	/// from it.
	/// </summary>
	protected override void Initialize() {
		base.Initialize();
		this.trackWidth = 0.34406f;
		this.crossBeamSpacing = 0.16666667f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		// The seed is the rounded product of the three position coordinates, e.g. (2, 1.5, 3)
		// gives 9. Any zero coordinate gives seed 0.
		this.randomGenerator = new System.Random (Mathf.RoundToInt(trackSegment.transform.position.x * trackSegment.transform.position.y * trackSegment.transform.position.z));

		// Two materials are assigned in this order: the track material first, then beamMaterial.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[] { this.material, this.beamMaterial };

		this.leftBeamExtruder = new BoxExtruder(MineTrainCoasterMeshGenerator.sideBeamWidth, MineTrainCoasterMeshGenerator.sideBeamHeight);
		this.leftBeamExtruder.setUV(0, 9);
		this.rightBeamExtruder = new BoxExtruder(MineTrainCoasterMeshGenerator.sideBeamWidth, MineTrainCoasterMeshGenerator.sideBeamHeight);
		this.rightBeamExtruder.setUV(0, 9);

		this.supportConnectorExtruder = new BoxExtruder(MineTrainCoasterMeshGenerator.supportConnectorTopBeamWidth, MineTrainCoasterMeshGenerator.supportConnectorTopBeamHeight);
		this.supportConnectorExtruder.setUV(15, 15);
		this.supportConnectorExtruder.closeEnds = true;

		// The collision box spans the full distance between the beams at beam height, so it is one
		// flat slab rather than two rails.
		this.collisionMeshExtruder = new BoxExtruder(this.trackWidth, MineTrainCoasterMeshGenerator.sideBeamHeight);

		// The build volume uses the wider rail width (0.55) rather than trackWidth (0.34406).
		this.buildVolumeMeshExtruder = new BoxExtruder(this.getRailWidth(), MineTrainCoasterMeshGenerator.buildVolumeHeight);
		this.buildVolumeMeshExtruder.closeEnds = true;

		this.setModelExtruders (new Extruder[] { this.leftBeamExtruder, this.rightBeamExtruder, this.supportConnectorExtruder });
	}

	/// <summary>
	/// b is the sideways axis of the track frame. Each beam sits half a track width from the pivot
	/// along b: 0.34406 / 2 = 0.17203 to either side.
	/// </summary>
	public override void sampleAt(TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);
		Vector3 normal = trackSegment.getNormal (t);
		Vector3 centerPoint = getTrackPivot(trackSegment.getPoint (t), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		Vector3 b = Vector3.Cross (normal, tangent).normalized;

		Vector3 leftBeamPoint = centerPoint + b * this.trackWidth / 2f;
		Vector3 rightBeamPoint = centerPoint - b * this.trackWidth / 2f;
		// Lift sits railHalfHeight (0.01527) above the pivot along the normal.
		Vector3 centerPointWithLift = centerPoint + normal * this.getCenterPointOffsetY ();

		this.leftBeamExtruder.extrude (leftBeamPoint, tangent, normal);
		this.rightBeamExtruder.extrude (rightBeamPoint, tangent, normal);

		this.collisionMeshExtruder.extrude (centerPoint, tangent, normal);

		if (this.liftExtruder != null) {
			this.liftExtruder.extrude (centerPointWithLift, tangent, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion (trackSegment, putMeshOnGO);

		CrossedTiles ct = trackSegment.getCrossedTiles();

		// Supports are spaced about 0.8 * 0.625 = 0.5 apart. For example, a length of 2.3 gives
		// round(4.6) = 5 supports and a step of 0.46.
		int supportCount = Mathf.RoundToInt (trackSegment.getLength(0) / (MineTrainCoasterMeshGenerator.supportConnectorTopBeamLength * 0.625f));
		float tDelta = trackSegment.getLength(0) / supportCount;

		float at = 0.0f;

		// Samples are taken at distances 0, tDelta, 2·tDelta and so on, each converted to a curve
		// parameter t.
		while (at < trackSegment.getLength(0)) {
			
			float t = trackSegment.getTForDistance (at);
			at += tDelta;

			Vector3 normal = trackSegment.getNormal (t);
			Vector3 centerPoint = getTrackPivot(trackSegment.getPoint (t), normal);
			Vector3 tangent = trackSegment.getTangentPoint (t);
			Vector3 b = Vector3.Cross (normal, tangent).normalized;

			// rY starts at track height. It is replaced by the lowest rail Y of the tile under the
			// left edge, then raised to the right edge's tile value if that is higher.
			float rY = centerPoint.y;
			Vector3 leftBeamPoint = centerPoint + b * (this.getRailWidth() / 2f);
			Vector3 rightBeamPoint = centerPoint - b * (this.getRailWidth() / 2f);

			// The edge points here use the rail width (0.55), not the beam spacing.
			float minBeamPointY = Mathf.Min (leftBeamPoint.y, rightBeamPoint.y);

			int beamPointX = Mathf.FloorToInt (leftBeamPoint.x);
			int beamPointZ = Mathf.FloorToInt (leftBeamPoint.z);

			if (ct.isCrossed (beamPointX, beamPointZ)) {
				rY = ct.getCrossedTile (beamPointX, beamPointZ).getMinYOnRails ();
			}

			beamPointX = Mathf.FloorToInt (rightBeamPoint.x);
			beamPointZ = Mathf.FloorToInt (rightBeamPoint.z);

			if (ct.isCrossed (beamPointX, beamPointZ)) {
				rY = Mathf.Max (rY, ct.getCrossedTile(beamPointX, beamPointZ).getMinYOnRails());
			}

			// Snaps the level down to a multiple of 0.5, e.g. 1.37 becomes 1.0. The bottom beam
			// and pole feet are placed on this level.
			float heightDiffSprite = MathUtility.floorToNearest(rY, 0.5f);

			// A frame is built only if the lower rail edge is more than 0.2 above that level and
			// the level is not below the park terrain height at the track centre.
			if (minBeamPointY - heightDiffSprite > 0.2f && heightDiffSprite >= GameController.Instance.park.getHeightAt(centerPoint)) {
				this.supportConnectorExtruder.closeEnds = true;
				this.supportConnectorExtruder.setWidth (MineTrainCoasterMeshGenerator.supportConnectorTopBeamWidth);
				this.supportConnectorExtruder.setHeight (MineTrainCoasterMeshGenerator.supportConnectorTopBeamHeight);
				// The top crossbar runs along b from -0.4 to +0.4, which matches its 0.8 length
				// constant, raised 0.08744 along the normal.
				this.supportConnectorExtruder.extrude (centerPoint + normal * MineTrainCoasterMeshGenerator.supportConnectorTopBeamOffsetY - b * 0.4f, b, normal);
				this.supportConnectorExtruder.extrude (centerPoint + normal * MineTrainCoasterMeshGenerator.supportConnectorTopBeamOffsetY + b * 0.4f, b, normal);
				// end() finishes this box, so the next pair of extrude calls starts a separate
				// piece inside the same extruder.
				this.supportConnectorExtruder.end ();

				this.supportConnectorExtruder.setWidth (MineTrainCoasterMeshGenerator.supportConnectorBottomBeamWidth);
				this.supportConnectorExtruder.setHeight (MineTrainCoasterMeshGenerator.supportConnectorBottomBeamHeight);


				// The bottom beam keeps the top beam's horizontal position but is dropped to the
				// snapped level plus 0.04147.
				Vector3 bottomBeamPoint = centerPoint + normal * MineTrainCoasterMeshGenerator.supportConnectorTopBeamOffsetY;
				bottomBeamPoint.y = heightDiffSprite + 0.04147f;

				// b is flattened to the horizontal, so the bottom beam stays level even when the
				// track is banked.
				Vector3 xzB = b;
				xzB.y = 0;
				xzB.Normalize ();

				// Spans ±0.525, the 1.05 bottom beam length, using down as its up reference.
				supportConnectorExtruder.extrude (bottomBeamPoint - xzB * 0.525f, xzB, Vector3.down);
				supportConnectorExtruder.extrude (bottomBeamPoint + xzB * 0.525f, xzB, Vector3.down);
				supportConnectorExtruder.end ();

				// Poles are left open at both ends.
				supportConnectorExtruder.closeEnds = false;

				// The horizontal tangent serves as the orientation reference for the vertical
				// poles.
				Vector3 xTangent = tangent;
				xTangent.y = 0;

				this.supportConnectorExtruder.setWidth (MineTrainCoasterMeshGenerator.supportConnectorPoleWidth);
				this.supportConnectorExtruder.setHeight (MineTrainCoasterMeshGenerator.supportConnectorPoleWidth);
				// The pole top sits 0.30893 to one side along b, at crossbar height.
				Vector3 poleStart = centerPoint + normal * MineTrainCoasterMeshGenerator.supportConnectorTopBeamOffsetY - b * MineTrainCoasterMeshGenerator.supportConnectorPoleOffset;
				Vector3 poleEnd = poleStart;

				// When that side of the banked track leans down more than 0.1, the foot moves to
				// 0.4725 along the flat axis from the bottom beam centre, so the pole slants.
				// Otherwise it drops straight down.
				if (b.y < -0.1f) {
					poleEnd = bottomBeamPoint - xzB * 0.47249997f;
				}

				// Whichever foot was chosen, its height is forced to the snapped level.
				poleEnd.y = heightDiffSprite;
				supportConnectorExtruder.extrude (poleStart, Vector3.down, xTangent);
				supportConnectorExtruder.extrude (poleEnd, Vector3.down, xTangent);
				supportConnectorExtruder.end ();


				// Mirror of the first pole, on the +b side; it slants when b.y exceeds 0.1.
				poleStart = centerPoint + normal * MineTrainCoasterMeshGenerator.supportConnectorTopBeamOffsetY + b * MineTrainCoasterMeshGenerator.supportConnectorPoleOffset;
				poleEnd = poleStart;

				if (b.y > 0.1f) {
					poleEnd = bottomBeamPoint + xzB * 0.47249997f;
				}

				poleEnd.y = heightDiffSprite;
				supportConnectorExtruder.extrude (poleStart, Vector3.down, xTangent);
				supportConnectorExtruder.extrude (poleEnd, Vector3.down, xTangent);
				supportConnectorExtruder.end ();
			}

			// Runs for every sample, including those where no frame was built.
			this.addExtruderUV2 (this.supportConnectorExtruder, t);
		}
	}

	/// <summary>
	/// Ignores beamNumber and draws a uniformly random prefab from crossBeamGOs using the seeded
	/// generator.
	/// </summary>
	protected override GameObject getCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		return this.crossBeamGOs [this.randomGenerator.Next (0, this.crossBeamGOs.Length)];
	}

	public override Mesh getMesh(GameObject putMeshOnGO) {
		// Vertices are taken from world space into putMeshOnGO's local space. Supports are added
		// before the two beams.
		return MeshCombiner.start ().add (this.supportConnectorExtruder).add (this.leftBeamExtruder, this.rightBeamExtruder).end (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder() {
		return this.buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY() {
		return this.railHalfHeight ();
	}

	public override float trackOffsetY() {
		return 0.065f;
	}

	public override float getTunnelOffsetY() {
		return 0.045f;
	}

	public override float getTunnelWidth() {
		return 0.9f;
	}

	public override float getTunnelHeight() {
		return 0.9f;
	}

	public override float getRailWidth() {
		return 0.55f;
	}

	protected override float railHalfHeight() {
		return 0.01527f;
	}
}
