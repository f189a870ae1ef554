/*
 * Builds an inverted dark-ride track. prepare creates a centre tube, two side tubes, a flat wheel
 * ribbon, two flat power-line strips, a collision box and a build-volume box. Each sampleAt call
 * extrudes them one cross-section further at parameter t, around the pivot. The renderer gets two
 * materials, and getMesh emits two submeshes in the same order, so the power lines draw with
 * powerLineMaterial and everything else with material. getInverted returns -1, which puts the
 * chain lift on the positive-normal side of the centre tube and flips its up vector.
 */
using UnityEngine;

public class InvertedDarkRideMeshGenerator : MeshGenerator {

    private TubeExtruder            centerTubeExtruder;
    private TubeExtruder            leftTubeExtruder;
    private TubeExtruder            rightTubeExtruder;
    private BoxExtruder             wheelRibbonExtruder;
	private PlaneExtruder           leftPowerLineExtruder;
	private PlaneExtruder           rightPowerLineExtruder;
    private BoxExtruder             collisionMeshExtruder;

	/// <summary>
	/// Second renderer material. It only reaches the power-line strips because they form submesh 1
	/// in getMesh.
	/// </summary>
	public Material powerLineMaterial;

    private const float             sideTubesRadius     = 0.03421f;
    private const int               sideTubesVertCount  = 6;
    private const float             centerTubeRadius    = 0.03421f;
    private const int               centerTubeVertCount = 6;
    private const float             wheelRibbonWidth    = 0.18492f;
    private const float             wheelRibbonHeight   = 0.02559f;
    private const float             wheelRibbonOffsetY  = 0.00842f;
    private const float             powerLineWidth      = 0.03315f;
    private const float             powerLineOffsetY    = -0.2696f;
	private const float             powerLineOffsetSide = 0.11368f;
    private const float             buildVolumeWidth    = 0.95f;
    private const float             buildVolumeHeight   = -1.5f;
    private const float             liftOffset = 0.02121f;

    public InvertedDarkRideMeshGenerator() {

    }

    protected override void Initialize() {
        base.Initialize();

        // Side tube centres are 0.47472 apart, which puts each one 0.23736 from the pivot.
        trackWidth = 0.47472f;

        crossBeamSpacing = 0.33333333f;
        bendCrossBeamsToTrackShape = true;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);

		// Order matters here. Index 0 pairs with the first add group in getMesh and index 1 with
		// the power-line group, so reordering either side swaps the materials.
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[]{material, powerLineMaterial};

        centerTubeExtruder = new TubeExtruder(centerTubeRadius, centerTubeVertCount);
        centerTubeExtruder.setUV(15, 14);
        leftTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        leftTubeExtruder.setUV(15, 14);
        rightTubeExtruder = new TubeExtruder(sideTubesRadius, sideTubesVertCount);
        rightTubeExtruder.setUV(15, 14);
        wheelRibbonExtruder = new BoxExtruder(wheelRibbonWidth, wheelRibbonHeight);
        wheelRibbonExtruder.setUV(14, 14);
        leftPowerLineExtruder = new PlaneExtruder(powerLineWidth, true);
        leftPowerLineExtruder.setUVRange(0f, 1f, 1f, 1f);
        rightPowerLineExtruder = new PlaneExtruder(powerLineWidth, true);
        rightPowerLineExtruder.setUVRange(0f, 1f, 1f, 1f);
        // The collision box height of 0.03421 equals the side tube radius.
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.03421f);

        buildVolumeMeshExtruder = new BoxExtruder(buildVolumeWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        setModelExtruders(new Extruder[]{
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder,
            wheelRibbonExtruder,
            leftPowerLineExtruder,
            rightPowerLineExtruder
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

        // getCenterPointOffsetY is -0.33222, so the centre tube lies that far along the negative
        // normal from the pivot.
        Vector3 centerPoint = pivot + normal * getCenterPointOffsetY();

        centerTubeExtruder.extrude(centerPoint, tangent, normal);
        leftTubeExtruder.extrude(trackPointLeft, tangent, normal);
        rightTubeExtruder.extrude(trackPointRight, tangent, normal);
        collisionMeshExtruder.extrude(pivot, tangent, normal);

        // The ribbon sits 0.00842 along the normal from the pivot.
        wheelRibbonExtruder.extrude(pivot + normal * wheelRibbonOffsetY, tangent, normal);

        // Each power line sits 0.2696 along the negative normal, between the pivot and the centre
        // tube. It is 0.11368 to either side along the binormal, with the left strip on the
        // positive side.
        leftPowerLineExtruder.extrude(pivot + normal * powerLineOffsetY + binormal * powerLineOffsetSide, tangent, normal);
        rightPowerLineExtruder.extrude(pivot + normal * powerLineOffsetY - binormal * powerLineOffsetSide, tangent, normal);

        if(liftExtruder != null) {
            // With getInverted() = -1, this becomes centerPoint + normal * (0.02121 +
            // chainLiftHeight / 2), with the flipped normal as the lift's up vector.
            liftExtruder.extrude(centerPoint - normal * (liftOffset + chainLiftHeight / 2f) * getInverted(), tangent, normal * getInverted());
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        // Two add calls give two submeshes: tubes and ribbon as submesh 0, power lines as submesh
        // 1.
        return MeshCombiner.start().add(new Extruder[]{centerTubeExtruder, leftTubeExtruder, rightTubeExtruder, wheelRibbonExtruder}).
            add(new Extruder[]{leftPowerLineExtruder, rightPowerLineExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    public override float getCenterPointOffsetY() {
        return -0.33222f;
    }

    /// <summary>
    /// Returns zero, so the cross-beam offset adds nothing.
    /// </summary>
    public override float getCrossBeamOffsetY() {
        return 0;
    }

    public override float trackOffsetY() {
        return 1.3f;
    }

    protected override float getBuildVolumeOffsetY() {
        return 0.4f;
    }

    public override float getTunnelOffsetY() {
        return 0.4f;
    }

    public override float getTunnelWidth() {
        return 1.0f;
    }

    public override float getTunnelHeight() {
        return 1.5f;
    }

    protected override float railHalfHeight() {
        return sideTubesRadius;
    }

    public override int getInverted() {
        return -1;
    }
}
