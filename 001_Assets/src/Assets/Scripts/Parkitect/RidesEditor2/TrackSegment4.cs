/*
 * Represents one piece of a ride track as a chain of cubic Bézier curves held in the object's
 * local space, and answers position, tangent, rolled normal and arc-length queries over a
 * parameter t from 0 to 1. Setup runs in order: curves are added, initiateFromPreviousSegment
 * carries roll, heading and start binormal over from the segment before, calculateLength fills the
 * arc-length and normal tables that later queries read, and Initialize builds the meshes, build
 * volume and mouse collider through the ride's mesh generator. A cached footprint of grid tiles
 * under the rails and track feeds build checks, support height limits and ground-decorator
 * removal. A bitmask of special flags drives lift hills, block sections and the per-segment
 * settings windows. Subclasses supply the initiate step and may override the virtual speed, size,
 * price and support hooks.
 */
using Parkitect.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SerializedRotation]
[SerializedPosition]
public abstract class TrackSegment4 : BuildableObject, IExtractDebugInfo, ITerraformListener, IWaterChangedListener {
    /// <summary>
    /// Set to true only at the end of initiateFromPreviousSegment.
    /// </summary>
    [NonSerialized]
    public bool isInitiated;

    // subsegment data
    [NonSerialized, Serialized]
    public int size = 1;

    /// <summary>
    /// Accumulated roll in degrees. initiateFromPreviousSegment sets it to the previous segment's
    /// total plus deltaRotation and getAdditionalRotation, and the end of calculateLength reads it
    /// to decide whether the last normal is snapped.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float totalRotation = 0f;

    /// <summary>
    /// Roll in degrees added across this segment alone. getNormal eases in this amount along t, and
    /// a magnitude of 360 or more forces a halved first step when mesh sample points are chosen.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float deltaRotation = 0f;

    /// <summary>
    /// Curves in this object's local space, stored by addCurve. curveIndex splits the segment's t
    /// evenly between them, whatever their individual lengths.
    /// </summary>
    [NonSerialized, Serialized]
    public List<CubicBezier> curves = new List<CubicBezier>();

    /// <summary>
    /// Meshes owned by this segment, collected from generateMesh and addGeneratedMesh, and
    /// destroyed in OnDestroy.
    /// </summary>
    private List<Mesh> generatedMeshes = new List<Mesh>();

    /// <summary>
    /// Listed by getDebugInfo as pairs of t and vertG.
    /// </summary>
    [NonSerialized]
    public List<TrackedRide.DataPoint> statsDataPoints = new List<TrackedRide.DataPoint>();

    //gets calculated once during initialization
    [NonSerialized, Serialized]
    protected float directionAngle;

    /// <summary>
    /// Binormal at t = 0 in local space, set by initiateFromPreviousSegment or
    /// upgradeSavegameRecalculateBinormal. calculateLength starts its normal propagation from it,
    /// so it must be set before that runs.
    /// </summary>
    [Serialized]
    private Vector3 startBinormal;

    // speical handling
    [Serialized, DontSerializeIfValue(0)]
    private int specials;

    /// <summary>
    /// Each value is one bit, so several specials fit in the single specials integer, which
    /// hasSpecial and setSpecial read and write bit by bit.
    /// </summary>
    [Flags]
    public enum SpecialFlags {
        LIFTHILL = 1 << 0,
        CHANGE_CAR_ROTATION = 1 << 1,
        CHANGE_TRAIN_TARGET_VELOCITY = 1 << 2,
        TOGGLE_SPINNING = 1 << 3
    }

    /// <summary>
    /// A lift hill makes getAcceleration return the ride's lift speed and, depending on the
    /// operation mode, makes the segment a block or spawn segment.
    /// </summary>
    public bool isLifthill {
        get { return hasSpecial(SpecialFlags.LIFTHILL); }
        set { setSpecial(SpecialFlags.LIFTHILL, value); }
    }

    public bool isChangeCarRotation {
        get { return hasSpecial(SpecialFlags.CHANGE_CAR_ROTATION); }
        set { setSpecial(SpecialFlags.CHANGE_CAR_ROTATION, value); }
    }

    public bool isToggleSpinning {
        get { return hasSpecial(SpecialFlags.TOGGLE_SPINNING); }
        set { setSpecial(SpecialFlags.TOGGLE_SPINNING, value); }
    }

    public bool isChangeTrainTargetVelocity {
        get { return hasSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY); }
        set { setSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY, value); }
    }

    /// <summary>
    /// Written by applySettingsFromUI from the car rotation window and read back by
    /// loadSettingsToUI.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0)]
    public int specialValueCarRotationAngle;

    /// <summary>
    /// Stored as the window delivers it. It is clamped to the ride's per-segment range only when it
    /// is loaded into the settings window.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0)]
    public float specialValueTrainTargetVelocity;

    [NonSerialized]
    public float undergroundLength;

    // cached data
    private CrossedTiles crossedTiles;

    // properties of the Track Segment
    [NonSerialized]
    public bool isHeadChopper;

    [NonSerialized]
    public float airtime;

    private Vector3 previousTangent;

    /// <summary>
    /// Raw flags behind the two connection properties. They are ignored while the track is closed.
    /// </summary>
    private bool __isConnectedToNextSegment;

    private bool __isConnectedToPreviousSegment;

    public delegate void OnCarEntersHandler(Train train, int carNumber);

    public delegate void OnCarLeavesHandler(Train train, int carNumber);

    /// <summary>
    /// Raised through onCarEnters and onCarLeaves with the train and the car's number.
    /// </summary>
    public event OnCarEntersHandler OnCarEnters;

    public event OnCarLeavesHandler OnCarLeaves;

    /// <summary>
    /// Assigned only through setTrack. Most methods dereference it and its TrackedRide directly,
    /// and Initialize kills any segment that reaches it without them.
    /// </summary>
    public Track4 track { get; private set; }

    public bool dontRenderTunnels { get; set; }

    /// <summary>
    /// On a closed track every segment reports both ends as connected, whatever is stored;
    /// otherwise the stored flag is returned.
    /// </summary>
    public bool isConnectedToNextSegment {
        get {
            if (track.isClosedTrack) {
                return true;
            }
            return __isConnectedToNextSegment;
        }
        set { __isConnectedToNextSegment = value; }
    }

    public bool isConnectedToPreviousSegment {
        get {
            if (track.isClosedTrack) {
                return true;
            }
            return __isConnectedToPreviousSegment;
        }
        set { __isConnectedToPreviousSegment = value; }
    }

    protected TrackSegment4() {
    }

    /// <summary>
    /// Ensures a CustomColors component exists before applyCustomColors or the deserialization
    /// colour handler use customColors; an existing component is reused.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        this.customColors = base.gameObject.GetComponent<CustomColors>();
        if (this.customColors == null)
            this.customColors = base.gameObject.AddComponent<CustomColors>();
    }

    /// <summary>
    /// Delegates to the owning track; a segment that is not yet attached returns null.
    /// </summary>
    public override SerializedMonoBehaviour getRootObject() {
        if (track == null)
            return null;
        return track.getRootObject();
    }

    /* Support methods */
    public void addCurve(CubicBezier curve) {
        // The first curve moves the object to that curve's start, so the segment's local origin
        // sits at its first p0. Every curve, the first included, is then converted into that local
        // space before it is stored.
        if (curves.Count <= 0) {
            // ensure that the position of this gameobject is initialized
            this.transform.position = curve.p0;
        }

        curve.inverseTransform(this.transform);
        curves.Add(curve);
    }

    /// <summary>
    /// Maps a segment-wide t to a curve index and rewrites t into that curve's own 0..1 range. With
    /// three curves, t = 0.5 gives step 1/3, index 1 and local t 0.5. t = 1 gives 3, which is
    /// clamped to index 2 with local t 1, so the end stays on the last curve.
    /// </summary>
    protected int curveIndex(ref float t) {
        float myt = t;
        float step = 1f / curves.Count;
        int index = Mathf.Min((int)(myt / step), curves.Count - 1);

        t = myt / step - index;

        return index;
    }

    /* interface methods */
    public Vector3 getPoint(float t, int lane = 0) {
        // Lane 0 is the centre line; lane n takes its sideways offset from the ride's
        // laneOffsets[n - 1].
        if (lane == 0) {
            int curveIndex = this.curveIndex(ref t);
            return transform.TransformPoint(curves[curveIndex].getPoint(t));
        } else {
            return this.getPointWithSideOffset(t, track.TrackedRide.laneOffsets[lane - 1]);
        }
    }

    /// <summary>
    /// Normal and tangent are read before curveIndex because curveIndex rewrites t in place. The
    /// side direction is normal cross tangent, so positive and negative offsets land on opposite
    /// sides. The point relies on the normal table, so it is only valid after calculateLength has
    /// filled normals.
    /// </summary>
    public Vector3 getPointWithSideOffset(float t, float sideOffset) {
        Vector3 normal = this.getNormal(t);
        Vector3 tangent = this.getTangentPoint(t);
        Vector3 sideDirection = Vector3.Cross(normal, tangent).normalized;

        int curveIndex = this.curveIndex(ref t);
        return transform.TransformPoint(curves[curveIndex].getPoint(t)) + sideDirection * sideOffset;
    }

    /// <summary>
    /// TransformDirection follows the object's rotation but ignores its position and scale.
    /// </summary>
    public Vector3 getTangentPoint(float t) {
        int curveIndex = this.curveIndex(ref t);
        return transform.TransformDirection(curves[curveIndex].getTangentPoint(t));
    }

    /// <summary>
    /// Number of intervals in the arc-length and normal tables; index i stands for t = i /
    /// lengthCount. Each segment's normals array is sized from this value when the segment is
    /// created.
    /// </summary>
    public static int lengthCount = 100;
    private Vector3[] normals = new Vector3[lengthCount + 1];

    /// <summary>
    /// Blends the two table normals around t linearly and returns the result in world space,
    /// without roll and without renormalizing. t = 0.257 gives index 25 and subT 0.7, so the result
    /// is normals[25] moved 70% toward normals[26]. t = 1 returns normals[100] directly.
    /// </summary>
    public virtual Vector3 getNormalPoint(float t) {
        int index = (int)(t * lengthCount);
        float subT = t * lengthCount - index;

        //get a point in between (or if not possible, simply stay at the beginning)
        if (index == lengthCount) {  // t == 1
            return transform.TransformDirection(normals[lengthCount]);
        }

        if (index + 1 >= normals.Length || index < 0) {
            Debug.LogError("Index out of range! Trying to get normal at point t=" + t + ", index=" + index + ", normals array length=" + normals.Length);
        }
        return transform.TransformDirection(normals[index] + (normals[index + 1] - normals[index]) * subT);
    }

    /// <summary>
    /// Adds this segment's own roll. The table normal is turned about the tangent by the angle
    /// Mathfx.Hermite gives between 0 and deltaRotation at t, then normalized. With deltaRotation 0
    /// the table normal is only normalized.
    /// </summary>
    public Vector3 getNormal(float t) {
        Vector3 normal = this.getNormalPoint(t);

        //smoothstep-based rotation
        if (deltaRotation != 0f) {
            Vector3 bitangent = this.getTangentPoint(t);
            normal = Quaternion.AngleAxis(Mathfx.Hermite(0f, deltaRotation, t), bitangent) * normal;
        }

        return normal.normalized;
    }

    /// <summary>
    /// Exit direction taken from the last curve's end handle, p3 minus p2, in world space.
    /// </summary>
    public Vector3 getDirection() {
        CubicBezier last = curves[curves.Count - 1];
        Vector3 direction = transform.TransformDirection(last.p3 - last.p2).normalized;
        return direction;
    }

    /// <summary>
    /// Flattens the exit direction onto the ground plane. Within about 11 degrees of straight up or
    /// down (|dot| &gt; 0.98) the flattened vector would be unstable, so forward is rotated by the
    /// stored world direction angle instead.
    /// </summary>
    public Vector3 getHorizontalDirection() {
        Vector3 direction = getDirection();
        if (Mathf.Abs(Vector3.Dot(Vector3.down, direction)) > 0.98f) {
            direction = Quaternion.AngleAxis(getWorldDirectionAngle(), Vector3.down) * Vector3.forward;
        }
        direction.y = 0;
        direction.Normalize();
        return direction;
    }

    /// <summary>
    /// Snaps the flat exit heading to the dominant world axis. (0.8, 0, 0.6) has z zeroed and
    /// becomes (1, 0, 0). An exact diagonal keeps z, because x must be strictly larger to win.
    /// </summary>
    public Vector3 getAxisDirection() {
        Vector3 horizontalDirection = getHorizontalDirection();
        if (Mathf.Abs(horizontalDirection.x) > Mathf.Abs(horizontalDirection.z)) {
            horizontalDirection.z = 0;
        }
        else {
            horizontalDirection.x = 0;
        }

        horizontalDirection.Normalize();
        return horizontalDirection;
    }

    /// <summary>
    /// Segments without a track or ride are killed and stop here. Newly built segments take a clone
    /// of the ride's track colours, while loaded ones keep their own. On non-preview segments of
    /// rides that remove ground decorators, a crossed tile loses its decorators when the track's
    /// minimum or maximum height there lies within 0.3 of the terrain's lowest or highest point.
    /// </summary>
    public override void Initialize() {
        if (this.track == null || this.track.TrackedRide == null) {
            Debug.LogWarning("TrackSegment (" + this.getDebugData() + ") doesn't belong to any track! Killing.");
            this.Kill();
            return;
        }

        this.generateMesh(this.track.TrackedRide.meshGenerator);

        if (!this.isDeserialized) {
            this.applyCustomColors((Color[]) track.TrackedRide.trackColors.Clone());
        }

        if (!this.isPreview && this.track.TrackedRide.removeGroundDecorators) {
            foreach (CrossedTileInfo crossedTileInfo in this.getCrossedTiles().crossedTilesInfo) {
                LandPatch landPatch = gameController.park.getTerrain(crossedTileInfo.getWorldX(), crossedTileInfo.getWorldZ());
                if (landPatch == null) continue;
                if (Mathf.Abs(crossedTileInfo.getMaxY() - landPatch.getHighestHeight()) < 0.3f
                    || Mathf.Abs(crossedTileInfo.getMaxY() - landPatch.getLowestHeight()) < 0.3f
                    || Mathf.Abs(crossedTileInfo.getMinY() - landPatch.getHighestHeight()) < 0.3f
                    || Mathf.Abs(crossedTileInfo.getMinY() - landPatch.getLowestHeight()) < 0.3f)
                    landPatch.removeGroundDecorators();
            }
        }

        base.Initialize();
    }

    /// <summary>
    /// Order matters: the generator is prepared, fed every adaptive sample point and closed with
    /// afterExtrusion before it is asked for the mesh, which is then tracked for OnDestroy. A zero
    /// length only logs a warning. Next, the build-volume extruder is brought into local space for
    /// a BoundingMesh on the build volume layer. Last, a child object gets a mouse collider from a
    /// separate collision mesh, which is destroyed right after setMesh and never tracked.
    /// </summary>
    public virtual void generateMesh(MeshGenerator meshGenerator) {
        if (this.getLength() <= 0) {
            Debug.LogWarning("Can't extrude this segment! Has a length of 0.");
        }

        meshGenerator.prepare(this, gameObject);
        foreach (float t in this.getMeshExtrusionSamplePoint()) {
            meshGenerator.sampleAt(this, t);
            meshGenerator.afterSamplingAt(this, t);
        }

        meshGenerator.afterExtrusion(this, gameObject);

        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        Mesh mesh = meshGenerator.getMesh(gameObject);
        this.generatedMeshes.Add(mesh);

        meshFilter.sharedMesh = mesh;
        meshGenerator.afterMeshGeneration(this, gameObject);

        Extruder collisionMeshExtruder = meshGenerator.getBuildVolumeMeshExtruder();
        collisionMeshExtruder.end();
        collisionMeshExtruder.transform(gameObject.transform.worldToLocalMatrix);
        BoundingMesh boundingMesh = gameObject.AddComponent<BoundingMesh>();
        boundingMesh.layers = BoundingVolume.Layers.Buildvolume;
        boundingMesh.setMesh(collisionMeshExtruder.vertices.ToArray(), collisionMeshExtruder.indizes.ToArray());

        GameObject colliderGo = new GameObject("BetweenTracksMouseCollider");
        colliderGo.transform.parent = gameObject.transform;
        colliderGo.transform.localPosition = Vector3.zero;
        colliderGo.transform.localRotation = Quaternion.identity;
        colliderGo.layer = 21;
        Mesh colliderMesh = meshGenerator.getCollisionMesh(gameObject);
        MouseCollider mouseCollider = colliderGo.AddComponent<MouseCollider>();
        mouseCollider.setMesh(colliderMesh);
        Destroy(colliderMesh);
    }

    /// <summary>
    /// Destroys the tunnel children and rebuilds tunnels from the same adaptive sample points as
    /// the track mesh. Unity's Destroy takes effect at the end of the frame, so the old tunnel
    /// objects still exist while the new ones are generated.
    /// </summary>
    private void regenerateTunnels() {
        TrackTunnel[] trackTunnels = this.GetComponentsInChildren<TrackTunnel>();
        foreach (TrackTunnel trackTunnel in trackTunnels) {
            Destroy(trackTunnel.gameObject);
        }
        this.track.TrackedRide.meshGenerator.tunnelMeshGenerator.prepare(this);
        foreach (float t in this.getMeshExtrusionSamplePoint()) {
            this.track.TrackedRide.meshGenerator.tunnelMeshGenerator.sampleAt(this, t);
        }
        this.track.TrackedRide.meshGenerator.tunnelMeshGenerator.afterMeshGeneration(this);
    }

    /// <summary>
    /// Lets outside generators hand over extra meshes so that OnDestroy frees them together with
    /// this segment.
    /// </summary>
    public void addGeneratedMesh(Mesh generatedMesh) {
        this.generatedMeshes.Add(generatedMesh);
    }

    /// <summary>
    /// Terrain changes and water changes share the same full tunnel rebuild.
    /// </summary>
    public void onTerraformed() {
        this.regenerateTunnels();
    }

    public void onWaterChanged() {
        this.regenerateTunnels();
    }

    /// <summary>
    /// Called when the object is destroyed.
    /// </summary>
    protected override void OnDestroy() {
        // Runtime meshes are not freed when the GameObject using them is destroyed, so each
        // tracked mesh is destroyed explicitly here.
        base.OnDestroy();
        foreach (Mesh m in generatedMeshes)
            UnityEngine.Object.Destroy(m);
    }

    /// <summary>
    /// Initiates the remaining variables of the Track 4 Segment.
    /// 
    /// All segment references must be resolved beforehand.
    /// </summary>
    public void initiateFromPreviousSegment(TrackSegment4 previousSegment) {
        // With a previous segment, roll accumulates and the start binormal is taken from that
        // segment's end (normal cross tangent), converted into this local space so the frame
        // continues without a jump. directionAngle also gains the previous exit heading. Without
        // one, the binormal is tangent cross up; for a forward tangent that is (-1, 0, 0), which
        // calculateLength turns into a downward normal. This method must run before
        // calculateLength, which reads startBinormal.
        if (previousSegment != null) {
            this.totalRotation = previousSegment.totalRotation + this.deltaRotation + this.getAdditionalRotation();
            this.startBinormal = transform.InverseTransformDirection(Vector3.Cross(previousSegment.getNormal(1f), previousSegment.getTangentPoint(1f)));

            // special case: the previous segment is vertical
            if (Mathf.Abs(Vector3.Dot(Vector3.down, previousSegment.getTangentPoint(1f))) > 0.98f) {
                this.directionAngle += previousSegment.getWorldDirectionAngle();
            } else {
                Vector3 previousDirection = previousSegment.getTangentPoint(1f);
                previousDirection.y = 0f;
                previousDirection.Normalize();
                this.directionAngle += ExtensionMethods.AngleSigned(Vector3.forward, previousDirection, Vector3.down);
            }

            this.directionAngle = Mathf.RoundToInt(this.directionAngle * 4f) / 4;

            // Subclass setup runs after roll and heading are known, but before this object's y
            // rotation is added below.
            this.initiate(previousSegment);
        } else {
            this.startBinormal = transform.InverseTransformDirection(Vector3.Cross(this.getTangentPoint(0f), Vector3.up));
            //change of base (previous segment does not exist)
            Vector3 direction = this.getTangentPoint(1f);
            direction.y = 0;
            direction.Normalize();
            this.directionAngle = ExtensionMethods.AngleSigned(direction, Vector3.forward, Vector3.down);
        }

        //apply directionAngle of previous element, so new element is always appended in parallel to its previous one
        this.directionAngle += this.transform.eulerAngles.y;

        // Set only when the whole method has completed.
        this.isInitiated = true;
    }

    /// <summary>
    /// Subclass-specific setup, called only when a previous segment exists.
    /// </summary>
    protected abstract void initiate(TrackSegment4 previousSegment);

    /// <summary>
    /// Gets the sampling points of the TrackSegment
    /// Rectified spread modified to reduce their number a bit
    /// </summary>
    private IEnumerable<float> getMeshExtrusionSamplePoint() {
        // Yields the t values for mesh and tunnel extrusion, starting at 0 and finishing at or
        // near 1. Each round first tries the whole remaining range. It halves that once if the
        // chord strays more than 5 degrees from the exit direction or the roll is a full turn or
        // more. It then keeps halving while the tangent or normal change exceeds 10 degrees, or
        // exceeds 2 degrees over a chord longer than 0.225. A straight segment without roll yields
        // only 0 and 1.
        yield return 0f;

        float travelledDistance = 0f;
        // a generator function can not return at any point, therefore use while, most track generation methods sample in 1 distance units
        float currentWorkingPosition = 0f; // equal to t in getPoint(t) Parameter
        int i = 0;
        Vector3 currentPos = getStartpoint();
        do {
            float currentStepWidth = 1f - currentWorkingPosition;
            if (Vector3.Angle(getDirection(), getPoint(currentWorkingPosition + currentStepWidth, 0) - getPoint(currentWorkingPosition,0)) > 5 || Mathf.Abs(deltaRotation) >= 360) {
                currentStepWidth = currentStepWidth / 2f;
            }

            // well... I tried around. angle in this case is the angle the local Coordinate system rotated. So 6 represents about 6 units in X Direction, which is a distance of 6 fences... bushes...
            float angle = 0f;
            int count = 0;
            Vector3 newPos = getPoint(currentWorkingPosition + currentStepWidth,0);
            angle = Vector3.Angle(getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + currentStepWidth));
            angle = Mathf.Max(angle, Vector3.Angle(getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + currentStepWidth)));
            // Halving stops once the step is 0.01 or less, or after 50 extra halvings. Starting
            // from a full range, the smallest step is 1/128, about 0.0078 of the segment.
            while (currentStepWidth > 0.01f && // max Precision reached
                   (angle > 10f || // if the angle is extreme
                    (angle > 2f && (newPos - currentPos).magnitude > 0.225f) // or both angle and traveled distance are big
                    )
                  ) {
                count++;
                // try smaller steps
                currentStepWidth = currentStepWidth / 2f;
                newPos = getPoint(currentWorkingPosition + currentStepWidth,0);
                angle = Vector3.Angle(getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + currentStepWidth));
                angle = Mathf.Max(angle, Vector3.Angle(getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + currentStepWidth)));
                if (count > 50)
                    break;
            }
            travelledDistance = travelledDistance + (newPos - currentPos).magnitude;
            currentWorkingPosition = currentWorkingPosition + currentStepWidth;
            currentPos = newPos;
            // A t past 1 ends sampling instead of being yielded.
            if (currentWorkingPosition <= 1) { // Safety check for the while loop
                yield return currentWorkingPosition;
            } else {
                break;
            }
            i++;
        } while (currentWorkingPosition < 1f && i < 300);

        // Makes sure the end is sampled when the loop stops short of 1, for example at the
        // 300-round cap.
        if (!Mathf.Approximately(currentWorkingPosition, 1f))
            yield return 1f;
    }

    /// <summary>
    /// Returns the world rotation around the y axis of the direction which was applied from this segment to the next one
    /// </summary>
    private float getWorldDirectionAngle() {
        // Subtracts the current y rotation, which initiateFromPreviousSegment adds to
        // directionAngle as its last step.
        return this.directionAngle - (this.transform.eulerAngles.y);
    }

    /// <summary>
    /// Extra roll in degrees that a subclass adds to totalRotation on top of deltaRotation.
    /// </summary>
    public virtual float getAdditionalRotation() {
        return 0f;
    }

    /// <summary>
    /// Banking is allowed by default, and canControlBanking follows this answer unless it is
    /// overridden.
    /// </summary>
    public virtual bool canBeBanked() {
        return true;
    }

    public virtual bool canControlBanking() {
        return canBeBanked();
    }

    /// <summary>
    /// The setting's special value is cast straight into the bitmask, so it replaces all existing
    /// flags at once. A special settings window, if one is provided, then copies in its value.
    /// </summary>
    public virtual void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
        this.specials = (int) settings.special;

        this.deltaRotation = settings.deltaRotation;
        this.size = settings.size;
        this.isPreview = isPreview;
        if (settings.specialSegmentSettingsUI != null) {
            this.applySettingsFromUI(settings.specialSegmentSettingsUI);
        }
    }

    /// <summary>
    /// Accepts any previous segment by default; subclasses can reject connections.
    /// </summary>
    public virtual bool canBuild(TrackSegment4 previousSegment) {
        return true;
    }

    /// <summary>
    /// Calculates the total distance between the startpoint and the endpoint.
    /// </summary>
    private float[,] arcLengths;

    /// <summary>
    /// Fills the arc-length table for the centre line and every lane, plus the local-space normal
    /// table. The centre pass must come first, because lane points go through
    /// getPointWithSideOffset, which reads normals.
    /// </summary>
    private void calculateLength() {
        int laneOffsetCount = 0;
        if (this.track != null && this.track.TrackedRide != null) {
            laneOffsetCount = this.track.TrackedRide.laneOffsets.Length;
        }
        // Row 0 is the centre line and row n the lane with laneOffsets[n - 1]; column i holds the
        // length from t = 0 to t = i / lengthCount. Without a track or ride only row 0 exists.
        this.arcLengths = new float[laneOffsetCount + 1, lengthCount + 1];
        this.arcLengths[0,0] = 0f;
        Vector3 oldPos = this.getPoint(0f,0);

        // Tangents are taken into local space so the stored normals are local, which
        // getNormalPoint then turns into world space.
        Vector3 previousTangent = transform.InverseTransformDirection(this.getTangentPoint(0f));
        Vector3 previousBinormal = startBinormal;
        normals[0] = normalFromBinormal(previousBinormal, previousTangent);

        float length = 0f;
        float distance = 0f;
        for (int i = 1; i <= lengthCount; i++) {
            float divisions = (float) i / (float) lengthCount;
            Vector3 newPos = this.getPoint(divisions,0);
            length += (newPos - oldPos).magnitude;
            this.arcLengths[0, i] = length;
            oldPos = newPos;

            #region CalculateNormals
            // Calculation proposed by Bishop and then backwards to create normals
            Vector3 currentTangent = transform.InverseTransformDirection(this.getTangentPoint(divisions));
            Vector3 currentBinormal;


            // The binormal is carried over by rotating it through the angle between the horizontal
            // projections of consecutive tangents, about the vertical axis their cross product
            // gives, and is then re-orthonormalized against the new tangent. The frame therefore
            // turns only with the heading. A vertical tangent projects to zero, which gives angle
            // 0 and leaves only the re-orthonormalization.
            if (currentTangent == previousTangent) {
                currentBinormal = previousBinormal;
            } else {
                // project onto xz plane
                Vector3 axis1 = previousTangent;
                axis1.y = 0;

                // project onto xz plane
                Vector3 axis2 = currentTangent;
                axis2.y = 0;

                // calculate the angle between the vectors
                float angle = Vector3.Angle(axis1, axis2);

                // calculate the axis around which to rotate the final result
                Vector3 rot_axis = Vector3.Cross(axis1, axis2).normalized;

                currentBinormal = Quaternion.AngleAxis(angle, rot_axis) * previousBinormal;
                Vector3.OrthoNormalize(ref currentTangent, ref currentBinormal);
            }

            #endregion

            Vector3 normal = normalFromBinormal(currentBinormal, currentTangent);

            normals[i] = normal;

            previousBinormal = currentBinormal;
            previousTangent = currentTangent;
        }

        // On curves, lane lengths differ from the centre line; getTForDistance and getDistanceForT
        // select the row by lane.
        for (int laneNum = 1; laneNum <= laneOffsetCount; laneNum++) {
            oldPos = this.getPoint(0f, laneNum);
            length = 0;
            for (int i = 1; i <= lengthCount; i++) {
                float divisions = (float) i / (float) lengthCount;
                Vector3 newPos = this.getPoint(divisions, laneNum);
                length += (newPos - oldPos).magnitude;
                arcLengths[laneNum, i] = length;
                oldPos = newPos;
            }
        }

        //fix for closed loop, where the final normal should be the same as the first normal
        if (Mathf.Abs(totalRotation) % 360f <= 0f && Vector3.Angle(normals[normals.Length - 1], Vector3.down) < 5f)
            normals[normals.Length - 1] = Vector3.down;
    }

    /// <summary>
    /// The normal is tangent cross binormal. Tangent (0, 0, 1) and binormal (-1, 0, 0) give (0, -1,
    /// 0), so on a flat, untwisted track the normal points down.
    /// </summary>
    private Vector3 normalFromBinormal(Vector3 binormal, Vector3 tangent) {
        return Vector3.Cross(tangent, binormal).normalized;
    }

    /// <summary>
    /// Finds t for a distance along a lane by searching the arc-length table and interpolating
    /// within one interval. For a 10-unit straight with entries 0, 0.1, 0.2 and so on, distance
    /// 0.25 ends the search at mid 2 with reference 0.2. It returns (2 + 0.05 / 0.1) / 100 = 0.025.
    /// An exact table hit returns mid / lengthCount without interpolating.
    /// </summary>
    public float getTForDistance(float distance, int lane = 0) {
        //Binary search with implementation based on Java's Arrays.binarySearch
        int low = 0;
        int high = lengthCount;
        int mid = 0;

        while (low < high) {
            mid = low + (high - low) / 2;

            if (arcLengths[lane, mid] < distance) {
                low = mid + 1;
            } else {
                high = mid;
            }
        }

        // The search's last mid can lie above the distance; stepping back makes mid the start of
        // the interval to interpolate in.
        if (arcLengths[lane, mid] > distance)
            mid -= 1;

        if (mid < 0 || mid >= lengthCount + 1) {
            Debug.Log("index " + mid + " / dist " + distance);
        }

        float reference = arcLengths[lane, mid];
        if (reference == distance)
            return (float) mid / (float) lengthCount;

        return (mid + (distance - reference) / (arcLengths[lane, mid + 1] - reference)) / lengthCount;
    }

    /// <summary>
    /// Inverse of getTForDistance: blends the two table entries around t. On the table above, t =
    /// 0.025 gives index 2 and subT 0.5, so 0.2 + 0.5 × 0.1 = 0.25. t = 1 returns the last entry.
    /// </summary>
    public float getDistanceForT(float t, int lane = 0) {
        int index = (int)(t * lengthCount);
        float subT = t * lengthCount - index;

        if (index == lengthCount) {
            return arcLengths[lane, lengthCount];
        } else {
            return arcLengths[lane, index] + (arcLengths[lane, index + 1] - arcLengths[lane, index]) * subT;
        }
    }

    /// <summary>
    /// The last table entry of the lane, so it is only meaningful after calculateLength.
    /// </summary>
    public float getLength(int lane = 0) {
        return this.arcLengths[lane,lengthCount];
    }

    /// <summary>
    /// Walks the centre line every 0.2 units and checks a ray against the build-volume layer,
    /// passing 1.4 and this transform to the check. The ray starts 0.25 against the normal and
    /// points the same way, which is above the track when the normal points down. The first hit
    /// marks the segment and stops the walk. The 500-step cap covers 100 units.
    /// </summary>
    public void findHeadChoppers() {
        this.isHeadChopper = false;

        int iterationCounter = 0;
        for (float distanceFromRideStart = 0f; distanceFromRideStart < this.getLength(); distanceFromRideStart += 0.2f) {
            float t = this.getTForDistance(distanceFromRideStart, 0);
            Vector3 normal = this.getNormal(t);

            Ray ray = new Ray(this.getPoint(t,0) - normal * 0.25f, -normal);
            if (Collisions.Instance.check(ray, BoundingVolume.Layers.Buildvolume, this.transform, 1.4f) != null) {
                this.isHeadChopper = true;
                break;
            }

            iterationCounter++;
            if (iterationCounter > 500) {
                Debug.LogError("Too many iterations!");
                break;
            }
        }
    }

    /// <summary>
    /// Segments that are not lift hills add no acceleration; lift hills return the ride's lift
    /// speed.
    /// </summary>
    public virtual float getAcceleration() {
        if (this.isLifthill) {
            return this.track.TrackedRide.liftSpeed;
        }
        return 0;
    }

    /// <summary>
    /// Initialize kills any segment that reaches it without a track set here.
    /// </summary>
    public void setTrack(Track4 track) {
        this.track = track;
    }

    public virtual void onAddedToTrack() {
    }

    public virtual void onRemovedFromTrack() {
    }

    /// <summary>
    /// Depends on startBinormal having been set by initiateFromPreviousSegment or
    /// upgradeSavegameRecalculateBinormal.
    /// </summary>
    public void calculateLengthAndNormals(TrackSegment4 previousSegment) {
        this.calculateLength();
    }

    /// <summary>
    /// Only straights and height changes can qualify. They use a chain when the exit direction, or
    /// the first curve's start handle, tilts more than 25 degrees from the flat exit heading.
    /// </summary>
    public bool usesChainLift() {
        if (!(this is Straight4 || this is ChangeHeight4))
            return false;

        CubicBezier firstCurve = this.curves[0];
        return Vector3.Angle(this.getDirection(), this.getHorizontalDirection()) > 25 ||
                 Vector3.Angle(transform.TransformDirection(firstCurve.p1 - firstCurve.p0), this.getHorizontalDirection()) > 25;
    }

    /// <summary>
    /// Two segments count as joined when the next start lies within 0.1 units of this end and their
    /// normals there differ by at most 0.5 degrees. A matching position with a jump in roll
    /// therefore does not connect.
    /// </summary>
    public bool isConnectedTo(TrackSegment4 nextSegment) {
        if ((nextSegment.getStartpoint() - this.getEndpoint()).magnitude <= 0.1f && Vector3.Angle(this.getNormal(1), nextSegment.getNormal(0)) <= 0.5f) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The last curve's p3 in world space; getStartpoint uses the first curve's p0 instead.
    /// </summary>
    public Vector3 getEndpoint() {
        return transform.TransformPoint(this.curves[this.curves.Count - 1].p3);
    }

    public Vector3 getStartpoint() {
        return transform.TransformPoint(this.curves[0].p0);
    }

    /// <summary>
    /// Returns 1 / sin(90 - angle to the dominant axis), the factor by which a length grows against
    /// that axis. An axis-aligned direction gives 1, and a 45 degree diagonal gives 1 / sin 45 ≈
    /// 1.414. An angle B below 1 degree returns 1.
    /// </summary>
    public float getLengthMultiplicator() {
        float a1 = Vector3.Angle(this.getDirection(), this.getAxisDirection()); //side A
        float b1 = 90f - a1; //angle B

        if (b1 < 1) return 1f;

        return (1f / Mathf.Sin(b1 * Mathf.Deg2Rad) * Mathf.Sin(1.57079633f)); //multiply with sin(90°) because there is a right angle in our transformed triangle
    }

    /// <summary>
    /// Same as getLengthMultiplicator but measured on the flat exit heading, so slope plays no
    /// part; getDeltaHeight uses it.
    /// </summary>
    public float getLengthMultiplicatorHorizontal() {
        float a1 = Vector3.Angle(this.getHorizontalDirection(), this.getAxisDirection()); //side A
        float b1 = 90f - a1; //angle B

        if (b1 < 1) return 1f;

        return (1f / Mathf.Sin(b1 * Mathf.Deg2Rad) * Mathf.Sin(1.57079633f)); //multiply with sin(90°) because there is a right angle in our transformed triangle
    }

    /// <summary>
    /// Calculates the angle of the slope of a track with given length and given delta height.
    /// </summary>
    /// <param name="length">The length.</param>
    /// <param name="deltaHeight">The delta height.</param>
    /// <returns>Angle in degree (0° to 90°), positive or negative</returns>
    protected float getSlopeAngle(float length, float deltaHeight) {
        // Height changes beyond 8 units count as vertical. Otherwise length 4 and deltaHeight 3
        // give hypotenuse 5 and asin(0.6) ≈ 36.87 degrees, with the sign of deltaHeight.
        if (Mathf.Abs(deltaHeight) > 8f)
            return 90 * Mathf.Sign(deltaHeight);

        float hypotenuse = Mathf.Sqrt(length * length + deltaHeight * deltaHeight);
        float slopeAngle = Mathf.Asin(deltaHeight / hypotenuse) * Mathf.Rad2Deg;

        return slopeAngle;
    }

    /// <summary>
    /// With a1 the slope of the exit direction, the result is the horizontal multiplicator times
    /// sin(a1) / sin(90 - a1), i.e. times tan(a1), signed by the exit's y. A 45 degree slope along
    /// an axis gives 1. A slope within 1 degree of vertical gives 10, signed by the end height
    /// minus the start height.
    /// </summary>
    public float getDeltaHeight() {
        float a1 = Vector3.Angle(this.getDirection(), this.getHorizontalDirection()); //side A
        float b1 = 90f - a1; //angle B

        if (b1 < 1) return 10f * Mathf.Sign(this.getEndpoint().y - this.getStartpoint().y);

        float s1 = this.getLengthMultiplicatorHorizontal();
        return (s1 / Mathf.Sin(b1 * Mathf.Deg2Rad) * Mathf.Sin(a1 * Mathf.Deg2Rad)) * Mathf.Sign(this.getDirection().y); //multiply with sin(90°) because there is a right angle in our transformed triangle
    }

    /// <summary>
    /// Only the start tangent is compared with the start-to-end chord, so a segment that bends away
    /// and returns to the same line still counts as straight.
    /// </summary>
    public bool isStraight() {
        return Vector3.Dot(getTangentPoint(0f), (getEndpoint() - getStartpoint()).normalized) > 0.95f;
    }

    #region Custom Color

    public CustomColors customColors { get; private set; }

    /// <summary>
    /// Initialize passes a clone, so the ride's own colour array is not handed over.
    /// </summary>
    public void applyCustomColors(Color[] colors) {
        this.customColors.setColors(colors);
    }

    #endregion

    public virtual bool canHaveSupports() {
        return true;
    }

    /// <summary>
    /// Opens the owning ride's info window when the ride exists.
    /// </summary>
    public override void onOpenInfoWindow() {
        if (this.track.TrackedRide != null) {
            this.track.TrackedRide.onOpenInfoWindow();
        }
    }

    /// <summary>
    /// Returns the footprint cached in local tile coordinates and rebuilds it when the y rotation
    /// differs from the cached one by a degree or more. While building, the object is moved to its
    /// fractional x and z with y 0, so samples come out relative to its floored position; position
    /// and rotation are restored afterwards. On every call the offsets are set again from the
    /// current floored x and z and from the unfloored y.
    /// </summary>
    public CrossedTiles getCrossedTiles() {
        if (this.crossedTiles != null) {
            if (Mathf.Abs(this.transform.eulerAngles.y - this.crossedTiles.rotationY) >= 1) {
                this.crossedTiles = null;
            }
        }
        if (this.crossedTiles == null) {
            this.crossedTiles = new CrossedTiles();
            this.crossedTiles.rotationY = this.transform.eulerAngles.y;

            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            transform.position -= new Vector3(Mathf.FloorToInt(this.transform.position.x), this.transform.position.y, Mathf.FloorToInt(this.transform.position.z));

            // Each sampler traces one line along the segment: the two rail edges, and the track
            // pivot at +1, 0 and -1 half widths.
            var sampler = new CrossedTileSampler[] {
                new CrossedTileSampler(crossedTileSampleRailEdge, +1),
                new CrossedTileSampler(crossedTileSampleRailEdge, -1),
                new CrossedTileSampler(crossedTileSampleTrack, +1),
                new CrossedTileSampler(crossedTileSampleTrack, 0),
                new CrossedTileSampler(crossedTileSampleTrack, -1)
            };

            // tint all tiles which are touched by the rails outer edge
            crossedTilesSampleLocal(this.crossedTiles, sampler);

            CrossedTileInfo newTile;

            // tint the tile into which the ride start 0.1 units outside of the start point.
            Vector3 startInner = getStartpoint() - getTangentPoint(0) * 0.1f;
            newTile = new CrossedTileInfo(Mathf.FloorToInt(startInner.x), Mathf.FloorToInt(startInner.z));
            newTile.hidden = true;
            this.crossedTiles.addCrossedTile(newTile);

            // tint the tile into which the ride end 0.1 units outside of the end point.
            Vector3 endInner = getEndpoint() + getTangentPoint(1) * 0.1f;
            newTile = new CrossedTileInfo(Mathf.FloorToInt(endInner.x), Mathf.FloorToInt(endInner.z));
            newTile.hidden = true;
            this.crossedTiles.addCrossedTile(newTile);

            transform.position = position;
            transform.rotation = rotation;
        }

        this.crossedTiles.offsetX = Mathf.FloorToInt(this.transform.position.x);
        this.crossedTiles.offsetY = this.transform.position.y;
        this.crossedTiles.offsetZ = Mathf.FloorToInt(this.transform.position.z);

        return this.crossedTiles;
    }

    /// <summary>
    /// Steps along the centre line. All samplers are first placed 0.05 units in. Each round then
    /// moves 0.25 units, advances every sampler and traces the tiles between its previous and
    /// current point, with the centre-line points supplying the general heights. When t reaches 1
    /// it is pulled back to 0.05 units before the end. For length 1, the rounds land at 0.30, 0.55,
    /// 0.80 and the clamped 0.95. At most 500 rounds run.
    /// </summary>
    private void crossedTilesSampleLocal(CrossedTiles crossedTiles, CrossedTileSampler[] crossedTileSamplers) {
        float distanceStepSize = 0.05f;
        float t = this.getTForDistance(distanceStepSize, 0);

        // initialize samplers
        foreach (var sampler in crossedTileSamplers) {
            sampler.advance(t);
        }

        Vector3 endPoint = this.getPoint(t);

        int iterationCounter = 0;
        // if the following loop does not inspect all tiles/cells on the ride, increase distanceStepSize accordingly
        float distanceFromRideStart = distanceStepSize;
        while (distanceFromRideStart < getLength()) {
            distanceFromRideStart += 0.25f;
            t = getTForDistance(distanceFromRideStart, 0);
            if (t >= 1) {
                // that means we have reached the end of the last curve of this segment.
                t = getTForDistance(getLength() - 0.05f, 0);
            }

            Vector3 newEndPoint = this.getPoint(t);

            foreach (var sampler in crossedTileSamplers) {
                sampler.advance(t);
                crossedTileTraceLine(sampler.previousPoint, sampler.currentPoint, endPoint, newEndPoint, crossedTiles);
            }

            endPoint = newEndPoint;

            iterationCounter++;
            if (iterationCounter > 500) {
                Debug.LogError("Too many iterations!");
                break;
            }
        }
    }

    /// <summary>
    /// With dir 0, returns the mesh generator's track pivot for the point and normal; ±1 shifts
    /// that pivot by half the track width along normal cross tangent.
    /// </summary>
    private Vector3 crossedTileSampleTrack(float t, int dir) {
        Vector3 normal = this.getNormal(t);
        Vector3 trackPivot = track.TrackedRide.meshGenerator.getTrackPivot(getPoint(t), normal);
        if (dir == 0) {
            return trackPivot;
        }
        // the ride goes + track width to the right hand side and - track width to the left hand side
        Vector3 tangent = this.getTangentPoint(t);
        Vector3 sidewardsDirection = Vector3.Cross(normal, tangent).normalized;
        return trackPivot + sidewardsDirection * dir * track.TrackedRide.meshGenerator.trackWidth / 2;
    }

    /// <summary>
    /// The rail edge position comes entirely from the mesh generator for the given side.
    /// </summary>
    private Vector3 crossedTileSampleRailEdge(float t, int dir) {
        return track.TrackedRide.meshGenerator.getRailEdge(this, t, dir);
    }

    /// <summary>
    /// Keeps the last two points of one outline, so each advance gives a line segment to trace.
    /// </summary>
    private class CrossedTileSampler {
        private Func<float, int, Vector3> sampleMethod;
        public Vector3 previousPoint;
        public Vector3 currentPoint;
        private int dir;

        public CrossedTileSampler(Func<float, int, Vector3> sampleMethod, int dir) {
            this.sampleMethod = sampleMethod;
            this.dir = dir;
        }

        /// <summary>
        /// The first advance leaves previousPoint at the zero vector, so tracing only begins after
        /// the second advance.
        /// </summary>
        public void advance(float t) {
            this.previousPoint = this.currentPoint;
            this.currentPoint = sampleMethod(t, dir);
        }
    }

    /// <summary>
    /// A Bresenham walk over floored x and z cells between two rail points that takes at most one
    /// axis step per round, so consecutive cells share an edge. From (0, 0) to (2, 1), err starts
    /// at 1 and the cells are (0, 0), (1, 0), (2, 0), (2, 1). The start and end cells are both
    /// included.
    /// </summary>
    private void crossedTileTraceLine(Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles) {
        int fromX = Mathf.FloorToInt(fromOnRailsPoint.x);
        int fromZ = Mathf.FloorToInt(fromOnRailsPoint.z);
        int toX = Mathf.FloorToInt(toOnRailsPoint.x);
        int toZ = Mathf.FloorToInt(toOnRailsPoint.z);
        int distX = Mathf.Abs(toX - fromX);
        int distZ = Mathf.Abs(toZ - fromZ);
        int stepX = (fromX < toX) ? 1 : -1;
        int stepZ = (fromZ < toZ) ? 1 : -1;
        int err = distX - distZ;

        while (true) {
            this.addCrossedTile(fromX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

            if (fromX == toX && fromZ == toZ) break;
            int e2 = err << 1;
            // e2 == 'err * 2'
            if (e2 > -distZ) // e2 +distZ > 0
            {
                err -= distZ;
                fromX += stepX;
            } else if (e2 < distX) // e2 +distX < 0
              {
                err += distX;
                fromZ += stepZ;
            }
        }
    }

    private void crossedTileTraceSupercoverLine(Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles) {
        int fromX = Mathf.FloorToInt(fromOnRailsPoint.x);
        int fromZ = Mathf.FloorToInt(fromOnRailsPoint.z);
        int toX = Mathf.FloorToInt(toOnRailsPoint.x);
        int toZ = Mathf.FloorToInt(toOnRailsPoint.z);
        this.addCrossedTile(fromX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

        int i; // loop counter
        int stepX, stepZ;
        int dX = toX - fromX;
        int dZ = toZ - fromZ;
        int err, previousErr;
        if (dZ < 0) {
            stepZ = -1;
            dZ = -dZ;
        } else
            stepZ = 1;

        if (dX < 0) {
            stepX = -1;
            dX = -dX;
        } else
            stepX = 1;

        int dZ2 = 2 * dZ;
        int dX2 = 2 * dX;

        if (dX2 >= dZ2) // slope <= 1...
        {
            previousErr = err = dX;
            for (i = 0; i < dX; i++) {
                fromX += stepX;
                err += dZ2;
                if (err > dX2) {
                    fromZ += stepZ;
                    err -= dX2;

                    if (err + previousErr < dX2)
                        this.addCrossedTile(fromX, fromZ - stepZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    else if (err + previousErr > dX2)
                        this.addCrossedTile(fromX - stepX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    else {
                        this.addCrossedTile(fromX, fromZ - stepZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                        this.addCrossedTile(fromX - stepX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                }

                this.addCrossedTile(fromX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                previousErr = err;
            }
        } else // slope > 1...
        {
            previousErr = err = dZ;
            for (i = 0; i < dZ; i++) {
                fromZ += stepZ;
                err += dX2;
                if (err > dZ2) {
                    fromX += stepX;
                    err -= dZ2;

                    if (err + previousErr < dZ2)
                        this.addCrossedTile(fromX - stepX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    else if (err + previousErr > dZ2)
                        this.addCrossedTile(fromX, fromZ - stepZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    else {
                        this.addCrossedTile(fromX - stepX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                        this.addCrossedTile(fromX, fromZ - stepZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                }
                this.addCrossedTile(fromX, fromZ, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                previousErr = err;
            }
        }
    }

    /// <summary>
    /// Creates the tile on first touch. A tile already present, hidden ones included, is reused.
    /// The rail points' heights go to sampleYOnRails and the centre-line heights to sampleY.
    /// </summary>
    private void addCrossedTile(int cellX, int cellZ, Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles) {
        CrossedTileInfo crossedTile;
        if (!crossedTiles.isCrossedLocalIncludingHidden(cellX, cellZ)) {
            crossedTile = new CrossedTileInfo(cellX, cellZ);
            crossedTiles.addCrossedTile(crossedTile);
        } else {
            crossedTile = crossedTiles.getCrossedTile(cellX, cellZ);
        }

        crossedTile.sampleYOnRails(fromOnRailsPoint.y);
        crossedTile.sampleYOnRails(toOnRailsPoint.y);
        crossedTile.sampleY(fromPoint.y);
        crossedTile.sampleY(toPoint.y);
    }

    /// <summary>
    /// Applies the changes from the special settings ui.
    /// </summary>
    public virtual void applySettingsFromUI(SegmentSettingsUI settingsUI) {
        // Changing a special value marks the ride's stats as outdated, except for previews and
        // segments without a ride. Only the two known window types copy a value; any other type is
        // ignored.
        if (!this.isPreview && this.track != null && this.track.TrackedRide != null) {
            this.track.TrackedRide.statsAreOutdated = true;
        }

        if (settingsUI is ChangeCarRotationSettingsUI) {
            ChangeCarRotationSettingsUI changeCarRotationSettingsUI = (ChangeCarRotationSettingsUI) settingsUI;

            this.specialValueCarRotationAngle = changeCarRotationSettingsUI.rotationAngle;
        } else if (settingsUI is ChangeTrainTargetVelocitySettingsUI) {
            ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUI = (ChangeTrainTargetVelocitySettingsUI) settingsUI;

            this.specialValueTrainTargetVelocity = changeTrainTargetVelocitySettingsUI.targetVelocity;
        }
    }

    /// <summary>
    /// Loads the settings to UI so the player can change its settings in more depth.
    /// </summary>
    public virtual SegmentSettingsUI loadSettingsToUI() {
        // Car rotation wins when both flags are set. The velocity shown is clamped into the ride's
        // range, while the stored value stays as it is until the window applies it. Segments with
        // neither special return null.
        if (this.isChangeCarRotation) {
            ChangeCarRotationSettingsUI changeCarRotationSettingsUI = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeCarRotationSettingsUIGO);
            changeCarRotationSettingsUI.rotationAngle = this.specialValueCarRotationAngle;

            return changeCarRotationSettingsUI;
        } else if (this.isChangeTrainTargetVelocity) {
            ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUI = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeTrainTargetVelocitySettingsUIGO);
            changeTrainTargetVelocitySettingsUI.targetVelocity = Mathf.Clamp(this.specialValueTrainTargetVelocity, this.track.TrackedRide.minPerSegmentVelocity, this.track.TrackedRide.maxPerSegmentVelocity);

            return changeTrainTargetVelocitySettingsUI;
        }

        return null;
    }

    /// <summary>
    /// Overrides that skip this base call stop the OnCarEnters event from being raised.
    /// </summary>
    public virtual void onCarEnters(Train train, int carNumber) {
        if (this.OnCarEnters != null) {
            this.OnCarEnters(train, carNumber);
        }
    }

    public virtual void onCarLeaves(Train train, int carNumber) {
        if (this.OnCarLeaves != null) {
            this.OnCarLeaves(train, carNumber);
        }
    }

    /// <summary>
    /// A flag counts as set when its bit is non-zero. With specials 0b0101 (lift hill and target
    /// velocity), CHANGE_CAR_ROTATION reads false.
    /// </summary>
    private bool hasSpecial(SpecialFlags specialFlag) {
        return ((this.specials & (int) (specialFlag)) > 0);
    }

    /// <summary>
    /// Setting CHANGE_CAR_ROTATION on 0b0101 gives 0b0111, and clearing LIFTHILL then gives 0b0110;
    /// other bits are untouched.
    /// </summary>
    private void setSpecial(SpecialFlags specialFlag, bool value) {
        if (value) {
            this.specials = this.specials | (int) specialFlag;
        } else {
            this.specials = this.specials & (int) ~specialFlag;
        }
    }

    /// <summary>
    /// Speed limit for the train: zero while this is a block segment that the ride reports as
    /// blocked, otherwise unlimited.
    /// </summary>
    public virtual float getMaxSpeed(Train train, int trackSegmentIndex) {
        if (this.isBlockSegment() && this.track.TrackedRide.isBlocked(train, trackSegmentIndex)) {
            return 0f;
        }

        return float.PositiveInfinity;
    }

    public virtual bool overrideSpeed(Train train, int trackSegmentIndex) {
        return false;
    }

    public virtual float getOverrideSpeed(Train train, int trackSegmentIndex) {
        return 0f;
    }

    /// <summary>
    /// Trains brake 0.01 units before the end of the centre line.
    /// </summary>
    public virtual float getBrakedPositionT(Train train) {
        return this.getTForDistance(this.getLength() - 0.01f);
    }

    protected override Vector3 getMoneyLabelPosition() {
        return this.getEndpoint();
    }

    /// <summary>
    /// An opened ride asks for confirmation first and starts editing only from the dialog callback.
    /// </summary>
    public override void onDestructionClick() {
        if (track.TrackedRide.isOpened()) {
            ConfirmationWindow.launch(I18N.GetString("Do you want to close this ride and start editing it?"), track.TrackedRide.getCustomizedName(), startEditingRide);
        } else {
            startEditingRide();
        }
    }

    /// <summary>
    /// The segment's index in the track tells the builder where to resume editing.
    /// </summary>
    public void startEditingRide() {
        int fromTrackSegment = track.trackSegments.IndexOf(this);

        UIWindow trackBuilderWindow = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO, null);
        TrackBuilder trackBuilder = trackBuilderWindow.GetComponent<TrackBuilder>();

        trackBuilder.onStartEditingAt(track.TrackedRide, fromTrackSegment);
    }

    /// <summary>
    /// The support height check runs before the base build checks and returns its own message.
    /// </summary>
    public override CanBuild canBuild() {
        if (!isHeightBelowMaximum()) {
            return new CanBuild() {
                result = false,
                message = I18N.GetString("Too high for supports.")
            };
        }
        return base.canBuild();
    }

    /// <summary>
    /// Rejects the position when any crossed tile reaches below height 0 or lies where the park
    /// does not allow building.
    /// </summary>
    protected override bool isValidBuildPosition() {
        List<CrossedTileInfo> tiles = this.getCrossedTiles().crossedTilesInfo;
        for (int i = 0; i < tiles.Count; i++) {
            CrossedTileInfo tile = tiles[i];
            Vector3 position = new Vector3(tile.getWorldX(), 0, tile.getWorldZ());

            if (tile.getMinY() < 0 || !GameController.Instance.park.isValidBuildPosition(position)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Support height per tile is the track's top minus the terrain's highest point, rounded to
    /// eighths. 5.3 over 1.0 gives 4.3 × 8 = 34.4, which rounds to 34 and becomes 4.25. Any tile
    /// without terrain fails.
    /// </summary>
    public bool isHeightBelowMaximum() {
        foreach (CrossedTileInfo tile in getCrossedTiles().crossedTilesInfo) {
            LandPatch patch = GameController.Instance.park.getTerrain(tile.getWorldX(), tile.getWorldZ());
            if (patch == null) {
                return false;
            }
            float supportHeight = Mathf.RoundToInt((tile.getMaxY() - patch.getHighestHeight()) * 8) / 8.0f;
            if (supportHeight > track.TrackedRide.maxSupportHeight) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Lift hills act as block sections in block-sectioned mode, and also whenever the ride cannot
    /// currently operate.
    /// </summary>
    public virtual bool isBlockSegment() {
        return this.isLifthill &&
               (this.track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE ||
                this.track.TrackedRide.canCurrentlyNotOperate());
    }

    public virtual bool enforcesBlockSectionedMode() {
        return false;
    }

    /// <summary>
    /// Unlike isBlockSegment, only block-sectioned mode makes a lift hill a spawn point.
    /// </summary>
    public virtual bool isSpawnSegment() {
        return this.isLifthill && this.track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
    }

    /// <summary>
    /// Price is the length times the ride's price per unit times the segment multiplier and the
    /// terrain cost factor at the endpoint, rounded. Length 4, price 10 and multipliers 1 and 1.5
    /// give 60. Without terrain at the endpoint the factor is left out.
    /// </summary>
    public override float getRealPrice() {
        float priceMultiplier = getPriceMultiplier();
        Vector3 endpoint = getEndpoint();
        LandPatch landPatch = GameController.Instance.park.getTerrain(endpoint);
        if (landPatch != null) {
            priceMultiplier = priceMultiplier * landPatch.calculateExtraBuildingCostsMultiplier(endpoint);
        }
        return Mathf.RoundToInt(getLength() * this.track.TrackedRide.trackPricePerUnit * priceMultiplier);
    }

    public virtual float getPriceMultiplier() {
        return 1f;
    }

    /// <summary>
    /// The requested size is clamped to 1..getMaximumSize and then shifted so that size 1 maps to
    /// getMinimumSize. Minimum 3 and size 5 give 7; size 0 with minimum 1 gives 1.
    /// </summary>
    public virtual int getRealSize() {
        return this.getMinimumSize() - 1 + Mathf.Clamp(this.size, 1, this.getMaximumSize());
    }

    protected virtual int getMinimumSize() {
        return 1;
    }

    public virtual int getMaximumSize() {
        return 100;
    }

    public virtual bool allowMultipleSupports() {
        return true;
    }

    /// <summary>
    /// Version 0 saves held roll as p0Rotation and p2Rotation and held the lift flag under its own
    /// key. Both are converted here, and directionAngle is rebuilt from the exit tangent. Saves up
    /// to version 8 take their colours from the ride in an after-deserialization handler, since
    /// that step reads track.TrackedRide.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        if (context.header.savegameVersion == 0) {
            if (values.ContainsKey("p2Rotation") && values.ContainsKey("p0Rotation")) {
                this.deltaRotation = (float) ((double) values["p2Rotation"] - (double) values["p0Rotation"]);
            }

            if (values.ContainsKey("isLifthill")) {
                this.isLifthill = (bool) values["isLifthill"];
            }

            Vector3 newDirection = this.getTangentPoint(1f);

            //negative Y equals forward, so formula should correspond to uses with passing negative Y
            newDirection.y = 0;
            newDirection.Normalize();

            this.directionAngle = ExtensionMethods.AngleSigned(newDirection, Vector3.forward, Vector3.down);
        }

        if (context.header.savegameVersion <= 8) {
            Deserializer.Instance.addAfterDeserializationHandler(delegate {
                this.customColors.setColors(this.track.TrackedRide.trackColors);
            });
        }
    }

    /// <summary>
    /// Recomputes the start binormal with the same rule as initiateFromPreviousSegment, then
    /// refills the lengths and normals that depend on it.
    /// </summary>
    public void upgradeSavegameRecalculateBinormal(TrackSegment4 previousSegment) {
        if (previousSegment != null) {
            this.startBinormal = transform.InverseTransformDirection(Vector3.Cross(previousSegment.getNormal(1f), previousSegment.getTangentPoint(1f)));
        } else {
            this.startBinormal = transform.InverseTransformDirection(Vector3.Cross(this.getTangentPoint(0f), Vector3.up));
        }

        this.calculateLengthAndNormals(previousSegment);
    }

    /**
     * Debugging helper
     */

    public virtual string getDebugInfo() {
        // Lists the start and end frames with both the table normal and the rolled normal, then
        // the rotations, curves and stats points. The "R" format writes the floats so that they
        // round-trip exactly.
        string info = "Index: " + this.track.trackSegments.IndexOf(this);
        info += "\nStart point: " + this.getStartpoint().ToString("R");
        info += "\nTangent: " + this.getTangentPoint(0f).ToString("R");
        info += "\nNormal: " + this.getNormalPoint(0f).ToString("R");
        info += "\nNormal (rotated): " + this.getNormal(0f).ToString("R");
        info += "\n\nEnd point: " + this.getEndpoint().ToString("R");
        info += "\nTangent: " + this.getTangentPoint(1f).ToString("R");
        info += "\nNormal: " + this.getNormalPoint(1f).ToString("R");
        info += "\nNormal (rotated): " + this.getNormal(1f).ToString("R");
        info += "\n\nDelta rotation: " + this.deltaRotation.ToString("R");
        info += "\nTotal rotation: " + this.totalRotation.ToString("R");

        info += "\n\nCurves:";
        foreach (CubicBezier c in this.curves) {
            info += "\n" + c.ToString();
        }

        info += "\n\nDatapoints:";
        foreach (TrackedRide.DataPoint d in this.statsDataPoints) {
            info += "\n" + d.t + " = " + d.vertG;
        }

        return info;
    }
}
