/*
 * Generates the track mesh for one segment in one of two forms, chosen in prepare. Lift hills,
 * stations and brakes get a rail form made of two bottom beams and two wheel guides. Every other
 * segment gets an open tube trough with guard strips and two small tubes running beneath it.
 * prepare has to run first: it stores the form in trackType, builds only that form's extruders and
 * registers them. sampleAt, getMesh and getCrossBeamVariation all branch on that same field.
 */
using UnityEngine;

public class BobsledCoasterMeshGenerator : MeshGenerator {

	/// <summary>
	/// prepare assigns these only for tube segments and never clears them, so they are meaningful
	/// only while trackType is TUBE.
	/// </summary>
	private ShapeExtruder innerTubeExtruder, outerTubeExtruder, leftGuardExtruder, rightGuardExtruder;
	private TubeExtruder leftBottomTubeExtruder, rightBottomTubeExtruder;
	/// <summary>
	/// Rail-form extruders, assigned only in the rail branch of prepare and used only while
	/// trackType is RAILS.
	/// </summary>
	private ShapeExtruder leftBottomBeamExtruder, rightBottomBeamExtruder, leftWheelGuideExtruder, rightWheelGuideExtruder;
	private BoxExtruder collisionMeshExtruder;

	/// <summary>
	/// Thin round tubes below the trough, 0.02 in radius with 5 vertices around; sampleAt places
	/// them 0.46 along the normal and 0.18424 to each side of the pivot.
	/// </summary>
	private const float bottomTubesRadius = 0.02f;
	private const int bottomTubesVertCount = 5;
	private const float bottomTubesHorizontalDistance = 0.18424f;
	private const float bottomTubesVerticalDistance = 0.46f;

	public Material tubeMaterial;
	public GameObject tubeCrossBeamGO;
	/// <summary>
	/// Distance along the normal from the track pivot, shared by the collision box, the lift
	/// extruder, the cross beams and the friction wheels.
	/// </summary>
	public const float pivotOffset = 0.475f;
	public const float carPivotOffset = 0.455f;
	/// <summary>
	/// Build-volume box sizes: 0.95 wide for tube segments and 0.4 for rail segments, with the
	/// height -0.65 passed unchanged to BoxExtruder.
	/// </summary>
	private const float buildVolumeWidth = 0.95f;
	private const float buildVolumeWidthRails = 0.4f;
	private const float buildVolumeHeight = -0.65f;

	/// <summary>
	/// Form picked in prepare; every later call assumes prepare already ran for the same segment.
	/// </summary>
	private TrackType trackType;
	private enum TrackType {
		TUBE, RAILS
	}

	public BobsledCoasterMeshGenerator () : base () {
	}

	protected override void Initialize () {
		base.Initialize ();
		// trackWidth takes the rail width 0.4 for both forms, so the collision box built in
		// prepare is 0.4 wide even on the wider tube.
		this.trackWidth = buildVolumeWidthRails;
		this.crossBeamSpacing = 0.33333333f;
	}

	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare (trackSegment, putMeshOnGO);

		// Lift hills, stations and brakes use rails; any other segment uses the tube.
		if(trackSegment.isLifthill || trackSegment is Station || trackSegment is Brake) {
			trackType = TrackType.RAILS;
		} else {
			trackType = TrackType.TUBE;
		}

		if(trackType == TrackType.TUBE) {
			// Three material slots: tubeMaterial for the two tube surfaces and the regular
			// material for the remaining parts, in the same order as the three groups getMesh
			// adds.
			putMeshOnGO.GetComponent<Renderer> ().sharedMaterials = new Material[] { tubeMaterial, tubeMaterial, material };

			this.innerTubeExtruder = new ShapeExtruder ();
			// Inner trough profile: nine points symmetric about x = 0, running from the left rim
			// down to (0, -0.475) and up to the right rim.
			this.innerTubeExtruder.setShape (new Vector3[] {
				new Vector3 (-0.4678f, -0.01569f, 0f),
				new Vector3 (-0.43823f, -0.18218f, 0f),
				new Vector3 (-0.33541f, -0.33607f, 0f),
				new Vector3 (-0.18152f, -0.43889f, 0f),
				new Vector3 (0f, -0.475f, 0f),
				new Vector3 (0.18152f, -0.43889f, 0f),
				new Vector3 (0.33541f, -0.33607f, 0f),
				new Vector3 (0.43823f, -0.18218f, 0f),
				new Vector3 (0.4678f, -0.01569f, 0f)
			}, true);
			// Leaves the two rims unjoined, so the trough stays open at the top instead of closing
			// into a ring.
			this.innerTubeExtruder.connectLastVertexToFirst = false;
			// One UV per profile vertex, nine in all, with u running from 0.014 to 0.986. Changing
			// the shape needs a matching change here.
			this.innerTubeExtruder.setUVCoords (new Vector2[] {
				new Vector2(0.014f, 0f),
				new Vector2(0.128f, 0f),
				new Vector2(0.252f, 0f),
				new Vector2(0.376f, 0f),
				new Vector2(0.5f, 0f),
				new Vector2(0.624f, 0f),
				new Vector2(0.748f, 0f),
				new Vector2(0.872f, 0f),
				new Vector2(0.986f, 0f)
			});

			this.outerTubeExtruder = new ShapeExtruder ();
			// Outer skin profile, eleven points traced right to left. It starts and ends on the
			// inner profile's rim points, so the two surfaces meet at both rims.
			this.outerTubeExtruder.setShape (new Vector3[] {
				new Vector3 (0.4678f, -0.01569f, 0f),
				new Vector3 (0.47852f, -0.022f, 0f),
				new Vector3 (0.44834f, -0.18966f, 0f),
				new Vector3 (0.34314f, -0.3471f, 0f),
				new Vector3 (0.18571f, -0.45229f, 0f),
				new Vector3 (0f, -0.48923f, 0f),
				new Vector3 (-0.18571f, -0.45229f, 0f),
				new Vector3 (-0.34314f, -0.3471f, 0f),
				new Vector3 (-0.44834f, -0.18966f, 0f),
				new Vector3 (-0.47852f, -0.022f, 0f),
				new Vector3 (-0.4678f, -0.01569f, 0f)
			}, true);
			this.outerTubeExtruder.connectLastVertexToFirst = false;
			this.outerTubeExtruder.setUVCoords (new Vector2[] {
				new Vector2(0.002f, 0f),
				new Vector2(0.014f, 0f),
				new Vector2(0.126f, 0f),
				new Vector2(0.251f, 0f),
				new Vector2(0.375f, 0f),
				new Vector2(0.5f, 0f),
				new Vector2(0.625f, 0f),
				new Vector2(0.749f, 0f),
				new Vector2(0.874f, 0f),
				new Vector2(0.986f, 0f),
				new Vector2(0.998f, 0f)
			});

			this.leftGuardExtruder = new ShapeExtruder();
			// The right guard profile mirrors the left one in x, with its vertex order reversed
			// from the same start point. This keeps the face winding consistent after mirroring.
			this.leftGuardExtruder.setShape(new Vector3[] {
				new Vector3(-0.45612f, -0.00641f, 0f),
				new Vector3(-0.45612f, 0.00897f, 0f),
				new Vector3(-0.41332f, 0.01967f, 0f),
				new Vector3(-0.41332f, 0.00429f, 0f)
			}, false);
			this.leftGuardExtruder.setUV(14, 14);
			this.rightGuardExtruder = new ShapeExtruder();
			this.rightGuardExtruder.setShape(new Vector3[] {
				new Vector3(0.45612f, -0.00641f, 0f),
				new Vector3(0.41332f, 0.00429f, 0),
				new Vector3(0.41332f, 0.01967f, 0),
				new Vector3(0.45612f, 0.00897f, 0f)
			}, false);
			this.rightGuardExtruder.setUV(14, 14);

			this.leftBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
			this.leftBottomTubeExtruder.setUV(14, 14);
			this.rightBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
			this.rightBottomTubeExtruder.setUV(14, 14);

			this.buildVolumeMeshExtruder = new BoxExtruder (buildVolumeWidth, buildVolumeHeight);

			// sampleAt must extrude every registered extruder once per sample so their strips stay
			// in step.
			this.setModelExtruders (new Extruder[] { this.innerTubeExtruder, this.outerTubeExtruder, this.leftGuardExtruder, this.rightGuardExtruder, this.leftBottomTubeExtruder, this.rightBottomTubeExtruder } );
		} else {
			putMeshOnGO.GetComponent<Renderer> ().sharedMaterial = material;

			this.leftBottomBeamExtruder = new ShapeExtruder ();
			// Bottom beam profiles, twelve points each; the right one mirrors the left one with
			// its vertex order reversed.
			this.leftBottomBeamExtruder.setShape (new Vector3[] {
				new Vector3 (-0.10474f, -0.49506f, 0),
				new Vector3 (-0.13276f, -0.49298f, 0),
				new Vector3 (-0.13238f, -0.48781f, 0),
				new Vector3 (-0.12523f, -0.48916f, 0),
				new Vector3 (-0.12319f, -0.46145f, 0),
				new Vector3 (-0.13033f, -0.46011f, 0),
				new Vector3 (-0.12995f, -0.44919f, 0),
				new Vector3 (-0.10193f, -0.45476f, 0),
				new Vector3 (-0.10231f, -0.46218f, 0),
				new Vector3 (-0.10945f, -0.46083f, 0),
				new Vector3 (-0.1115f, -0.48853f, 0),
				new Vector3 (-0.10436f, -0.48988f, 0)
			}, false);
			this.leftBottomBeamExtruder.setUV (14, 15);
			this.rightBottomBeamExtruder = new ShapeExtruder ();
			this.rightBottomBeamExtruder.setShape (new Vector3[] {
				new Vector3 (0.10474f, -0.49506f, 0),
				new Vector3 (0.10436f, -0.48988f, 0),
				new Vector3 (0.1115f, -0.48853f, 0),
				new Vector3 (0.10945f, -0.46083f, 0),
				new Vector3 (0.10231f, -0.46218f, 0),
				new Vector3 (0.10193f, -0.45476f, 0),
				new Vector3 (0.12995f, -0.44919f, 0),
				new Vector3 (0.13033f, -0.46011f, 0),
				new Vector3 (0.12319f, -0.46145f, 0),
				new Vector3 (0.12523f, -0.48916f, 0),
				new Vector3 (0.13238f, -0.48781f, 0),
				new Vector3 (0.13276f, -0.49298f, 0)
			}, false);
			this.rightBottomBeamExtruder.setUV (14, 15);

			this.leftWheelGuideExtruder = new ShapeExtruder ();
			// Wheel guide profiles, eight points each, mirrored the same way, at roughly 0.17 to
			// 0.19 from the center.
			this.leftWheelGuideExtruder.setShape (new Vector3[] {
				new Vector3(-0.17229f, -0.41749f, 0f),
				new Vector3(-0.19144f, -0.41711f, 0f),
				new Vector3(-0.19133f, -0.38822f, 0f),
				new Vector3(-0.17218f, -0.38859f, 0f),
				new Vector3(-0.17219f, -0.39252f, 0f),
				new Vector3(-0.17711f, -0.39181f, 0f),
				new Vector3(-0.17719f, -0.41284f, 0f),
				new Vector3(-0.17227f, -0.41356f, 0f)
			}, false);
			this.leftWheelGuideExtruder.setUV (14, 14);
			this.rightWheelGuideExtruder = new ShapeExtruder ();
			this.rightWheelGuideExtruder.setShape (new Vector3[] {
				new Vector3(0.17229f, -0.41749f, 0f),
				new Vector3(0.17227f, -0.41356f, 0f),
				new Vector3(0.17719f, -0.41284f, 0f),
				new Vector3(0.17711f, -0.39181f, 0f),
				new Vector3(0.17219f, -0.39252f, 0f),
				new Vector3(0.17218f, -0.38859f, 0f),
				new Vector3(0.19133f, -0.38822f, 0f),
				new Vector3(0.19144f, -0.41711f, 0f)
			}, false);
			this.rightWheelGuideExtruder.setUV (14, 14);

			this.buildVolumeMeshExtruder = new BoxExtruder (buildVolumeWidthRails, buildVolumeHeight);

			this.setModelExtruders (new Extruder[] { 
				this.leftBottomBeamExtruder, 
				this.rightBottomBeamExtruder, 
				this.leftWheelGuideExtruder,
				this.rightWheelGuideExtruder
			} );
		}

		// Collision box 0.4 wide (trackWidth) and 0.05 thick, built for both forms and raised by
		// pivotOffset in sampleAt.
		this.collisionMeshExtruder = new BoxExtruder (this.trackWidth, 0.05f);

		this.buildVolumeMeshExtruder.closeEnds = true;
	}

	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt (trackSegment, t);

		Vector3 normal = trackSegment.getNormal (t);
		Vector3 middlePoint = this.getTrackPivot (trackSegment.getPoint (t, 0), normal);
		Vector3 tangent = trackSegment.getTangentPoint (t);
		// Side vector of the frame; for normal (0,1,0) and tangent (0,0,1) it is (1,0,0).
		Vector3 crossVec = Vector3.Cross (normal, tangent).normalized;

		if(trackType == TrackType.TUBE) {
			this.innerTubeExtruder.extrude (middlePoint, tangent, normal);
			this.outerTubeExtruder.extrude (middlePoint, tangent, normal);
			this.leftGuardExtruder.extrude (middlePoint, tangent, normal);
			this.rightGuardExtruder.extrude (middlePoint, tangent, normal);
			// With that example frame, the left tube sits at middlePoint + (0.18424, 0.46, 0) and
			// the right tube at middlePoint + (-0.18424, 0.46, 0).
			this.leftBottomTubeExtruder.extrude ((middlePoint + normal * bottomTubesVerticalDistance) + crossVec * bottomTubesHorizontalDistance, tangent, normal);
			this.rightBottomTubeExtruder.extrude ((middlePoint + normal * bottomTubesVerticalDistance) - crossVec * bottomTubesHorizontalDistance, tangent, normal);
		} else {
			this.leftBottomBeamExtruder.extrude (middlePoint, tangent, normal);
			this.rightBottomBeamExtruder.extrude (middlePoint, tangent, normal);
			this.leftWheelGuideExtruder.extrude (middlePoint, tangent, normal);
			this.rightWheelGuideExtruder.extrude (middlePoint, tangent, normal);
		}

		this.collisionMeshExtruder.extrude (middlePoint + normal * pivotOffset, tangent, normal);

		// liftExtruder is assigned outside this class and may be null; when set, it uses the same
		// raised position as the collision box.
		if(this.liftExtruder != null)
			this.liftExtruder.extrude (middlePoint + normal * pivotOffset, tangent, normal);
	}

	public override void afterExtrusion (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion (trackSegment, putMeshOnGO);
	}

	/// <summary>
	/// The tube form merges three groups (inner tube, outer tube, then the rest), which line up
	/// with the three materials set in prepare. The rail form merges its four extruders into one
	/// group for its single material. Keep the group count and the material count in step.
	/// </summary>
	public override Mesh getMesh (GameObject putMeshOnGO) {
		if(trackType == TrackType.TUBE) {
			return MeshCombiner.start()
				.add (new Extruder[] {this.innerTubeExtruder})
				.add (new Extruder[] {this.outerTubeExtruder})
				.add (new Extruder[] {this.leftGuardExtruder, this.rightGuardExtruder, this.leftBottomTubeExtruder, this.rightBottomTubeExtruder })
				.end (putMeshOnGO.transform.worldToLocalMatrix);
		}

		return MeshCombiner.start ().add (new Extruder[] { 
			this.leftBottomBeamExtruder, 
			this.rightBottomBeamExtruder,
			this.leftWheelGuideExtruder,
			this.rightWheelGuideExtruder
		} ).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	/// <summary>
	/// Tube segments always use the tubeCrossBeamGO prefab; rail segments defer to the base class.
	/// </summary>
	protected override GameObject getCrossBeamVariation (TrackSegment4 trackSegment, int beamNumber) {
		if(trackType == TrackType.TUBE) {
			return this.tubeCrossBeamGO;
		}
		return base.getCrossBeamVariation (trackSegment, beamNumber);
	}

	public override Mesh getCollisionMesh (GameObject putMeshOnGO) {
		return this.collisionMeshExtruder.getMesh (putMeshOnGO.transform.worldToLocalMatrix);
	}

	protected override float getBuildVolumeOffsetY () {
		return 0.15f;
	}

	public override Extruder getBuildVolumeMeshExtruder () {
		return this.buildVolumeMeshExtruder;
	}

	public override float getSupportOffsetY () {
		return 0.495f;
	}

	/// <summary>
	/// Cross beams and friction wheels reuse pivotOffset, the same height as the collision box.
	/// </summary>
	public override float getCrossBeamOffsetY () {
		return pivotOffset;
	}

	public override float getFrictionWheelOffsetY () {
		return pivotOffset;
	}

	public override float trackOffsetY () {
		return 0.555f;
	}

	/// <summary>
	/// Tunnel values, with the same negative sign convention as the build volume height.
	/// </summary>
	public override float getTunnelOffsetY () {
		return -0.3f;
	}

	public override float getTunnelWidth () {
		return 1f;
	}

	public override float getTunnelHeight () {
		return -0.8f;
	}

	protected override float railHalfHeight () {
		return 0f;
	}
}
