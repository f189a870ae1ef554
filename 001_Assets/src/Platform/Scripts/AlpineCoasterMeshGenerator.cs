/*
 * Builds an alpine coaster track from three mirrored pairs of tubes: outer, inner and bottom. Each
 * tube is placed by a lateral offset along the cross vector, and the bottom pair is also shifted
 * along the normal. prepare creates fresh extruders for each segment, sampleAt adds one
 * cross-section per t, and getMesh merges the six tubes into putMeshOnGO's local space. A flat box
 * gives the collision mesh and a closed box gives the build volume.
 */
using UnityEngine;

public class AlpineCoasterMeshGenerator : MeshGenerator {
	private TubeExtruder leftOuterTubeExtruder;
	private TubeExtruder rightOuterTubeExtruder;
	private TubeExtruder leftInnerTubeExtruder;
	private TubeExtruder rightInnerTubeExtruder;
	private TubeExtruder leftBottomTubeExtruder;
	private TubeExtruder rightBottomTubeExtruder;
	private BoxExtruder collisionMeshExtruder;
	
	private const float outerTubesRadius = 0.01537f;
	private const int outerTubesVertCount = 6;
	private const float outerTubesHorizontalDistance = 0.09202f;
	
	private const float innerTubesRadius = 0.00645f;
	private const int innerTubesVertCount = 5;
	private const float innerTubesHorizontalDistance = 0.05272f;
	
	private const float bottomTubesRadius = 0.00494f;
	private const int bottomTubesVertCount = 5;
	private const float bottomTubesHorizontalDistance = 0.02568f;
	private const float bottomTubesVerticalDistance = 0.02848f;
	
	private const float buildVolumeWidth = 0.25f;
	private const float buildVolumeHeight = 0.6f;
	
	protected override void Initialize() {
		base.Initialize();
		
		// trackWidth equals the lateral offset of each outer tube, 0.09202, and prepare builds the
		// collision box with this width.
		trackWidth = outerTubesHorizontalDistance;
		// Set once here, since this generator has a single layout and nothing changes the spacing
		// per segment.
		crossBeamSpacing = 0.33333334f;
	}
	
	public override void prepare (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare (trackSegment, putMeshOnGO);

		// Every tube uses this one material; the tubes differ only in radius, side count and UV
		// settings.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		
		leftOuterTubeExtruder = new TubeExtruder(outerTubesRadius, outerTubesVertCount);
		leftOuterTubeExtruder.setUV(15, 14);
		
		rightOuterTubeExtruder = new TubeExtruder(outerTubesRadius, outerTubesVertCount);
		rightOuterTubeExtruder.setUV(15, 14);
		
		leftInnerTubeExtruder = new TubeExtruder(innerTubesRadius, innerTubesVertCount);
		// The inner pair uses setUV(14, 15), swapped relative to the other four tubes.
		leftInnerTubeExtruder.setUV(14, 15);
		
		rightInnerTubeExtruder = new TubeExtruder(innerTubesRadius, innerTubesVertCount);
		rightInnerTubeExtruder.setUV(14, 15);
		
		leftBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
		leftBottomTubeExtruder.setUV(15, 14);
		
		rightBottomTubeExtruder = new TubeExtruder(bottomTubesRadius, bottomTubesVertCount);
		rightBottomTubeExtruder.setUV(15, 14);
		
		// The collision box is outerTubesRadius high, and buildVolumeMeshExtruder is closed at
		// both ends.
		collisionMeshExtruder = new BoxExtruder(trackWidth, outerTubesRadius);
		buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
		buildVolumeMeshExtruder.closeEnds = true;
		
		setModelExtruders(new Extruder[] {
			leftOuterTubeExtruder,
			rightOuterTubeExtruder,
			leftInnerTubeExtruder,
			rightInnerTubeExtruder,
			leftBottomTubeExtruder,
			rightBottomTubeExtruder
		});
	}
	
	public override void sampleAt (TrackSegment4 trackSegment, float t) {
		base.sampleAt(trackSegment, t);

		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackCenterPivot = getTrackPivot(trackSegment.getPoint(t, RailId.Center), normal);
		Vector3 tangent = trackSegment.getTangentPoint(t);
		// crossVector = normalize(normal × tangent); tubes named left take +crossVector and those
		// named right take −crossVector.
		Vector3 crossVector = Vector3.Cross(normal, tangent).normalized;
		
		leftOuterTubeExtruder.extrude		(trackCenterPivot + crossVector * outerTubesHorizontalDistance, tangent, normal);
		rightOuterTubeExtruder.extrude		(trackCenterPivot - crossVector * outerTubesHorizontalDistance, tangent, normal);
		
		leftInnerTubeExtruder.extrude		(trackCenterPivot + crossVector * innerTubesHorizontalDistance, tangent, normal);
		rightInnerTubeExtruder.extrude		(trackCenterPivot - crossVector * innerTubesHorizontalDistance, tangent, normal);
		
		// The bottom tubes sit 0.02848 along the normal and ±0.02568 sideways, closer to the
		// centre than the inner tubes at ±0.05272.
		leftBottomTubeExtruder.extrude		(trackCenterPivot + normal * bottomTubesVerticalDistance + crossVector * bottomTubesHorizontalDistance, tangent, normal);
		rightBottomTubeExtruder.extrude	(trackCenterPivot + normal * bottomTubesVerticalDistance - crossVector * bottomTubesHorizontalDistance, tangent, normal);

		collisionMeshExtruder.extrude(trackCenterPivot, tangent, normal);

		// liftExtruder is checked for null. When present it runs through the pivot itself, with no
		// offset.
		if (liftExtruder != null) {
			liftExtruder.extrude(trackCenterPivot, tangent, normal);
		}
	}
	
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}
	
	/// <summary>
	/// Merges the six tubes and converts them into putMeshOnGO's local space with its
	/// worldToLocalMatrix.
	/// </summary>
	public override Mesh getMesh(GameObject putMeshOnGO) {
		return MeshCombiner
			.start()
			.add(new Extruder[] { leftOuterTubeExtruder, rightOuterTubeExtruder, leftInnerTubeExtruder, rightInnerTubeExtruder, leftBottomTubeExtruder, rightBottomTubeExtruder })
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() {
		return buildVolumeMeshExtruder;
	}
	
	/// <summary>
	/// Returns a fixed vertical offset of 0.03342 for supports.
	/// </summary>
	public override float getSupportOffsetY() {
		return 0.03342f;
	}

	public override float trackOffsetY() {
		return 0.08f;
	}

	public override float getTunnelOffsetY() {
		return 0.04f;
	}

	public override float getTunnelWidth() {
		return 0.32f;
	}

	public override float getTunnelHeight() {
		return 0.65f;
	}

	/// <summary>
	/// Reports the outer tube radius, 0.01537, as the rail's half height.
	/// </summary>
	protected override float railHalfHeight() {
		return outerTubesRadius; 
	}
}
