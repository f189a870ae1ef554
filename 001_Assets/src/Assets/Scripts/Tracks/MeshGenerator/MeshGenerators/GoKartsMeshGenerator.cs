/*
 * Builds the go-kart track model. prepare creates a flat road plane, two box bumpers, a thin
 * collision box and a closed build-volume box. Each sampleAt call then extrudes them one
 * cross-section further along the segment at parameter t. getMesh and getCollisionMesh turn the
 * collected samples into meshes in the target object's local space. The extruders only exist after
 * prepare, so prepare must run before sampleAt and the mesh getters.
 */
using UnityEngine;

public class GoKartsMeshGenerator : MeshGenerator {

    PlaneExtruder roadExtruder;
    PlaneExtruder edgeExtruder;
    BoxExtruder rightBumperExtruder;
    BoxExtruder leftBumperExtruder;
    BoxExtruder collisionMeshExtruder;

    const float sideTubesRadius = 0.01272f;
    const float buildVolumeHeight = 0.65f;
    const float bumperWidth = 0.05f;
    const float bumperHeight = 0.1f;

    Vector3 previousTangent;

    public GoKartsMeshGenerator() {

    }

    /// <summary>
    /// Runs the base setup first, then overrides the track width to 0.95 and the cross-beam spacing
    /// to one sixth.
    /// </summary>
    protected override void Initialize() {
        base.Initialize();

        trackWidth = 0.95f;
        crossBeamSpacing = 1f / 6f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO) {
        base.prepare(trackSegment, putMeshOnGO);
        
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;

        // The road plane is 1 unit wide, wider than the 0.95 track width, so the bumpers placed in
        // sampleAt sit at its outer edges.
        roadExtruder = new PlaneExtruder(1f, true);
        roadExtruder.setUVRange(0.01f, 0.865f, 1f, 1f);
        rightBumperExtruder = new BoxExtruder(bumperWidth, bumperHeight);
        rightBumperExtruder.setUVRange(0.9f, 0.95f, 1f, 1f);
        leftBumperExtruder = new BoxExtruder(bumperWidth, bumperHeight);
        leftBumperExtruder.setUVRange(0.9f, 0.95f, 1f, 1f);
        // Collision uses a flat box as wide as the track and only sideTubesRadius (0.01272) tall.
        collisionMeshExtruder = new BoxExtruder(trackWidth, sideTubesRadius);

        buildVolumeMeshExtruder = new BoxExtruder(trackWidth, buildVolumeHeight);
        buildVolumeMeshExtruder.closeEnds = true;

        previousTangent = trackSegment.getTangentPoint(0);

        setModelExtruders(new Extruder[]{
            roadExtruder,
            rightBumperExtruder,
            leftBumperExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t) {
        base.sampleAt(trackSegment, t);
		
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 binormal = Vector3.Cross(normal, tangent).normalized;

        Vector3 centerPoint = pivot + normal * getCenterPointOffsetY();

        roadExtruder.extrude(pivot, tangent, normal);
        // Stations get road only. Each bumper centre sits 0.5 - 0.05/2 = 0.475 from the pivot
        // along the binormal, so its outer face meets the 0.5 half-width of the 1-unit road. The
        // right bumper goes on the negative binormal side.
        if(!(trackSegment is Station)) {
            rightBumperExtruder.extrude(pivot - binormal * (0.5f - bumperWidth/2f), tangent, normal);
            leftBumperExtruder.extrude(pivot + binormal * (0.5f - bumperWidth/2f), tangent, normal);
        }
        collisionMeshExtruder.extrude(pivot, tangent, normal);

        if(liftExtruder != null) {
            liftExtruder.extrude(centerPoint, tangent, normal);
        }

        previousTangent = tangent;
    }

    public override Mesh getMesh(GameObject putMeshOnGO) {
        // Road and both bumpers are added in one call, so they form a single submesh drawn with
        // the one material set in prepare.
        return MeshCombiner.start().add(new Extruder[]{roadExtruder, rightBumperExtruder, leftBumperExtruder}).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO) {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder() {
        return buildVolumeMeshExtruder;
    }

    /// <summary>
    /// Reuses the 0.05 bumper width as the support offset.
    /// </summary>
    public override float getSupportOffsetY(){
        return bumperWidth;
    }

    public override float trackOffsetY() {
        return 0.035f;
    }
    public override float getTunnelOffsetY() {
        return 0.025f;
    }

    public override float getTunnelWidth() {
        return 1.0f;
    }

    public override float getTunnelHeight() {
        return 0.6f;
    }

    protected override float railHalfHeight() {
        return 0f;
    }
}
