/*
 * Builds the mesh for one track segment in one of two layouts: a three-tube track, or, when the
 * segment is a HydraulicLaunchSystem, a launch track. The launch layout has four tubes, a trench
 * profile, a bottom box, walkway top rails and borders, plus separate walkway planes and
 * handrails. prepare picks the layout and creates fresh extruders, sampleAt adds one cross-section
 * per parameter t to each of them, and getMesh, afterExtrusion and getCollisionMesh merge what was
 * gathered. The trackType field carries the layout between these calls, so prepare must run first
 * for each segment. Launch segments also get a second crossbeam set and a merged brake crossbeam
 * object that is handed to the segment.
 */
using System.Collections.Generic;
using UnityEngine;

public class AcceleratorCoasterMeshGenerator : MeshGenerator {
	public GameObject launchCrossbeamGO;
	public GameObject launchCrossbeam2GO;
	public GameObject launchBrakeCrossbeamGO;
	public Material walkwayMaterial;
	
	private TubeExtruder centerTubeExtruder;
	private TubeExtruder leftTubeExtruder;
	private TubeExtruder rightTubeExtruder;
	private BoxExtruder collisionMeshExtruder;

	private TubeExtruder launchTopLeftTubeExtruder;
	private TubeExtruder launchTopRightTubeExtruder;
	private TubeExtruder launchBottomLeftTubeExtruder;
	private TubeExtruder launchBottomRightTubeExtruder;
	private ShapeExtruder launchCatchCarTrenchExtruder;
	private BoxExtruder launchBottomBoxExtruder;

	private TubeExtruder launchWalkwayLeftTopExtruder;
	private BoxExtruder launchWalkwayLeftBottomBorderExtruder;
	private TubeExtruder launchWalkwayRightTopExtruder;
	private BoxExtruder launchWalkwayRightBottomBorderExtruder;

	private PlaneExtruder leftWalkwayExtruder;
	private PlaneExtruder rightWalkwayExtruder;
	private PlaneExtruder leftHandrailExtruder;
	private PlaneExtruder rightHandrailExtruder;

	private enum TrackType {
		NORMAL,
		LAUNCH
	}

	/// <summary>
	/// Set by prepare and read by every later method to choose the layout; it keeps its value from
	/// the last prepared segment until prepare runs again.
	/// </summary>
	private TrackType trackType = TrackType.NORMAL;
	
	/// <summary>
	/// Offsets from the track pivot: each horizontal value is applied along the cross vector, and
	/// each vertical value along the segment normal.
	/// </summary>
	private const float launchTubesHorizontalDistance = 0.18339f;
	private const float launchTubesVerticalDistance = 0.25668f;
	private const float launchBottomBoxVerticalDistance = 0.22966f;
	private const float launchBottomBoxSize = 0.02786f;
	private const float launchWalkwayTopHorizontalDistance = 0.48413f;
	private const float launchWalkwayTopVerticalDistance = 0.01615f;
	private const float launchWalkwayBottomBorderHorizontalDistance = 0.48109f;
	private const float launchWalkwayBottomBorderVerticalDistance = 0.24786f;
	private const float walkwayWidth = 0.27287f;
	private const float walkwayHorizontalDistance = 0.35020f;
	private const float walkwayVerticalDistance = 0.26148f;
	private const float handrailHeight = 0.21692f;
	private const float handrailHorizontalDistance = 0.48413f;
	private const float handrailVerticalDistance = 0.12461f;

	private const float tubesRadius = 0.02583f;
	private const int tubesVertCount = 6;
	
	/// <summary>
	/// Width and height of the closed box that prepare gives to buildVolumeMeshExtruder.
	/// </summary>
	private const float buildVolumeWidth = 0.92f;
	private const float buildVolumeHeight = 0.8f;
	
	protected override void Initialize() {
		base.Initialize();

		// Equals twice launchTubesHorizontalDistance (2 × 0.18339), so the normal layout's left
		// and right rails sit at the same lateral offset, ±0.18339, as the launch layout's tubes.
		trackWidth = 0.36678f;
	}
	
	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);

		// Spacing and bending are reassigned on every call, because these fields persist on the
		// instance and would otherwise carry over from a previously prepared segment of the other
		// type.
		if (trackSegment is HydraulicLaunchSystem) {
			trackType = TrackType.LAUNCH;
			crossBeamSpacing = 0.2f;
			bendCrossBeamsToTrackShape = false;
		} else {
			trackType = TrackType.NORMAL;
			crossBeamSpacing = 0.33333334f;
			bendCrossBeamsToTrackShape = true;
		}

		switch (trackType) {
			case TrackType.NORMAL: {
				// Both branches assign the same material, so only the set of extruders differs
				// between layouts.
				putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

				// All tubes in both layouts use six sides and the same UV settings.
				centerTubeExtruder = new TubeExtruder(tubesRadius, 6);
				centerTubeExtruder.setUV(15, 14);
				
				leftTubeExtruder = new TubeExtruder(tubesRadius, 6);
				leftTubeExtruder.setUV(15, 14);
				
				rightTubeExtruder = new TubeExtruder (tubesRadius, 6);
				rightTubeExtruder.setUV(15, 14);
				
				setModelExtruders(new Extruder[] {
					centerTubeExtruder,
					leftTubeExtruder,
					rightTubeExtruder
				});
				break;
			}
			case TrackType.LAUNCH: {
				putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

				launchTopLeftTubeExtruder = new TubeExtruder(tubesRadius, 6);
				launchTopLeftTubeExtruder.setUV(15, 14);

				launchTopRightTubeExtruder = new TubeExtruder(tubesRadius, 6);
				launchTopRightTubeExtruder.setUV(15, 14);

				launchBottomLeftTubeExtruder = new TubeExtruder(tubesRadius, 6);
				launchBottomLeftTubeExtruder.setUV(15, 14);

				launchBottomRightTubeExtruder = new TubeExtruder(tubesRadius, 6);
				launchBottomRightTubeExtruder.setUV(15, 14);

				// Cross-section outline centred on x = 0 and lying in the z = 0 plane. A channel
				// 0.06426 wide, between x = ±0.03213, drops from the top edge down to y = -0.0512,
				// and the outer base sits at y = -0.06999.
				launchCatchCarTrenchExtruder = new ShapeExtruder();
				launchCatchCarTrenchExtruder.setShape(new Vector3[] {
					new Vector3(-0.09534f, 0.0364f, 0.00000f),
					new Vector3(-0.06433f, 0.0364f, 0.00000f),
					new Vector3(-0.03213f, 0.03144f, 0.00000f),
					new Vector3(-0.03213f, -0.0512f, 0.00000f),
					new Vector3(0.03213f, -0.0512f, 0.00000f),
					new Vector3(0.03213f, 0.03144f, 0.00000f),
					new Vector3(0.06433f, 0.0364f, 0.00000f),
					new Vector3(0.09534f, 0.0364f, 0.00000f),
					new Vector3(0.09534f, -0.06999f, 0.00000f),
					new Vector3(-0.09534f, -0.06999f, 0.00000f),
				}, false);
				launchCatchCarTrenchExtruder.setUV(6, 9);

				launchBottomBoxExtruder = new BoxExtruder(launchBottomBoxSize, launchBottomBoxSize);
				launchBottomBoxExtruder.setUV(15, 14);

				launchWalkwayLeftTopExtruder = new TubeExtruder(0.015f, 3);
				launchWalkwayLeftTopExtruder.setUV(15, 14);

				launchWalkwayRightTopExtruder = new TubeExtruder(0.015f, 3);
				launchWalkwayRightTopExtruder.setUV(15, 14);

				launchWalkwayLeftBottomBorderExtruder = new BoxExtruder(0.01761f, 0.03866f);
				launchWalkwayLeftBottomBorderExtruder.setUV(15, 14);
				launchWalkwayLeftBottomBorderExtruder.closeEnds = true;

				launchWalkwayRightBottomBorderExtruder = new BoxExtruder(0.01761f, 0.03866f);
				launchWalkwayRightBottomBorderExtruder.setUV(15, 14);
				launchWalkwayRightBottomBorderExtruder.closeEnds = true;

				// The walkway planes and handrails are left out of the list given to
				// setModelExtruders and out of getMesh. afterExtrusion merges them into a separate
				// Walkway object with walkwayMaterial. Their UV ranges split the texture: walkways
				// use 0 to 0.7753906 and handrails use 0.7792969 to 1, and the segment length
				// getLength(0) is passed alongside.
				leftWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
				leftWalkwayExtruder.setUVRange(0.0f, 0.7753906f, trackSegment.getLength(0), 1.0f);

				leftHandrailExtruder = new PlaneExtruder(handrailHeight, true);
				leftHandrailExtruder.setUVRange(0.7792969f, 1.0f, trackSegment.getLength(0), 1.0f);

				rightWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
				rightWalkwayExtruder.setUVRange(0.0f, 0.7753906f, trackSegment.getLength(0), 1.0f);

				rightHandrailExtruder = new PlaneExtruder(handrailHeight, true);
				rightHandrailExtruder.setUVRange(0.7792969f, 1.0f, trackSegment.getLength(0), 1.0f);

				// The same ten extruders are listed in getMesh's LAUNCH case; a part added here
				// must also be added there to appear in the model.
				setModelExtruders(new Extruder[] {
					launchTopLeftTubeExtruder,
					launchTopRightTubeExtruder,
					launchBottomLeftTubeExtruder,
					launchBottomRightTubeExtruder,
					launchCatchCarTrenchExtruder,
					launchBottomBoxExtruder,
					launchWalkwayLeftTopExtruder,
					launchWalkwayRightTopExtruder,
					launchWalkwayLeftBottomBorderExtruder,
					launchWalkwayRightBottomBorderExtruder
				});
				break;
			}
		}

		// Created for both layouts. The collision box is trackWidth wide and tubesRadius high, and
		// it is extruded along the pivot line in sampleAt.
		collisionMeshExtruder = new BoxExtruder(trackWidth, tubesRadius);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);

		// The local frame at t is built from normal, tangent and crossVector = normalize(normal ×
		// tangent). Every part is placed as pivot + normal·vertical ± crossVector·horizontal, with
		// + used for the parts named left.
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackCenterPivot = getTrackPivot(trackSegment.getPoint(t, RailId.Center), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		Vector3 crossVector = Vector3.Cross(normal, tangent).normalized;
		
		switch (trackType) {
			case TrackType.NORMAL: {
				Vector3 leftRailPosition		= trackCenterPivot + crossVector * trackWidth / 2.0f;
				Vector3 rightRailPosition		= trackCenterPivot - crossVector * trackWidth / 2.0f;
				// getCenterPointOffsetY returns launchTubesVerticalDistance (0.25668), so the
				// centre tube lies on the same normal offset as the launch layout's bottom tubes.
				Vector3 centerRailPosition		= trackCenterPivot + normal * getCenterPointOffsetY();

				centerTubeExtruder.extrude(centerRailPosition, tangent, normal);
				leftTubeExtruder.extrude(leftRailPosition, tangent, normal);
				rightTubeExtruder.extrude(rightRailPosition, tangent, normal);
				break;
			}
			case TrackType.LAUNCH: {
				// The top tubes sit at pivot level, ±0.18339 sideways, and the bottom pair is the
				// same pair shifted 0.25668 along the normal.
				launchTopLeftTubeExtruder.extrude(trackCenterPivot + crossVector * launchTubesHorizontalDistance, tangent, normal);
				launchTopRightTubeExtruder.extrude(trackCenterPivot - crossVector * launchTubesHorizontalDistance, tangent, normal);
				launchBottomLeftTubeExtruder.extrude(trackCenterPivot + normal * launchTubesVerticalDistance + crossVector * launchTubesHorizontalDistance, tangent, normal);
				launchBottomRightTubeExtruder.extrude(trackCenterPivot + normal * launchTubesVerticalDistance - crossVector * launchTubesHorizontalDistance, tangent, normal);
				launchCatchCarTrenchExtruder.extrude(trackCenterPivot, tangent, normal);
				launchBottomBoxExtruder.extrude(trackCenterPivot + normal * launchBottomBoxVerticalDistance, tangent, normal);
				launchWalkwayLeftTopExtruder.extrude(trackCenterPivot + normal * launchWalkwayTopVerticalDistance + crossVector * launchWalkwayTopHorizontalDistance, tangent, normal);
				launchWalkwayRightTopExtruder.extrude(trackCenterPivot + normal * launchWalkwayTopVerticalDistance - crossVector * launchWalkwayTopHorizontalDistance, tangent, normal);
				launchWalkwayLeftBottomBorderExtruder.extrude(trackCenterPivot + normal * launchWalkwayBottomBorderVerticalDistance + crossVector * launchWalkwayBottomBorderHorizontalDistance, tangent, normal);
				launchWalkwayRightBottomBorderExtruder.extrude(trackCenterPivot + normal * launchWalkwayBottomBorderVerticalDistance - crossVector * launchWalkwayBottomBorderHorizontalDistance, tangent, normal);
				leftWalkwayExtruder.extrude(trackCenterPivot + normal * walkwayVerticalDistance + crossVector * walkwayHorizontalDistance, tangent, normal);
				rightWalkwayExtruder.extrude(trackCenterPivot + normal * walkwayVerticalDistance - crossVector * walkwayHorizontalDistance, tangent, normal);
				// The handrails pass crossVector where every other extruder passes normal, so
				// their planes take a different orientation vector from the walkway planes.
				leftHandrailExtruder.extrude(trackCenterPivot + normal * handrailVerticalDistance + crossVector * handrailHorizontalDistance, tangent, crossVector);
				rightHandrailExtruder.extrude(trackCenterPivot + normal * handrailVerticalDistance - crossVector * handrailHorizontalDistance, tangent, crossVector);
				break;
			}
		}

		// Extruded in both layouts, so getCollisionMesh works whichever branch ran.
		collisionMeshExtruder.extrude(trackCenterPivot, tangent, normal);

		// liftExtruder is checked for null, so segments without one skip this step. When present
		// it is centred half of chainLiftHeight from the pivot, against the normal.
		if (liftExtruder != null) {
			liftExtruder.extrude(trackCenterPivot - normal * (chainLiftHeight / 2), tangent, normal);
		}
	}

	/// <summary>
	/// In the launch layout the same prefab is returned for every beam, whatever beamNumber is.
	/// </summary>
	protected override GameObject getCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		if (trackType == TrackType.LAUNCH) {
			return launchCrossbeamGO;
		} else {
			return base.getCrossBeamVariation(trackSegment, beamNumber);
		}
	}

	/// <summary>
	/// Has the signature that instantiatePositionedCrossbeams expects for a variation callback, and
	/// ignores both arguments.
	/// </summary>
	protected GameObject getCrossBeamVariation2(TrackSegment4 trackSegment, int beamNumber) {
		return launchCrossbeam2GO;
	}

	protected GameObject getBrakeCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
		return launchBrakeCrossbeamGO;
	}
	
	/// <summary>
	/// Merges only the model extruders of the current layout and converts their vertices into
	/// putMeshOnGO's local space with its worldToLocalMatrix.
	/// </summary>
	public override Mesh getMesh(GameObject putMeshOnGO) {
		switch (trackType) {
			case TrackType.NORMAL: {
				return MeshCombiner
					.start()
					.add(new Extruder[] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder })
					.end(putMeshOnGO.transform.worldToLocalMatrix);
			}
			case TrackType.LAUNCH: {
				return MeshCombiner
					.start()
					.add(new Extruder[] { launchTopLeftTubeExtruder, launchTopRightTubeExtruder, launchBottomLeftTubeExtruder, launchBottomRightTubeExtruder, launchCatchCarTrenchExtruder, launchBottomBoxExtruder, launchWalkwayLeftTopExtruder, launchWalkwayRightTopExtruder, launchWalkwayLeftBottomBorderExtruder, launchWalkwayRightBottomBorderExtruder })
					.end(putMeshOnGO.transform.worldToLocalMatrix);
			}
		}

		// Reached only if trackType holds a value outside the two enum cases.
		return null;
	}
	
	/// <summary>
	/// For launch segments, a second set using launchCrossbeam2GO at position offset 0.5 is
	/// appended to the same list the base produced.
	/// </summary>
	protected override List<GameObject> instantiateCrossbeams (TrackSegment4 trackSegment) {
		List<GameObject> crossbeams = base.instantiateCrossbeams(trackSegment);

		if (trackType == TrackType.LAUNCH) {
			instantiatePositionedCrossbeams(trackSegment, crossbeams, getCrossBeamVariation2, 0.5f);
		}

		return crossbeams;
	}
	
	/// <summary>
	/// For launch segments, brake crossbeams are placed at crossBeamSpacing (0.2) and baked into
	/// one mesh on a child named BrakeCrossbeams. The temporary instances are destroyed, and the
	/// child is stored as the segment's brakes object. Normal segments stop after the base call.
	/// </summary>
	protected override void addCrossbeams (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.addCrossbeams(trackSegment, putMeshOnGO);
		
		if (trackType != TrackType.LAUNCH) {
			return;
		}

		// Brake crossbeams

		List<GameObject> crossbeams = new List<GameObject>();
		instantiatePositionedCrossbeams(trackSegment, crossbeams, getBrakeCrossBeamVariation, crossBeamSpacing);
		
		// With no beams placed, no holder is created and the segment's brakes field is left as it
		// was.
		if (crossbeams.Count <= 0) {
			return;
		}

		MeshFilter targetMeshFilter = putMeshOnGO.GetComponent<MeshFilter>();
		
		CombineInstance[] combineInstances = new CombineInstance[crossbeams.Count];
		
		for (int i = 0; i < crossbeams.Count; i++) {
			MeshFilter crossbeamMeshFilter = crossbeams[i].GetComponent<MeshFilter>();
			
			combineInstances[i].mesh = crossbeamMeshFilter.sharedMesh;
			// Moves each beam from its own local space into putMeshOnGO's local space. Because the
			// holder gets zero local position and identity local rotation, the combined mesh lines
			// up with the beams it replaces.
			combineInstances[i].transform = putMeshOnGO.transform.worldToLocalMatrix * crossbeamMeshFilter.transform.localToWorldMatrix;
		}
		
		Mesh outMesh = new Mesh();
		outMesh.CombineMeshes(combineInstances);
		
		// Unity's Destroy is deferred until the end of the current frame, so crossbeams[0] is
		// still readable when its materials are copied below.
		for (int i = 0; i < crossbeams.Count; ++i) {
			GameObject.Destroy(crossbeams[i]);
		}
		
		GameObject holder = new GameObject("BrakeCrossbeams");
		holder.transform.parent = putMeshOnGO.transform;
		holder.transform.localPosition = Vector3.zero;
		holder.transform.localRotation = Quaternion.identity;
		
		MeshRenderer renderer = holder.AddComponent<MeshRenderer>();
		renderer.sharedMaterials = crossbeams[0].GetComponent<MeshRenderer>().sharedMaterials;
		
		MeshFilter filter = holder.AddComponent<MeshFilter>();
		filter.sharedMesh = outMesh;

		(trackSegment as HydraulicLaunchSystem).brakes = holder;
	}
	
	/// <summary>
	/// For launch segments, the walkway planes and handrails are combined into a child named
	/// Walkway, rendered with walkwayMaterial and placed in putMeshOnGO's local space like the main
	/// mesh.
	/// </summary>
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);

		if (trackType == TrackType.LAUNCH) {
			GameObject walkwayGO = new GameObject("Walkway");
			walkwayGO.transform.parent = putMeshOnGO.transform;
			walkwayGO.transform.localPosition = Vector3.zero;
			walkwayGO.transform.localRotation = Quaternion.identity;
			
			MeshRenderer walkwayMeshRenderer = walkwayGO.AddComponent<MeshRenderer>();
			walkwayMeshRenderer.sharedMaterial = walkwayMaterial;
			
			MeshFilter walkwayMeshFilter = walkwayGO.AddComponent<MeshFilter>();

			walkwayMeshFilter.mesh = MeshCombiner
						.start()
						.add(new Extruder[] {leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder })
						.end(putMeshOnGO.transform.worldToLocalMatrix);
		}
	}
	
	/// <summary>
	/// Uses the flat box that sampleAt extruded along the pivot, in both layouts.
	/// </summary>
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return buildVolumeMeshExtruder;
	}

	/// <summary>
	/// Returns the same value in both layouts; sampleAt also uses it to place the centre tube in
	/// the normal layout.
	/// </summary>
	public override float getCenterPointOffsetY() {
		return launchTubesVerticalDistance;
	}

	public override float getCrossBeamOffsetY() {
		return 0.00000f;
	}

	public override float trackOffsetY() {
		return 0.32f;
	}

	public override float getTunnelOffsetY() {
		return 0.28f;
	}

	public override float getTunnelWidth() {
		return 0.95f;
	}

	public override float getTunnelHeight() {
		return 1.05f;
	}

    /// <summary>
    /// Reports the tube radius, 0.02583, as the rail's half height.
    /// </summary>
    protected override float railHalfHeight() {
		return tubesRadius;
	}
}
