/*
 * Builds an inverted coaster track that hangs from its pivot. prepare sets up a closed eight-point
 * centre spine, two six-sided side tubes, a thin collision box and a build-volume box. Each
 * sampleAt call extrudes them one cross-section further at parameter t. getInverted returns -1,
 * and sampleAt uses it to move the chain lift to the positive-normal side of the spine and to flip
 * its up vector. getCrossBeamVariation swaps in a custom beam object on every fourth beam.
 */
using UnityEngine;

public class InvertedCoasterMeshGenerator : MeshGenerator {

    public GameObject crossBeamVariationGO;

    ShapeExtruder                   centerTubeExtruder;
    private TubeExtruder            leftTubeExtruder;
    private TubeExtruder            rightTubeExtruder;
    private BoxExtruder             collisionMeshExtruder;

    private const float             sideTubesRadius     = 0.02665f;
    private const int               sideTubesVertCount  = 6;
    private const float             buildVolumeWidth    = 0.95f;
    private const float             buildVolumeHeight   = -1.2f;
    private const float             liftOffset          = 0.093845f;

    public InvertedCoasterMeshGenerator() {

    }

    protected override void Initialize() {
        base.Initialize();

        // This is the distance between the two side tube centres, so sampleAt puts each tube
        // 0.22617 from the pivot.
        trackWidth = 0.45234f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);

        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        centerTubeExtruder = new ShapeExtruder();
        // Closed eight-point spine profile in the cross-section plane (z = 0). It is a box about
        // 0.188 wide and 0.188 tall with its corners cut off.
        centerTubeExtruder.setShape(new Vector3[]{
          new Vector3(-0.09067f, 0.08286f, 0f),
          new Vector3(-0.08429f, 0.08924f, 0f),
          new Vector3(0.09064f, 0.08924f, 0f),
          new Vector3(0.09702f, 0.08286f, 0f),
          new Vector3(0.09702f, -0.09207f, 0f),
          new Vector3(0.09064f, -0.09845f, 0f),
          new Vector3(-0.08429f, -0.09845f, 0f),
          new Vector3(-0.09067f, -0.09207f, 0f)
        }, true);
        centerTubeExtruder.setUV(15, 14);

        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        collisionMeshExtruder = new BoxExtruder(trackWidth, sideTubesRadius);

        // The build volume uses its own 0.95 width rather than trackWidth, with a negative height
        // of -1.2.
        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new Extruder[]{
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder
        });
    }


    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
        
        Vector3 trackPointLeft = pivot + binormal * trackWidth / 2f;
        Vector3 trackPointRight = pivot - binormal * trackWidth / 2f;

        // getCenterPointOffsetY is -0.13674, so the spine centre lies that far along the negative
        // normal from the pivot.
        Vector3 centerPoint = pivot + normal * getCenterPointOffsetY();

        centerTubeExtruder.extrude(centerPoint, tangent, normal);
        leftTubeExtruder.extrude(trackPointLeft, tangent, normal);
        rightTubeExtruder.extrude(trackPointRight, tangent, normal);
        collisionMeshExtruder.extrude(pivot, tangent, normal);

        // With getInverted() = -1, the lift goes to centerPoint + normal * (0.093845 +
        // chainLiftHeight / 2) and gets the flipped normal as its up vector.
        if(liftExtruder != null) {
            liftExtruder.extrude(centerPoint - normal * (liftOffset + chainLiftHeight / 2f) * getInverted(), tangent, normal * getInverted());
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    protected override GameObject getCrossBeamVariation(TrackSegment4 trackSegment, int beamNumber) {
        // Beams 0, 4, 8 and so on use crossBeamVariationGO. Every other beam number falls back to
        // the base choice.
        if(beamNumber % 4 == 0) {
            return crossBeamVariationGO;
        }
        return base.getCrossBeamVariation(trackSegment, beamNumber);
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        // All three tubes are added in one call, so they form a single submesh for the one
        // material set in prepare.
        return MeshCombiner.start().add(new Extruder[]{centerTubeExtruder, leftTubeExtruder, rightTubeExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return -0.13674f;
    }

    public override float trackOffsetY() {
        return 1.15f;
    }

    protected override float getBuildVolumeOffsetY() {
        return 0.22f;
    }

    public override float getTunnelOffsetY() {
        return 0.22f;
    }

    public override float getTunnelWidth() {
        return 1.0f;
    }

    public override float getTunnelHeight() {
        return 1.2f;
    }

    /// <summary>
    /// Rail half height equals the side tube radius, 0.02665.
    /// </summary>
    protected override float railHalfHeight() {
        return sideTubesRadius;
    }

    public override int getInverted() {
        return -1;
    }
}
