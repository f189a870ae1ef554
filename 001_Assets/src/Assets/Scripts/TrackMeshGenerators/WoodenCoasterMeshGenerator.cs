/*
 * Builds a wooden track from two box side beams and, outside stations, level box walkways and
 * handrails on both sides. afterExtrusion then adds evenly spaced cross beams, and on every third
 * one it adds handrail posts that reach down toward crossed tiles or the ground. A single
 * SegmentSampler field holds the frame for one t value. sampleAt, afterExtrusion and getRailEdge
 * each refill it just before reading it. Walkway width changes with the horizontal span of the
 * rails.
 */
using UnityEngine;

public class WoodenCoasterMeshGenerator : MeshGenerator
{
	public Material beamMaterial;
	
	private BoxExtruder leftBeamExtruder;
	private BoxExtruder rightBeamExtruder;
	private BoxExtruder leftWalkwayExtruder;
	private BoxExtruder rightWalkwayExtruder;
	private BoxExtruder leftHandrailExtruder;
	private BoxExtruder rightHandrailExtruder;
	private BoxExtruder handrailSupportExtruder;
	private BoxExtruder handrailSupportConnectorExtruder;
	private BoxExtruder crossBeamExtruder;
	
	private BoxExtruder collisionMeshExtruder;
	
	private const float sideBeamWidth = 0.05701f;
	private const float sideBeamHeight = 0.04032f;
	private const float walkwayHeight = 0.02781f;
	private const float walkwayDistance = 0.13083f;
	private const float handrailHeight = 0.01859f;
	private const float handrailWidth = 0.07f;
	private const float handrailVerticalBeamWidth = 0.05f;
	private const float crossBeamWidth = 0.0401f;
	private const float crossBeamHeight = 0.06483f;
	private const float handrailOffsetY = 0.3f;

	private const float buildVolumeHeight = 0.7f;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.33523f;
	}
	
	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
		base.prepare(trackSegment, putMeshOnGO);
		// Assigned after base.prepare, so afterExtrusion uses six cross beams per unit of length.
		crossBeamSpacing = 0.16666667f;
		// The two materials are in the same order as the two add calls in getMesh.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[2] { material, beamMaterial };
		
		leftBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
		leftBeamExtruder.setUV(0, 9);
		
		rightBeamExtruder = new BoxExtruder(sideBeamWidth, sideBeamHeight);
		rightBeamExtruder.setUV(0, 9);

		// Walkways get no fixed size here; sampleAt passes the width and height on every extrude
		// because the width changes along the curve.
		leftWalkwayExtruder = new BoxExtruder();
		leftWalkwayExtruder.setUV(15, 14);

		rightWalkwayExtruder = new BoxExtruder();
		rightWalkwayExtruder.setUV(15, 14);

		leftHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
		leftHandrailExtruder.setUV(15, 14);

		rightHandrailExtruder = new BoxExtruder(handrailWidth, handrailHeight);
		rightHandrailExtruder.setUV(15, 14);

		handrailSupportExtruder = new BoxExtruder(handrailVerticalBeamWidth, crossBeamWidth);
		handrailSupportExtruder.setUV(15, 14);

		// Short box joining the feet of the two handrail posts.
		handrailSupportConnectorExtruder = new BoxExtruder(0.060000002f, 0.0802f);
		handrailSupportConnectorExtruder.setUV(15, 15);
		handrailSupportConnectorExtruder.closeEnds = true;

		crossBeamExtruder = new BoxExtruder(crossBeamWidth, crossBeamHeight);
		crossBeamExtruder.setUV(14, 15);
		crossBeamExtruder.closeEnds = true;
		
		collisionMeshExtruder = new BoxExtruder(trackWidth, sideBeamHeight);
		
		buildVolumeMeshExtruder = new BoxExtruder(getRailWidth(), buildVolumeHeight);
		((BoxExtruder)buildVolumeMeshExtruder).closeEnds = true;
		
		setModelExtruders(new Extruder[] { leftBeamExtruder, rightBeamExtruder, leftWalkwayExtruder, 
			rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder, handrailSupportExtruder, 
			handrailSupportConnectorExtruder, crossBeamExtruder });
	}
	
	/// <summary>
	/// Shared scratch frame; because it is a struct held in a field, each call to its sampleAt
	/// overwrites it in place for every user.
	/// </summary>
	private SegmentSampler sampler = new SegmentSampler();
	struct SegmentSampler {
		public Vector3 point;
		public Vector3 normal;
		public Vector3 tangent;
		public Vector3 left;
		public Vector3 leftCorner;
		public Vector3 rightCorner;
		public Vector3 leftTrackEdge;
		public Vector3 rightTrackEdge;
		
		public float horizontalTrackWidth;
		public float walkwayWidth;

		public void sampleAt(TrackSegment4 trackSegment, MeshGenerator meshGenerator, float t)
		{
			normal = trackSegment.getNormal(t);
			point = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal);
			tangent = trackSegment.getTangentPoint(t);
			
			left = Vector3.Cross(normal, tangent).normalized;
			leftCorner = point + left * meshGenerator.trackWidth / 2;
			rightCorner = point - left * meshGenerator.trackWidth / 2;
			
			// Outer top edge of each side beam: half the beam height along the normal and half the
			// beam width outward.
			leftTrackEdge = leftCorner + normal * sideBeamHeight / 2 + left * sideBeamWidth / 2;
			rightTrackEdge = rightCorner + normal * sideBeamHeight / 2 - left * sideBeamWidth / 2;
			
			// Dropping y measures the rail span seen from above; on level track it is 0.33523 +
			// 0.05701 = 0.39224.
			Vector3 horizontalLeftTrackEdge = leftTrackEdge - point;
			horizontalLeftTrackEdge.y = 0;
			horizontalTrackWidth = horizontalLeftTrackEdge.magnitude * 2;
	
			// Keeps the rail span plus two walkwayDistance gaps, two walkways and 0.1 equal to 1.
			// On level track that gives (1 - 0.39224 - 0.26166 - 0.1) / 2 = 0.12305, and a
			// narrower span gives wider walkways.
			walkwayWidth = (1f - horizontalTrackWidth - walkwayDistance * 2 - 0.1f) / 2;
		}
	}
	
	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);

		sampler.sampleAt(trackSegment, this, t);
		
		Vector3 innerPoint = sampler.point + sampler.normal * getCenterPointOffsetY();
		
		leftBeamExtruder.extrude(sampler.leftCorner, sampler.tangent, sampler.normal);
		rightBeamExtruder.extrude(sampler.rightCorner, sampler.tangent, sampler.normal);

		collisionMeshExtruder.extrude(sampler.point, sampler.tangent, sampler.normal);

		// Stations get no walkways or handrails here, and afterExtrusion also skips their posts.
		if (!(trackSegment is Station)) {
		    // Level sideways vector, so walkways and handrails stay horizontal while the track
		    // banks.
		    Vector3 right = sampler.left;
			right.y = 0;
			right.Normalize();
			Vector3 leftWalkwayCorner = sampler.leftTrackEdge + right * (walkwayDistance + sampler.walkwayWidth / 2) + Vector3.up * walkwayHeight / 2;
			leftWalkwayExtruder.extrude(leftWalkwayCorner, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);
			Vector3 rightWalkwayCorner = sampler.rightTrackEdge - right * (walkwayDistance + sampler.walkwayWidth / 2) + Vector3.up * walkwayHeight / 2;
			rightWalkwayExtruder.extrude(rightWalkwayCorner, sampler.tangent, Vector3.down, sampler.walkwayWidth, walkwayHeight);
			
			// The handrail starts 0.025 past the walkway's outer edge and crossBeamHeight down.
			// Adding handrailOffsetY puts it 0.3 - 0.06483 = 0.23517 above the edge, which is the
			// height the posts in afterExtrusion reach.
			Vector3 leftHandrailCorner = sampler.leftTrackEdge + right * (walkwayDistance + sampler.walkwayWidth + 0.025f) - Vector3.up * crossBeamHeight;
			Vector3 rightHandrailCorner = sampler.rightTrackEdge - right * (walkwayDistance + sampler.walkwayWidth + 0.025f) - Vector3.up * crossBeamHeight;
			
			leftHandrailExtruder.extrude(leftHandrailCorner + Vector3.up * handrailOffsetY, sampler.tangent, Vector3.down);
			rightHandrailExtruder.extrude(rightHandrailCorner + Vector3.up * handrailOffsetY, sampler.tangent, Vector3.down);
		}
		
        if(liftExtruder != null)
		liftExtruder.extrude(innerPoint, sampler.tangent, sampler.normal);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		
		CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
		// Beams are evenly spaced from distance 0: a length of 1 gives 6 beams, 0.16667 apart, at
		// 0 through 0.8333.
		int numCrossBeams = Mathf.RoundToInt(trackSegment.getLength()/crossBeamSpacing);
		float distancePerCrossBeam = trackSegment.getLength() / numCrossBeams;
		float distTraveled = 0;
		int beamNumber = 0;
		
		while (distTraveled < trackSegment.getLength()) {
			float segT = trackSegment.getTForDistance(distTraveled);
			distTraveled += distancePerCrossBeam;

			sampler.sampleAt(trackSegment, this, segT);
			
			Vector3 right = sampler.left;
			right.y = 0;
			right.Normalize();
			
			// Posts go on beams 0, 3, 6 and so on.
			if (!(trackSegment is Station) && beamNumber % 3 == 0)
			{
				// Post foot height: start from the pivot height, replace it with the crossed
				// tile's lowest rail height under the left post, raise it to the right post tile's
				// value if that is higher, then cap it at the lower of the two post tops.
				float minY = sampler.point.y;
				Vector3 wC = sampler.leftTrackEdge + right * (walkwayDistance + sampler.walkwayWidth + 0.025f);
				Vector3 wCP = sampler.rightTrackEdge - right * (walkwayDistance + sampler.walkwayWidth + 0.025f);

				float minYOther = Mathf.Min(wC.y, wCP.y);
				
				int x = Mathf.FloorToInt(wC.x);
				int z = Mathf.FloorToInt(wC.z);
				
				if (crossedTiles.isCrossed(x, z)) {
					// Factor in any crossed tiles at the start of the segment
					minY = crossedTiles.getCrossedTile(x, z).getMinYOnRails();
				}
				
				x = Mathf.FloorToInt(wCP.x);
				z = Mathf.FloorToInt(wCP.z);
				
				if (crossedTiles.isCrossed(x, z)) {
					minY = Mathf.Max(minY, crossedTiles.getCrossedTile(x, z).getMinYOnRails());
				}
				
				minY = Mathf.Min(minY, minYOther);
				
				// The value is snapped with step 0.5. If that lands below the terrain at the
				// pivot, the posts instead stop crossBeamHeight under their top point.
				float upTo = MathUtility.floorToNearest(minY, 0.5f);
				if (upTo < GameController.Instance.park.getHeightAt(sampler.point))
					upTo = minYOther - crossBeamHeight;
				
				Vector3 cross1 = wC;
				cross1.y = upTo;
				
				Vector3 cross2 = wCP;
				cross2.y = upTo;
				
				// Each post rises from upTo to 0.23517 above its top point to meet the handrail;
				// end() closes one post before the next one starts.
				handrailSupportExtruder.extrude(cross1, Vector3.up, sampler.tangent);
				handrailSupportExtruder.extrude(wC + Vector3.up * 0.23517f, Vector3.up, sampler.tangent);
				handrailSupportExtruder.end();
				
				handrailSupportExtruder.extrude(cross2, Vector3.up, sampler.tangent);
				handrailSupportExtruder.extrude(wCP + Vector3.up * 0.23517f, Vector3.up, sampler.tangent);
				handrailSupportExtruder.end();
				
				// The connector joins the two post feet and reaches 0.08 past each post.
				Vector3 dir = (cross2 - cross1).normalized;
				handrailSupportConnectorExtruder.extrude(cross1 - dir * 0.08f, dir, Vector3.down);
				handrailSupportConnectorExtruder.extrude(cross2 + dir * 0.08f, dir, Vector3.down);
				handrailSupportConnectorExtruder.end();
			}
			
			// Each cross beam is one polyline across the track. It runs from the right walkway's
			// outer edge, through both rail edges when banked, to the left walkway's outer edge,
			// sitting half its height below those points.
			Vector3 crossBeamPoint = sampler.rightTrackEdge - right * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * crossBeamHeight / 2;
			
            Vector3 crossBeamDir = Vector3.Cross(sampler.tangent, right).normalized;
			crossBeamExtruder.extrude(crossBeamPoint, right, crossBeamDir);
			
			// Extra points at the rails are added when the normal here, or at the segment end, is
			// more than 1 degree from straight down; otherwise the beam runs straight between its
			// two outer points.
			if (Vector3.Angle(Vector3.down, sampler.normal) > 1 ||
			    Vector3.Angle(Vector3.down, trackSegment.getNormal(1)) > 1) {
				
				crossBeamExtruder.extrude(sampler.rightTrackEdge - Vector3.up * crossBeamHeight / 2, right, crossBeamDir);
				crossBeamExtruder.extrude(sampler.leftTrackEdge - Vector3.up * crossBeamHeight / 2, right, crossBeamDir);
			}
			
			Vector3 leftCross = sampler.leftTrackEdge + right * (walkwayDistance + sampler.walkwayWidth) - Vector3.up * crossBeamHeight / 2;
			crossBeamExtruder.extrude(leftCross, right, crossBeamDir);

			crossBeamExtruder.end();
			
			// After each beam, the base helper is given segT for the three extruders that may have
			// received geometry in this pass.
			addExtruderUV2(handrailSupportExtruder, segT);
			addExtruderUV2(handrailSupportConnectorExtruder, segT);
			addExtruderUV2(crossBeamExtruder, segT);
			
			beamNumber++;
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start()
			.add(new Extruder[] { leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, 
									rightHandrailExtruder, handrailSupportExtruder, handrailSupportConnectorExtruder, 
									crossBeamExtruder })
			.add(new Extruder[] { leftBeamExtruder, rightBeamExtruder })
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	/// <summary>
	/// Returns the outer edge of the left walkway for dir 1 or the right walkway for dir -1, raised
	/// by half the walkway thickness; any other value scales the sideways offset.
	/// </summary>
	public override Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir)
	{
		sampler.sampleAt(trackSegment, this, t);
		
		Vector3 leftOrRight = sampler.leftTrackEdge;
		if (dir < 0)
			leftOrRight = sampler.rightTrackEdge;
		
		Vector3 right = sampler.left;
		right.y = 0;
		right.Normalize();
		
		return leftOrRight + right * dir * (walkwayDistance + sampler.walkwayWidth) + Vector3.up * walkwayHeight / 2;
	}
	
	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() 
	{
		return buildVolumeMeshExtruder;
	}
	
	/// <summary>
	/// Half the side beam height, 0.02016, the same value railHalfHeight returns.
	/// </summary>
	public override float getCenterPointOffsetY()
	{
		return sideBeamHeight * 0.5f; //0.02016f;
	}

    public override float trackOffsetY()
	{
		return 0.09436f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.06f;
	}

	public override float getTunnelWidth()
	{
		return 1.06f;
	}

	public override float getTunnelHeight()
	{
		return 0.9f;
	}

	public override float getRailWidth()
	{
		return 0.95f;
	}

    protected override float railHalfHeight() {
        return 0.02016f;
    }
}
