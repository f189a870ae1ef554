/*
 * Builds one steel pillar under a tracked ride's track point, moving it sideways when the spot is
 * blocked. build offsets the start point, works out a preferred side, and lets
 * determineSupportLocation try the spots through tryPlaceSupportAt. tryPlaceSupportAt writes the
 * winning spot into the shared trueOrigin, bottom and trueBounds fields, which the rest of build
 * then reads. Build then spawns the prefab parts and extrudes the pillar down to the terrain. If
 * no spot is free, foundValidLocation stays false and isVisible hides the support.
 */
using UnityEngine;

public class SupportSteel : SupportTrackedRide {
	public enum SupportPartOrientation {
		NORMAL,
		VERTICAL
	}

	public GameObject supportMiddleGO; /* small attachments on the middle pillar */
	public GameObject sideConnectorGO; /* used when the support has to be moved aside */
	public GameObject supportAngledGO;
	public GameObject supportTrackConnectorGO;
	public SupportPartOrientation trackConnectorOrientation;

	/// <summary>
	/// Vertical distance between middle decorators; zero or less places at most one.
	/// </summary>
	[SerializeField]
	protected float middleDecoratorSpacings;
	/* sometimes supports are not perfectly visible from outside without offsetting the
	 * origin and reducing their height. We do not want to change the inner parts, because
	 * the track revolution is attached to them */
	[Tooltip("Offsets the origin of the support")]
	public float supportOffset = 0;
	/// <summary>
	/// NORMAL shifts the origin along the track normal by supportOffset; VERTICAL shifts it
	/// straight down by the same amount.
	/// </summary>
	public SupportPartOrientation supportOffsetOrientation;

	public enum SupportShape {
		TUBE,
		RECTANGULAR
	}
	public SupportShape supportShape;

	public enum PreferredSupportLocation {
		CENTER,
		LEFT,
		RIGHT,
		INSIDE_CURVE,
		OUTSIDE_CURVE
	}
	[Tooltip("The distance this support can be moved to the left/right to avoid obstacles")]
	[SerializeField]
	private float moveDistance = 0.6f;
	[SerializeField]
	private bool useTrackConnectorIfMoved = true;

	public PreferredSupportLocation preferredLocation;
	
	/// <summary>
	/// Pillar top and its collision bounds after offsetting; build sets them, and tryPlaceSupportAt
	/// overwrites them when it takes a side spot.
	/// </summary>
	private Vector3 trueOrigin;
	private Bounds trueBounds;
	private enum SupportLocation {
		CENTER,
		LEFT,
		RIGHT
	}
	protected bool foundValidLocation = false;
	private SupportLocation location;
	/// <summary>
	/// A rebuild reruns the location search so the pillar can move to a free side; with
	/// moveDistance 0 there is nowhere else to go, so no rebuild happens.
	/// </summary>
	protected override void onBecameInvisible(bool collidesWithNewObject) {
		base.onBecameInvisible (collidesWithNewObject);
		if (collidesWithNewObject && moveDistance != 0) {
			rebuild ();
		}
	}
	
	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public float tubeRadius = 0.0628f;
	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public int tubeVertCount = 6;
	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public bool tubeSmoothFaces = true;
	
	[OnlyVisibleIf("supportShape", SupportShape.RECTANGULAR)]
	public float rectangleSize = 0.0628f;

	protected override void build() {
		trueOrigin = origin;
		if (supportOffsetOrientation == SupportPartOrientation.NORMAL) {
			trueOrigin += normal * supportOffset;
		} else {
			trueOrigin += Vector3.down * supportOffset;
		}
		Vector3 originalOrigin = trueOrigin;
		// Ground point straight below the offset origin; the pillar spans from trueOrigin down to
		// it.
		bottom = GameController.Instance.park.getTerrain (trueOrigin).getPoint (trueOrigin);
		float diameter = tubeRadius*2;
		if (supportShape == SupportShape.RECTANGULAR) {
			diameter = rectangleSize;
		}
		trueBounds = getBounds (trueOrigin, bottom, diameter);

		// The curve options depend on the track shape. Any shape other than CURVE_RIGHT, straight
		// track included, is handled like a left curve.
		SupportLocation supportLocation = SupportLocation.CENTER;
		if (preferredLocation == PreferredSupportLocation.LEFT) {
			supportLocation = SupportLocation.LEFT;
		} else if (preferredLocation == PreferredSupportLocation.RIGHT) {
			supportLocation = SupportLocation.RIGHT;
		} else if (preferredLocation == PreferredSupportLocation.INSIDE_CURVE) {
			if (trackShape == SupportPillar.TrackShape.CURVE_RIGHT) {
				supportLocation = SupportLocation.RIGHT;
			} else {
				supportLocation = SupportLocation.LEFT;
			}
		} else if (preferredLocation == PreferredSupportLocation.OUTSIDE_CURVE) {
			if (trackShape == SupportPillar.TrackShape.CURVE_RIGHT) {
				supportLocation = SupportLocation.LEFT;
			} else {
				supportLocation = SupportLocation.RIGHT;
			}
		}
		// This call may replace trueOrigin, bottom and trueBounds with a side position. Comparing
		// against originalOrigin afterwards is how a move is detected.
		determineSupportLocation (supportLocation);
		transform.position = trueOrigin;
		bool hasMoved = trueOrigin != originalOrigin;
		Vector3 toBeginning = left;
		// A moved pillar gets a tie bar pointing back toward the track point. The tie bar's
		// bounding volumes join the support's own, and toBeginning then points along the move
		// instead of along left.
		if (hasMoved) {
			GameObject tieBar = Instantiate (sideConnectorGO);
			tieBar.transform.parent = instance.transform;
			tieBar.transform.position = trueOrigin;
			tieBar.transform.forward = (origin - trueOrigin).normalized;
			toBeginning = trueOrigin - origin;
			foreach (BoundingVolume b in tieBar.GetComponentsInChildren<BoundingVolume>()) {
				boundingVolumes.Add (b);
			}
		}
		
		toBeginning.y = 0;
		toBeginning.Normalize ();
		
		if (supportAngledGO != null) {
			GameObject angledGO = Instantiate (supportAngledGO);
			SupportAngledSteel angled = angledGO.GetComponent<SupportAngledSteel> ();
			angled.origin = trueOrigin;
			// Adds half of the flattened side vector, so the angled part leans toward the moved
			// side, or toward left if nothing moved.
			angled.direction = (direction + toBeginning*0.5f).normalized;
			angled.left = left;
			angled.normal = normal;
			angled.material = material;
			angled.transform.parent = instance.transform;
			angled.Initialize ();
		}
		
		addBoundingBox (trueOrigin, trueBounds);

		// track connectors stay at their position -> small notch is noticable on curves
		if (supportTrackConnectorGO != null) {
			if (!hasMoved || useTrackConnectorIfMoved) {
				GameObject connector = Instantiate (supportTrackConnectorGO);
				connector.transform.parent = instance.transform;
				connector.transform.position = origin;
				
				Vector3 up = Vector3.up;
				
				if (trackConnectorOrientation == SupportPartOrientation.VERTICAL) {
					up = Vector3.up;
				} else if (trackConnectorOrientation == SupportPartOrientation.NORMAL) {
					up = -normal;
				}
				
				// The connector faces across the track, perpendicular to both the right vector and
				// the chosen up axis.
				connector.transform.rotation = Quaternion.LookRotation (Vector3.Cross (-left, up), up);
			}
		}
        
        if (supportTopGO != null && !hasMoved) {
			GameObject top = Instantiate (supportTopGO);
			top.transform.parent = instance.transform;
			top.transform.position = trueOrigin;
            top.transform.up = Vector3.up;
		}
		if (supportBaseGO != null) {
			GameObject bottomGO = Instantiate (supportBaseGO);
			bottomGO.transform.parent = instance.transform;
			bottomGO.transform.position = bottom;
            bottomGO.transform.up = Vector3.up;
        }
		instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
		
		// Two cross-sections, one at the top and one at the ground, give a straight vertical
		// pillar. The mesh is kept in generatedMeshes so the next createInstanceObject destroys
		// it.
		Extruder e = getShapeExtruder ();
		e.extrude (trueOrigin, Vector3.down, Vector3.forward);
		e.extrude (bottom, Vector3.down, Vector3.forward);
		
		Mesh mesh = e.getMesh (instance.transform.worldToLocalMatrix);
		MeshFilter mf = instance.gameObject.AddComponent<MeshFilter> ();
		mf.sharedMesh = mesh;
		generatedMeshes.Add (mesh);
		
		// Decorators start 0.6 above the ground and repeat while more than 0.2 remains below the
		// top. Example: height 2.0 with spacing 0.5 places them at 0.6, 1.1 and 1.6, then 2.1 ends
		// the loop; a pillar of 0.8 or less gets none.
		float height = trueOrigin.y - bottom.y;
		float o = 0.6f;
		while (height - o > 0.2f) {
			GameObject MiddleGO = Instantiate (supportMiddleGO);
			MiddleGO.transform.parent = instance.transform;
			MiddleGO.transform.position = bottom + Vector3.up * o;
            MiddleGO.transform.up = Vector3.up;
            if (middleDecoratorSpacings <= 0)  {
				break;
			}
			o += middleDecoratorSpacings;
		}
	}
	
	/// <summary>
	/// Walks CENTER, LEFT, RIGHT in enum order from the preferred spot, wrapping around, and stops
	/// at the first that fits. Example: a preferred RIGHT (index 2) tries RIGHT, CENTER, LEFT. If
	/// none fits, the centered values remain.
	/// </summary>
	private void determineSupportLocation(SupportLocation preferredLocation) {
		SupportLocation[] locations = (SupportLocation[])System.Enum.GetValues (typeof(SupportLocation));
		int index = (int)preferredLocation;
		foundValidLocation = false;
		for (int i = 0; i < locations.Length; i++) {
			if (tryPlaceSupportAt (locations[index])) {
				foundValidLocation = true;
				break;
			}
			index++;
			index %= locations.Length;
		}
	}
	
	protected override bool isVisible() {
		if (!foundValidLocation) {
			return false;
		}
		return base.isVisible ();
	}
	
	private bool tryPlaceSupportAt(SupportLocation location) {
		if (location == SupportLocation.CENTER) {
			// The centered spot needs the normal, flipped by inverted, to point partly downward,
			// and it needs no build volume inside the pillar bounds.
			return Vector3.Dot (normal * inverted, Vector3.down) > 0 && Collisions.Instance.check (trueBounds, BoundingVolume.Layers.Buildvolume, trueOrigin) == null;
		}
		
		if (location == SupportLocation.LEFT) {
			// A side spot lies moveDistance horizontally from the track point, not from the offset
			// origin. A spot with no terrain under it is rejected.
			Vector3 toSide = left;
			toSide.y = 0;
			toSide.Normalize ();
			Vector3 pos = origin + toSide*moveDistance;
			LandPatch patch = GameController.Instance.park.getTerrain (pos);
			if (patch == null) {
				return false;
			}
			Vector3 bottomPos = patch.getPoint(pos);
			Bounds bounds = getBounds(pos, bottomPos, tubeRadius*2);
			if (Collisions.Instance.check(bounds, BoundingVolume.Layers.Buildvolume, pos) == null) {
				trueOrigin = pos;
				bottom = bottomPos;
				trueBounds = bounds;
				return true;
			}
			return false;
		}
		
		if (location == SupportLocation.RIGHT) {
			Vector3 toSide = -left;
			toSide.y = 0;
			toSide.Normalize ();
			Vector3 pos = origin + toSide*moveDistance;
			LandPatch patch = GameController.Instance.park.getTerrain (pos);
			if (patch == null) {
				return false;
			}
			Vector3 bottomPos = patch.getPoint(pos);
			Bounds bounds = getBounds(pos, bottomPos, tubeRadius*2);
			if (Collisions.Instance.check(bounds, BoundingVolume.Layers.Buildvolume, pos) == null) {
				trueOrigin = pos;
				bottom = bottomPos;
				trueBounds = bounds;
				return true;
			}
			return false;
		}

		return false;
	}
	
	/// <summary>
	/// Returns a tube or square box cross-section to match supportShape; both get setUV(15, 15).
	/// </summary>
	protected Extruder getShapeExtruder() {
		Extruder e;
		if (supportShape == SupportShape.TUBE) {
			e = new TubeExtruder (tubeRadius, tubeVertCount) { faceSmoothing = tubeSmoothFaces };
		} else {
			e = new BoxExtruder (rectangleSize, rectangleSize);
		}
		e.setUV (15, 15);
		return e;
	}
}
