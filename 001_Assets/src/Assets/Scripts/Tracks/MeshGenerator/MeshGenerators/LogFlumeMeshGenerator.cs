/*
 * Builds a log flume trough. prepare creates open outer and inner trough profiles, a water plane,
 * a cut-terrain plane, a conveyor-belt lift, a collision box and a build-volume box. Each sampleAt
 * call extrudes them one cross-section further at parameter t. afterExtrusion then turns the water
 * and cut-terrain samples into their own child objects with separate materials, and adds friction
 * wheels on stations. getMesh combines only the two trough profiles. Water is sampled only off
 * lift hills and stations, so those segments get no Water child.
 */
using UnityEngine;

public class LogFlumeMeshGenerator : MeshGenerator {

    [SerializeField]
    Material        waterMaterial;
    [SerializeField]
    Material        cutTerrainMaterial;

    ShapeExtruder   outerTubeExtruder;
    ShapeExtruder   innerTubeExtruder;
    PlaneExtruder   waterExtruder;
    PlaneExtruder   cutTerrainExtruder;
    BoxExtruder     collisionMeshExtruder;

    const float     buildVolumeHeight = 0.7f;

    public LogFlumeMeshGenerator() {
        
    }

    protected override void Initialize () {
        base.Initialize();

        // Sets a 0.4824 track width, which the water, cut-terrain, lift, collision and
        // build-volume extruders below all take.
        liftFrictionWheelSpacing = 0.08f;
        crossBeamSpacing = 1.0f;
        trackWidth = 0.4824f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        outerTubeExtruder = new ShapeExtruder();
        // Outer wall profile, 0.56152 across at its lip (x = ±0.28076). It reaches down to y =
        // -0.21365, the same depth returned by getCenterPointOffsetY and trackOffsetY.
        outerTubeExtruder.setShape(new Vector3[]{
            new Vector3(0.24795f, 0.07111f, 0),
            new Vector3(0.28076f, 0.06905f, 0),
            new Vector3(0.24199f, -0.18817f, 0),
            new Vector3(0.21003f, -0.21365f, 0),
            new Vector3(-0.21003f, -0.21365f, 0),
            new Vector3(-0.24199f, -0.18817f, 0),
            new Vector3(-0.28076f, 0.06905f, 0),
            new Vector3(-0.24795f, 0.07111f, 0)
        }, true);
        // Left open so the profile stays a U with no face across the top.
        outerTubeExtruder.connectLastVertexToFirst = false;
        outerTubeExtruder.setUV(15, 14);

        innerTubeExtruder = new ShapeExtruder();
        // The inner wall starts and ends at (±0.24795, 0.07111), which are the outer profile's end
        // points, so the inner and outer walls meet at the rim.
        innerTubeExtruder.setShape(new Vector3[]{
            new Vector3(-0.24795f, 0.07111f, 0),
            new Vector3(-0.21339f, -0.15817f, 0),
            new Vector3(-0.18143f, -0.18365f, 0),
            new Vector3(0.18143f, -0.18365f, 0),
            new Vector3(0.21339f, -0.15817f, 0),
            new Vector3(0.24795f, 0.07111f, 0)
        }, true);
        innerTubeExtruder.connectLastVertexToFirst = false;
        innerTubeExtruder.setUV(14, 14);

        waterExtruder = new PlaneExtruder(trackWidth, true);
        // The UV range takes the segment length, so it differs from one segment to the next.
        waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(), 1f);

        cutTerrainExtruder = new PlaneExtruder(trackWidth, true);
        cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(), 1f);

        // Assigns a conveyor belt 0.6 of the track width, which is 0.28944 wide.
        liftExtruder = new ConveyorBeltExtruder(trackWidth * 0.6f);

        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);

        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new Extruder[]{
            outerTubeExtruder,
            innerTubeExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt (trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        
        Vector3 liftPivot = pivot;

        outerTubeExtruder.extrude(liftPivot, tangent, normal);
        innerTubeExtruder.extrude(liftPivot, tangent, normal);
        collisionMeshExtruder.extrude(pivot, tangent, normal);

        if(liftExtruder != null) {
            // The belt runs 0.04 along the negative normal from the pivot.
            liftExtruder.extrude(liftPivot - normal * 0.04f, tangent, normal);
        }
        
        // Lift hills and stations get no water samples. When none are taken, afterExtrusion
        // creates no Water object.
        if(!trackSegment.isLifthill && !(trackSegment is Station)) {
            waterExtruder.extrude(liftPivot, tangent, normal);
        }

        // Unlike water, cut terrain is extruded on every sample. It follows the trough 0.05 along
        // the negative normal, the value of getTunnelSampleOffsetY.
        cutTerrainExtruder.extrude(liftPivot + normal * getTunnelSampleOffsetY(), tangent, normal);
    }

    public override void afterExtrusion (TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion (trackSegment, putMeshOnGO);

        // Only stations get friction wheels, and they are added after the trough has been
        // extruded.
        if(trackSegment is Station) {
            addLiftFrictionWheels(trackSegment, putMeshOnGO);
        }

        // The water mesh becomes a child object with its own material, not a submesh of the
        // trough. The child has zero local position and identity rotation, so the mesh's local
        // coordinates line up.
        if(waterExtruder.vertices.Count > 0) {
            Mesh waterMesh = waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(waterMesh);
            
            GameObject waterGO = new GameObject("Water");
            waterGO.transform.parent = putMeshOnGO.transform;
            waterGO.transform.localPosition = Vector3.zero;
            waterGO.transform.localRotation = Quaternion.identity;
            
            MeshRenderer meshRenderer = waterGO.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = waterMaterial;
            
            // Reads the renderer's current block before setting _FlowSpeed, so other values
            // already in it are kept. The speed is targetVelocity * 0.2777778 / 3. For example, a
            // velocity of 36 gives 10 / 3 ≈ 3.33.
            MaterialPropertyBlock props = new MaterialPropertyBlock();
            meshRenderer.GetPropertyBlock(props);
            props.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333333f);
            meshRenderer.SetPropertyBlock(props);
            
            MeshFilter waterFilter = waterGO.AddComponent<MeshFilter>();
            waterFilter.mesh = waterMesh;
        }

        if(cutTerrainExtruder.vertices.Count > 0) {
            Mesh cutTerrainMesh = cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            // Both the water and cut-terrain meshes are handed to the segment through
            // addGeneratedMesh, alongside being assigned to their filters.
            trackSegment.addGeneratedMesh(cutTerrainMesh);

            GameObject cutTerrainGO = new GameObject("CutTerrain");
            cutTerrainGO.transform.parent = putMeshOnGO.transform;
            cutTerrainGO.transform.localPosition = Vector3.zero;
            cutTerrainGO.transform.localRotation = Quaternion.identity;
            cutTerrainGO.layer = 25;

            MeshRenderer meshRenderer = cutTerrainGO.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = cutTerrainMaterial;

            MeshFilter waterFilter = cutTerrainGO.AddComponent<MeshFilter>();
            waterFilter.mesh = cutTerrainMesh;
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        // Only the two trough walls go into the main mesh. Water and cut terrain live on their own
        // child objects.
        return MeshCombiner.start().add(new Extruder[]{outerTubeExtruder, innerTubeExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    protected override bool useFrictionWheels() {
        return true;
    }

    public override float getCenterPointOffsetY() {
        return 0.21365f;
    }
    public override float getCrossBeamOffsetY() {
        return 0;
    }
    public override float trackOffsetY() {
        return 0.21365f;
    }

    public override float getTunnelOffsetY() {
        return 0.21f;
    }

    /// <summary>
    /// sampleAt uses this to place the cut-terrain plane below the pivot.
    /// </summary>
    public override float getTunnelSampleOffsetY() {
        return -0.05f;
    }

    public override float getTunnelWidth() {
        return 0.58f;
    }

    public override float getTunnelHeight() {
        return 0.85f;
    }

    protected override float railHalfHeight() {
        return 0;
    }
}
