/*
 * Builds the mesh for a track made of one octagonal center tube and two thin side tubes. On lift
 * hills it also adds walkway beams, handrail tops, flat walkway and handrail planes, and repeated
 * lift beam objects. prepare creates the extruders and stores the segment, and sampleAt then adds
 * one cross-section per call along the curve. afterExtrusion places the lift beam prefabs and
 * bakes the walkway planes into a child object, and getMesh combines the remaining extruders. The
 * isLifthill choice made in prepare decides which extruders exist, so the later calls must be for
 * the same segment.
 */
using UnityEngine;

public class WingCoasterMeshGenerator : MeshGenerator
{
    public GameObject liftBeamGO;
    public GameObject crossBeamVariationGO;
    public Material walkwayMaterial;
    
    //extruders
    private ShapeExtruder centerTubeExtruder;
    private TubeExtruder leftTubeExtruder;
    private TubeExtruder rightTubeExtruder;

    /// <summary>
    /// Flat box, trackWidth by sideTubesRadius, that follows the track pivot; getCollisionMesh
    /// returns only this box.
    /// </summary>
    private BoxExtruder collisionMeshExtruder;

    private BoxExtruder leftWalkwayBeamInnerExtruder;
    private BoxExtruder leftWalkwayBeamOuterExtruder;
    private BoxExtruder rightWalkwayBeamInnerExtruder;
    private BoxExtruder rightWalkwayBeamOuterExtruder;
    /// <summary>
    /// The walkway and handrail planes exist only on lift hills and are left out of
    /// setModelExtruders and getMesh; afterExtrusion combines them into the separate Walkway child.
    /// </summary>
    private PlaneExtruder leftWalkwayExtruder;
    private PlaneExtruder rightWalkwayExtruder;
    private PlaneExtruder leftHandrailExtruder;
    private PlaneExtruder rightHandrailExtruder;
    private ShapeExtruder leftHandrailTopExtruder;
    private ShapeExtruder rightHandrailTopExtruder;
    
    private const float sideTubesRadius = 0.02665f;
    private const int sideTubesVertCount = 6;
    private const float centerTubeRadius = 0.09385f;
    private const float walkwayWidth = 1.03553f;
    private const float walkwayDistance = 0.40658f;
    private const float walkwayBeamWidth = 0.03054f;
    private const float walkwayBeamHeight = 0.05333f;
    private const float handrailHeight = 0.21237f;

    /// <summary>
    /// The build volume widens from 1.75 to 2.8 on lift hills to cover the walkways; getTunnelWidth
    /// always reports the wider value.
    /// </summary>
    private const float buildVolumeWidthLift = 2.8f;
    private const float buildVolumeWidth = 1.75f;
    private const float buildVolumeHeight = 0.55f;
    
    /// <summary>
    /// Set by prepare and read by getMesh, so getMesh needs prepare to have run for the same
    /// segment.
    /// </summary>
    private TrackSegment4 trackSegment = null;

    protected override void Initialize()
	{
		base.Initialize();
		// Spacing between the side tube centers, so each tube sits 0.22617 to one side of the
		// pivot.
		trackWidth = 0.45234f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        this.trackSegment = trackSegment;
        
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		centerTubeExtruder = new ShapeExtruder();
		// Octagon with corners at plus or minus centerTubeRadius on one axis and plus or minus
		// 0.08746 on the other.
		centerTubeExtruder.setShape(new Vector3[] {
			new Vector3(-centerTubeRadius, 0.08746f, 0),
			new Vector3(-0.08746f, centerTubeRadius, 0),
			new Vector3(0.08746f, centerTubeRadius, 0),
			new Vector3(centerTubeRadius, 0.08746f, 0),
			new Vector3(centerTubeRadius, -0.08746f, 0),
			new Vector3(0.08746f, -centerTubeRadius, 0),
			new Vector3(-0.08746f, -centerTubeRadius, 0),
			new Vector3(-centerTubeRadius, -0.08746f, 0)
		});
		centerTubeExtruder.setUV(15, 14);
		
		leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		leftTubeExtruder.setUV(15, 14);

		rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
		rightTubeExtruder.setUV(15, 14);
		
		collisionMeshExtruder = new BoxExtruder(trackWidth, sideTubesRadius);
		
		float buildVolWidth = buildVolumeWidth;
		
        // The lift hill extruders are created only here; on other segments they stay null, and
        // sampleAt, afterExtrusion and getMesh skip them by checking isLifthill again.
        if(trackSegment.isLifthill){
            buildVolWidth = buildVolumeWidthLift;
            leftWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
            // Walkway planes take the 0 to 0.7753906 band of the texture across their width and
            // repeat along the segment length; handrail planes take the 0.7792969 to 1 band.
            leftWalkwayExtruder.setUVRange(0, 0.7753906f, trackSegment.getLength(0), 1);
			leftWalkwayBeamInnerExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            leftWalkwayBeamInnerExtruder.setUV(15,14);
			leftWalkwayBeamOuterExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            leftWalkwayBeamOuterExtruder.setUV(15,14);
            leftHandrailExtruder = new PlaneExtruder(handrailHeight,true);
            leftHandrailExtruder.setUVRange(0.7792969f, 1f, trackSegment.getLength(0), 1);

            rightWalkwayExtruder = new PlaneExtruder(walkwayWidth, true);
            rightWalkwayExtruder.setUVRange(0, 0.7753906f, trackSegment.getLength(0), 1);

			rightWalkwayBeamInnerExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            rightWalkwayBeamInnerExtruder.setUV(15,14);
			rightWalkwayBeamOuterExtruder = new BoxExtruder(walkwayBeamWidth, walkwayBeamHeight);
            rightWalkwayBeamOuterExtruder.setUV(15,14);
            rightHandrailExtruder = new PlaneExtruder(handrailHeight,true);
            rightHandrailExtruder.setUVRange(0.7792969f, 1f, trackSegment.getLength(0), 1);

			Vector3[] handrailShape = new Vector3[] {
				new Vector3(0, 0.0125f, 0),
				new Vector3(0.01083f, -0.00625f, 0),
				new Vector3(-0.01083f, -0.00625f, 0)
			};
			

			leftHandrailTopExtruder = new ShapeExtruder();
			leftHandrailTopExtruder.setShape(handrailShape);
			leftHandrailTopExtruder.setUV(15, 14);
			
			rightHandrailTopExtruder = new ShapeExtruder();
			rightHandrailTopExtruder.setShape(handrailShape);
			rightHandrailTopExtruder.setUV(15, 14);
            // This list must match the one getMesh combines for the lift hill case.
            setModelExtruders(new Extruder[] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder, leftWalkwayBeamInnerExtruder, leftWalkwayBeamOuterExtruder,
                rightWalkwayBeamInnerExtruder, rightWalkwayBeamOuterExtruder, leftHandrailTopExtruder, rightHandrailTopExtruder});
        }
        else{
            setModelExtruders(new Extruder[] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder});
        }

		buildVolumeMeshExtruder = new BoxExtruder(buildVolWidth, buildVolumeHeight);
		((BoxExtruder)buildVolumeMeshExtruder).closeEnds = true;
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 point = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		
		// Sideways unit vector: leftCorner lies along it and rightCorner against it, each
		// trackWidth / 2 from the pivot.
		Vector3 right = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 leftCorner = point + right * trackWidth / 2;
		Vector3 rightCorner = point - right * trackWidth / 2;
		
		// Center of the center tube, 0.1367 (getCenterPointOffsetY) along the normal from the
		// pivot.
		Vector3 rightCenter = point + normal * getCenterPointOffsetY();
		centerTubeExtruder.extrude(rightCenter, tangentPoint, normal);
		leftTubeExtruder.extrude(leftCorner, tangentPoint, normal);
		rightTubeExtruder.extrude(rightCorner, tangentPoint, normal);

		collisionMeshExtruder.extrude(point, tangentPoint, normal);
		
		// The chain lift sits beyond the tube along -normal, at the tube radius plus half the
		// chain height, so it meets the tube's surface.
		if(liftExtruder != null)
	        liftExtruder.extrude(rightCenter - normal * (centerTubeRadius + chainLiftHeight / 2), tangentPoint, normal);


		if(trackSegment.isLifthill){
            // Reference point on the tube surface. The walkway planes are centered 0.924345 to
            // each side; with half of walkwayWidth being 0.517765, their inner edge lands at
            // 0.40658, which is walkwayDistance. The inner beams at 0.39131 (0.40658 - 0.01527)
            // and the outer beams at 1.4573799 (1.44211 + 0.01527) sit just outside both walkway
            // edges.
            Vector3 topMid = rightCenter + normal * centerTubeRadius;
            leftWalkwayExtruder.extrude(topMid + right * 0.924345f, tangentPoint, normal);
            // Each beam is shifted by half its height along -normal, so one face lies at walkway
            // level.
            leftWalkwayBeamInnerExtruder.extrude(topMid + right * 0.39131f - normal *  walkwayBeamHeight/2, tangentPoint, normal);
			leftWalkwayBeamOuterExtruder.extrude(topMid + right * 1.4573799f - normal * walkwayBeamHeight/2, tangentPoint, normal);
            // Handrail center: 0.159515 minus half of handrailHeight (0.106185) equals
            // walkwayBeamHeight. A plane centered here therefore runs from the outer beam's far
            // face out to 0.2657, which is where the top triangle goes.
            Vector3 newTMid = topMid + right * 1.4573799f - normal* 0.159515f;
            // The handrail plane gets right where the walkway plane gets normal, so the two planes
            // are turned at right angles to each other.
            leftHandrailExtruder.extrude(newTMid, tangentPoint, right);
            leftHandrailTopExtruder.extrude(newTMid - normal * handrailHeight/2, tangentPoint, normal);
            
            rightWalkwayExtruder.extrude(topMid - right * 0.924345f, tangentPoint, normal);
            rightWalkwayBeamInnerExtruder.extrude(topMid - right * 0.39131f - normal *  walkwayBeamHeight/2, tangentPoint, normal);
			rightWalkwayBeamOuterExtruder.extrude(topMid - right * 1.4573799f - normal * walkwayBeamHeight/2, tangentPoint, normal);
            newTMid = topMid - right * 1.4573799f - normal* 0.159515f;
            rightHandrailExtruder.extrude(newTMid, tangentPoint, right);
            rightHandrailTopExtruder.extrude(newTMid - normal * handrailHeight/2, tangentPoint, normal);
		}
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
        if(trackSegment.isLifthill){
			float beamSpacing = 1;
            // Gives about one beam per unit of length. A length of 3.4 rounds to 3 beams spaced
            // 1.1333 apart, at 1.133, 2.267 and 3.4: the first is one spacing in from the start
            // and the last is at the end.
            int numCrossBeam  = Mathf.RoundToInt(trackSegment.getLength()/beamSpacing);
            float distancePerCrossBeam = trackSegment.getLength() / numCrossBeam;
            float distTraveled = distancePerCrossBeam;
            while( distTraveled <= trackSegment.getLength()){
                float segT = trackSegment.getTForDistance(distTraveled);
                distTraveled += distancePerCrossBeam;
                Vector3 normal = trackSegment.getNormal(segT);
                Vector3 point = getTrackPivot(trackSegment.getPoint(segT), normal);
                Vector3 tangentPoint = trackSegment.getTangentPoint(segT);
                
                // The beam origin is 0.001 past the tube surface along the normal, aligned with
                // the tangent and with -normal as its up direction.
                Vector3 rightCenter = point + normal * (getCenterPointOffsetY() + centerTubeRadius + 0.001f);
                GameObject beam = (GameObject) Instantiate(liftBeamGO, rightCenter, Quaternion.LookRotation(tangentPoint, - normal));
                beam.transform.parent = putMeshOnGO.transform;
            }
            // The walkway planes get their own child object because they use walkwayMaterial,
            // while getMesh carries only the material set in prepare.
            GameObject walkwayGameObject = new GameObject("Walkway");
            MeshRenderer walkwayRenderer = walkwayGameObject.AddComponent<MeshRenderer>();
            walkwayRenderer.sharedMaterial = walkwayMaterial;
            MeshFilter walkwayFilter = walkwayGameObject.AddComponent<MeshFilter>();
            // Vertices are baked into putMeshOnGO's local space, so the child's local position and
            // rotation are reset below to keep them in place.
            walkwayFilter.mesh = MeshCombiner.start().add(new Extruder[]{leftWalkwayExtruder, rightWalkwayExtruder, leftHandrailExtruder, rightHandrailExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
            walkwayGameObject.transform.parent = putMeshOnGO.transform;
            walkwayGameObject.transform.localPosition = Vector3.zero;
            walkwayGameObject.transform.localRotation = Quaternion.identity;
        }
    }

    protected override GameObject getCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber){
	    // Beam numbers 0, 4, 8 and so on use crossBeamVariationGO; the rest fall back to the base
	    // choice.
	    if (beamNumber%4 == 0) 
            return crossBeamVariationGO;
	    return base.getCrossBeamVariation(trackSegment,beamNumber);
    }


    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}
	
	public override Extruder getBuildVolumeMeshExtruder() 
	{
		return buildVolumeMeshExtruder;
	}

    public override Mesh getMesh(GameObject putMeshOnGO) {
        // The walkway and handrail planes are excluded here because afterExtrusion bakes them
        // separately.
        if(trackSegment.isLifthill)
        return MeshCombiner.start().add(new Extruder[] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder, leftWalkwayBeamInnerExtruder, leftWalkwayBeamOuterExtruder,
            rightWalkwayBeamInnerExtruder, rightWalkwayBeamOuterExtruder, leftHandrailTopExtruder, rightHandrailTopExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
        return MeshCombiner.start().add(new Extruder[] { centerTubeExtruder, leftTubeExtruder, rightTubeExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
    }
    
	public override float getCenterPointOffsetY()
	{
		return 0.1367f;
	}

    public override float trackOffsetY()
	{
		return 0.60723996f;
	}
    

    public override float getTunnelOffsetY()
	{
		return 0.23f;
	}

	public override float getTunnelWidth()
	{
		return buildVolumeWidthLift;
	}

	public override float getTunnelHeight()
	{
		return 1;
	}

    protected override float railHalfHeight() {
        return sideTubesRadius;
    }
}
