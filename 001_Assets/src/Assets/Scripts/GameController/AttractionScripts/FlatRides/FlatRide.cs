/*
 * Defines the shared behaviour of rides that occupy a rectangular grid of tiles, xSize by zSize,
 * centred on the ride's position. It spawns platform tiles and preview fences over that grid,
 * prices the ride and checks build positions tile by tile, and keeps at most one entrance and one
 * exit. When either of them changes, it picks the nearest internal waypoints, which getPathFromTo
 * then uses to route guests. A FlatRideStationController, created in Initialize or replaced in
 * deserialize for old saves, drives the ride through tick and the phase hooks below. letGuestIn
 * reserves a seat for a guest, letGuestsOut sends guests to the exit and frees seats, and
 * onStopRide measures the duration that scales the ratings.
 */
using System.Collections.Generic;
using Fabric;
using UnityEngine;

[SerializedPosition]
[SerializedRotation]
[RequireComponent(typeof(Waypoints))]
public abstract class FlatRide : Attraction
{
    /// <summary>
    /// Identifier looked up in rideFenceStyles by spawnFence here and by
    /// FlatRidePlatform.spawnFenceAt; setFenceStyle changes it and respawns the preview fences.
    /// </summary>
    [RideFenceStyleAttribute] public string fenceStyle = "generic";

    /// <summary>
    /// Starting value of duration on a newly built ride, and the reference length that
    /// getDurationRatingMultiplicator compares the measured duration against.
    /// </summary>
    public float approximateRideDuration;
    public FlatRideEntranceExitBuilder entranceExitBuilderGO;
    [Range(0, 1)] public float excitementRating;
    [Range(0, 1)] public float intensityRating;

    /// <summary>
    /// Read by each platform tile's spawnFenceAt to skip fences; it is changed only through
    /// setDisableFences, which also respawns them.
    /// </summary>
    [Serialized]
    public bool disableFences
    {
        get;
        private set;
    }
    [Range(0, 1)] public float nauseaRating;

    [SerializeField]
    private float maintenanceCost;

    /// <summary>
    /// Set by updateEntranceExitWaypoints; when the entrance or exit is later removed, the waypoint
    /// keeps its last value.
    /// </summary>
    public Waypoint entranceWaypoint
    {
        get;
        private set;
    }
    public Waypoint exitWaypoint
    {
        get;
        private set;
    }
    /// <summary>
    /// Footprint in tiles when the ride faces along world z; getXSizeReal and getZSizeReal swap the
    /// two when the ride is turned sideways.
    /// </summary>
    public int xSize;
    public int zSize;

    public Entrance entrance
    {
        get;
        private set;
    }
    public Exit exit
    {
        get;
        private set;
    }

    public FabricEvent accelerateSound;
    public AttractionSeatConfiguration[] seatConfigurations = {
                                                    new AttractionSeatConfiguration()
                                                };
    public FabricEvent runloopSound;
    public FabricEvent startSound = new FabricEvent { name = "WorldSfx/FlatRides/Ride/Start" };
    public FabricEvent stopSound = new FabricEvent { name = "WorldSfx/FlatRides/Ride/Stop" };
    public FabricEvent decelerateSound;

    /// <summary>
    /// Replaced by a SeatsRabbitHole in initializeSeats when the ride has a RabbitHole child; not
    /// written into blueprints.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    [DontInstantiateNewWhenDeserializing]
    protected Seats seats = new Seats();

    /// <summary>
    /// Preview-only fence objects created by spawnFences, destroyed and rebuilt on each call.
    /// </summary>
    private List<GameObject> fences = new List<GameObject>();
    /// <summary>
    /// Tiles owned by this ride: rebuilt by spawnPlatformTiles, killed in onKill and reported in
    /// retrieveObjectsBelongingToThis.
    /// </summary>
    private List<FlatRidePlatform> platformTiles = new List<FlatRidePlatform>();
    private Waypoints waypoints;
    protected RestraintController[] restraintControllers;

    /// <summary>
    /// Countdown in seconds between single guest releases on rabbit-hole rides; see letGuestsOut.
    /// </summary>
    private float letGuestOutDelay;

    public abstract void tick(StationController stationController);

    /// <summary>
    /// The restraint controllers are gathered once here, so restraintsOpened and restraintsClosed
    /// only see children that existed at Awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        initializeSeats();

        waypoints = GetComponent<Waypoints>();
        restraintControllers = GetComponentsInChildren<RestraintController>();
    }

    protected override void Reset()
    {
        base.Reset();

        despawnSound = new FabricEvent { name = "GlobalSfx/BuildDestroySounds/Ride/Destroy" };
        collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
        categoryTag = "Attractions/Flat Ride";
    }

    public override Builder instantiateBuilder()
    {
        var builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.flatRideBuilderGO);
        builder.builtObjectGO = this;
        return builder;
    }

    /// <summary>
    /// Platform tiles report their own dependent objects so they are collected together with the
    /// ride.
    /// </summary>
    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

        foreach (FlatRidePlatform platformTile in platformTiles)
        {
            platformTile.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        }
    }

    /// <summary>
    /// The search includes inactive children, so a disabled RabbitHole still switches the seat
    /// container; the swap happens before initialize so the new container is the one that gets set
    /// up.
    /// </summary>
    public void initializeSeats()
    {
        if (gameObject.GetComponentInChildren<RabbitHole>(true) != null)
        {
            seats = new SeatsRabbitHole();
        }

        seats.initialize(transform);
        assignSittingTypesToSeats(seats);
    }

    public override StationController getNewStationControllerInstance()
    {
        return new FlatRideStationController();
    }

    public override Builder getNewEntranceBuilderInstance()
    {
        var builder = Instantiate(entranceExitBuilderGO);
        builder.builtObjectGO = entranceGO;
        builder.flatRide = this;
        return builder;
    }

    public override Builder getNewExitBuilderInstance()
    {
        var builder = Instantiate(entranceExitBuilderGO);
        builder.builtObjectGO = exitGO;
        builder.flatRide = this;
        return builder;
    }

    public override List<RectTransform> getSettingsUIPanels()
    {
        var panels = base.getSettingsUIPanels();
        // Inserting at index 0 makes the color panel the first settings panel.
        panels.Insert(0, Instantiate(ScriptableSingleton<UIAssetManager>.Instance.flatRideColorSettingsPanelGO));

        return panels;
    }

    public Entrance getEntrance()
    {
        return entrance;
    }

    public Exit getExit()
    {
        return exit;
    }

    protected override AttractionSeatConfiguration[] getSeatConfigurations()
    {
        return seatConfigurations;
    }

    protected override float getBaseMaintenanceCost()
    {
        return maintenanceCost;
    }

    /// <summary>
    /// A deserialized ride keeps its saved measured duration and station controllers; only a new,
    /// non-preview ride gets a fresh controller. Tiles and decorators are spawned in both cases.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        if (!isDeserialized)
        {
            duration = approximateRideDuration;
        }

        if (!isDeserialized && !isPreview)
        {
            addStationController(getNewStationControllerInstance());
        }

        spawnPlatformTiles();
        spawnDecorators();
    }

    /// <summary>
    /// The entrance, the exit and the platform tiles are killed together with the ride.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        if (entrance != null)
        {
            entrance.Kill();
        }

        if (exit != null)
        {
            exit.Kill();
        }

        foreach (var platform in platformTiles)
        {
            platform.Kill();
        }
    }

    protected virtual void spawnDecorators()
    {
        spawnFences();
    }

    /// <summary>
    /// Previews get no tiles. Old tiles are killed first so a repeated call does not duplicate
    /// them, and grid cells without terrain get no tile.
    /// </summary>
    protected virtual void spawnPlatformTiles()
    {
        if (isPreview)
        {
            return;
        }

        foreach (var platform in platformTiles)
        {
            platform.Kill();
        }
        platformTiles.Clear();

        var xSizeReal = getXSizeReal();
        var zSizeReal = getZSizeReal();
        for (var x = 0; x < xSizeReal; ++x)
        {
            for (var z = 0; z < zSizeReal; ++z)
            {
                var pos = getTilePos(x, z);

                var tileLandPatch = gameController.park.getTerrain(pos);
                if (tileLandPatch == null)
                {
                    continue;
                }

                var platformTile = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRidePlatform>(Prefabs.FlatRidePlatform);
                platformTile.transform.parent = transform;
                platformTile.transform.position = pos;
                platformTile.attraction = this;
                platformTile.Initialize();

                platformTiles.Add(platformTile);
            }
        }
    }

    /// <summary>
    /// Does nothing until an exit exists and defines a mirrored path material.
    /// </summary>
    public void setPathTilesMaterial()
    {
        var exit = getExit();
        if (exit == null || exit.mirroredPathMaterial == null)
        {
            return;
        }

        foreach (var platformTile in platformTiles)
        {
            platformTile.setMirrorMaterial(exit.mirroredPathMaterial);
        }
    }

    /// <summary>
    /// Splits the base price evenly across tiles and scales each share by that tile's terrain
    /// building-cost multiplier, using 1 where there is no terrain. Example: base 1000 on 2x2 gives
    /// 250 per tile; multipliers 1, 1, 1 and 1.5 give 250*3 + 375 = 1125.
    /// </summary>
    public override float getRealPrice()
    {
        var singlePatchPric = base.getRealPrice()/(xSize*zSize);
        var landSizeExtraMultiplier = 0f;
        for (var x = 0; x < getXSizeReal(); ++x)
        {
            for (var z = 0; z < getZSizeReal(); ++z)
            {
                var pos = getTilePos(x, z);

                var tileLandPatch = gameController.park.getTerrain(pos);
                var extraBuildingCostMultiplier = 1f;
                if (tileLandPatch != null)
                {
                    extraBuildingCostMultiplier = tileLandPatch.calculateExtraBuildingCostsMultiplier(pos);
                }

                landSizeExtraMultiplier += singlePatchPric*extraBuildingCostMultiplier;
            }
        }

        return landSizeExtraMultiplier;
    }

    /// <summary>
    /// Runs only once both an entrance and an exit exist. Each waypoint is measured against a point
    /// half a unit behind the entrance or exit centre, along its backward direction. Because the
    /// comparison is strict, ties keep the earlier waypoint in list order.
    /// </summary>
    private void updateEntranceExitWaypoints()
    {
        if (entrance == null || exit == null)
        {
            return;
        }

        if (waypoints != null)
        {
            Debug.Log("update waypoints");
            var closestDistanceToEntrance = float.MaxValue;
            var closestDistanceToExit = float.MaxValue;
            foreach (var wp in waypoints.waypoints)
            {
                var worldPos = wp.getWorldPosition(transform);

                var distanceToEntrance = Vector3.Distance(worldPos, entrance.centerPosition - entrance.transform.forward*0.5f);
                if (distanceToEntrance < closestDistanceToEntrance)
                {
                    closestDistanceToEntrance = distanceToEntrance;
                    entranceWaypoint = wp;
                }

                var distanceToExit = Vector3.Distance(worldPos, exit.centerPosition - exit.transform.forward*0.5f);
                if (distanceToExit < closestDistanceToExit)
                {
                    closestDistanceToExit = distanceToExit;
                    exitWaypoint = wp;
                }
            }
        }
        else
        {
            Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no waypoints set");
        }

        if (entranceWaypoint == null)
        {
            Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no entrance waypoint set");
        }
        if (exitWaypoint == null)
        {
            Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no exit waypoint set");
        }
    }

    public override void onAddEntrance(Entrance entrance)
    {
        this.entrance = entrance;
        onChangeEntrance();
    }

    public override void onAddExit(Exit exit)
    {
        this.exit = exit;
        onChangeExit();
    }

    /// <summary>
    /// The entrance is cleared only if it is the one being removed; waypoints are recomputed either
    /// way.
    /// </summary>
    public override void onRemoveEntrance(Entrance entrance)
    {
        if (this.entrance == entrance)
        {
            this.entrance = null;
        }
        onChangeEntrance();
    }

    public override void onRemoveExit(Exit exit)
    {
        if (this.exit == exit)
        {
            this.exit = null;
        }
        onChangeExit();
    }

    private void onChangeEntrance()
    {
        updateEntranceExitWaypoints();
    }

    private void onChangeExit()
    {
        updateEntranceExitWaypoints();
    }

    public void setFenceStyle(string fenceStyleIdentifier)
    {
        fenceStyle = fenceStyleIdentifier;
        spawnFences();
    }

    /// <summary>
    /// Returns early when the value is unchanged; otherwise each tile rebuilds its fences, which
    /// read the new flag.
    /// </summary>
    public void setDisableFences(bool disableFences)
    {
        if (this.disableFences == disableFences)
        {
            return;
        }

        this.disableFences = disableFences;

        foreach (var fr in platformTiles)
        {
            fr.spawnFences();
        }
    }

    /// <summary>
    /// Fences at ride level exist only in preview; a placed ride gets its fences from its platform
    /// tiles. Each edge tile gets an outward fence, so corner tiles get two.
    /// </summary>
    private void spawnFences()
    {
        if (!isPreview)
        {
            return;
        }

        foreach (var fenceGO in fences)
        {
            Destroy(fenceGO);
        }
        fences.Clear();

        var xSizeReal = getXSizeReal();
        var zSizeReal = getZSizeReal();
        for (var x = 0; x < xSizeReal; ++x)
        {
            spawnFence(x, 0, Vector3.back);
            spawnFence(x, zSizeReal - 1, Vector3.forward);
        }
        for (var z = 0; z < zSizeReal; ++z)
        {
            spawnFence(0, z, Vector3.left);
            spawnFence(xSizeReal - 1, z, Vector3.right);
        }
    }

    /// <summary>
    /// The fence is pushed 0.4875 units from the tile centre towards the given edge and faces
    /// outward. An unknown style, or a style without a prefab, spawns nothing.
    /// </summary>
    private void spawnFence(int x, int z, Vector3 direction)
    {
        var rideFenceStyle = ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(fenceStyle);
        if (rideFenceStyle == null || rideFenceStyle.fenceGO == null)
        {
            return;
        }

        var position = getTilePos(x, z);
        var fenceGO = Instantiate(rideFenceStyle.fenceGO);
        fenceGO.transform.position = position + direction*0.4875f;
        fenceGO.transform.forward = direction;
        fenceGO.transform.parent = transform;

        fences.Add(fenceGO);
    }

    /// <summary>
    /// Runs the waypoint search synchronously and returns its path list.
    /// </summary>
    public List<Vector3> getPathFromTo(Waypoint from, Waypoint to)
    {
        var pathfinding = new PathfindingWaypoints(waypoints, from, to);
        pathfinding.run();
        return pathfinding.path;
    }

    public Waypoint getClosestWaypointTo(Vector3 position)
    {
        return waypoints.getClosestWaypointTo(position);
    }

    /// <summary>
    /// Guests are also capped at the number of seats.
    /// </summary>
    public override bool canLetMoreGuestsIn()
    {
        return base.canLetMoreGuestsIn() && guestsOnRide.Count < seats.Count;
    }

    /// <summary>
    /// Fraction of seats taken; for example, 3 guests on 12 seats gives 0.25.
    /// </summary>
    public float getFillAmountPercentage()
    {
        return (float)guestsOnRide.Count/seats.Count;
    }

    /// <summary>
    /// A ride that is fully underground is treated as fully sheltered.
    /// </summary>
    public override float getRainProtection()
    {
        if (base.getRainProtection() < 1f && isUnderground())
        {
            return 1f;
        }
        return base.getRainProtection();
    }

    /// <summary>
    /// True only if every tile has terrain whose highest point is above the ride's base height. Any
    /// tile without terrain, or at or below the ride's height, makes it false.
    /// </summary>
    public override bool isUnderground()
    {
        for (var x = 0; x < getXSizeReal(); ++x)
        {
            for (var z = 0; z < getZSizeReal(); ++z)
            {
                var tilePosition = getTilePos(x, z);

                var landPatch = gameController.park.getTerrain(tilePosition);
                if (landPatch == null)
                {
                    return false;
                }

                var terrainHeight = landPatch.getHighestHeight();
                if (transform.position.y >= terrainHeight)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// True as soon as one tile's terrain rises above the ride's base; tiles without terrain are
    /// ignored.
    /// </summary>
    public override bool needsUndergroundViewEnabled()
    {
        for (var x = 0; x < xSize; ++x)
        {
            for (var z = 0; z < zSize; ++z)
            {
                var tilePosition = getTilePos(x, z);

                var landPatch = gameController.park.getTerrain(tilePosition);
                if (landPatch == null)
                {
                    continue;
                }

                var terrainHeight = landPatch.getHighestHeight();
                if (transform.position.y < terrainHeight)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Default hooks for the station cycle; subclasses override them to wait for their own
    /// animation states.
    /// </summary>
    public virtual bool shouldLetGuestsOut()
    {
        return true;
    }

    public virtual bool isCycleFinished()
    {
        return true;
    }

    /// <summary>
    /// The start time stored here is what onStopRide uses to measure the real duration. Generic
    /// start and accelerate sounds are posted first, then the ride-specific accelerate event.
    /// </summary>
    public virtual void onStartRide()
    {
        startedRunningAtTime = Time.time;

        if (EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent(startSound.name, gameObject);
            EventManager.Instance.PostEvent("WorldSfx/FlatRides/Ride/Accelerate", gameObject);
            EventManager.Instance.PostEvent(accelerateSound.name, gameObject);
        }
    }

    /// <summary>
    /// Only a ride that actually started and finished its cycle replaces duration with the measured
    /// time, marks its stats as current and notifies listeners.
    /// </summary>
    public virtual void onStopRide()
    {
        if (startedRunningAtTime > 0f && isCycleFinished())
        {
            duration = Time.time - startedRunningAtTime;
            statsAreOutdated = false;
            triggerOnStatsChanged();
        }

        if (EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent(stopSound.name, gameObject);
        }
    }

    /// <summary>
    /// Posts the generic runloop event followed by the ride-specific one; subclasses call it
    /// themselves.
    /// </summary>
    protected void triggerRunloopSound()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent("WorldSfx/FlatRides/Ride/Runloop", gameObject);
            EventManager.Instance.PostEvent(runloopSound.name, gameObject);
        }
    }

    protected void triggerDecelerateSound()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent("WorldSfx/FlatRides/Ride/Decelerate", gameObject);
            EventManager.Instance.PostEvent(decelerateSound.name, gameObject);
        }
    }

    /// <summary>
    /// getFreeSeat may return null when the ride is full, which makePersonWalkToSeat logs and
    /// ignores.
    /// </summary>
    public virtual void letGuestIn(StationController stationController, Guest guest)
    {
        var seat = seats.getFreeSeat();
        makePersonWalkToSeat(guest, stationController, seat);
    }

    /// <summary>
    /// The seat is reserved before it is assigned, so the next guest let in cannot be given the
    /// same seat.
    /// </summary>
    protected void makePersonWalkToSeat(Person person, StationController stationController, Seat seat)
    {
        if (seat == null)
        {
            Debug.LogError("Can't make guest walk to flat ride seat - seat is null. " + getUnlocalizedName());
            return;
        }

        var walkToSeatBehaviour = person.getBehaviour<WalkToSeatBehaviour>();
        walkToSeatBehaviour.StationController = stationController;

        seat.reserve();
        walkToSeatBehaviour.Seat = seat;

        person.changeBehaviour(walkToSeatBehaviour);
    }

    /// <summary>
    /// Counts from the object hierarchy rather than the seats container: each RabbitHole's
    /// seatCount plus every transform whose name starts with "Seat".
    /// </summary>
    public override int getSeatCount()
    {
        var seatCount = 0;

        var rabbitHoles = gameObject.GetComponentsInChildren<RabbitHole>(true);
        foreach (var rabbit in rabbitHoles)
        {
            seatCount += rabbit.seatCount;
        }

        var regularSeats = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith("Seat", transform, regularSeats);
        seatCount += regularSeats.Count;

        return seatCount;
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt does not skip entries. Null guests, and guests no
    /// longer in OnAttractionBehaviour, are dropped; guests already walking out are skipped. On
    /// rabbit-hole rides, one guest leaves per call, 1/3 s apart, and the method returns false
    /// until a pass finds nobody left to send. Only then are all seats freed and true returned.
    /// </summary>
    public virtual bool letGuestsOut(StationController stationController)
    {
        var isRabbitHole = seats is SeatsRabbitHole;
        if (isRabbitHole && letGuestOutDelay > 0f)
        {
            letGuestOutDelay -= Time.deltaTime;
            return false;
        }

        for (var i = guestsOnRide.Count - 1; i >= 0; --i)
        {
            var guest = guestsOnRide[i];
            if (guest == null)
            {
                guestsOnRide.RemoveAt(i);
                continue;
            }

            if (guest.currentBehaviour is WalkToAttractionExitBehaviour)
            {
                continue;
            }
            
            if (!(guest.currentBehaviour is OnAttractionBehaviour))
            {
                guestsOnRide.RemoveAt(i);
                continue;
            }

            makePersonWalkToExit(guest, stationController);

            if (isRabbitHole)
            {
                letGuestOutDelay = 1f / 3f;
                return false;
            }
        }

        foreach (var seat in seats)
        {
            seat.beFreed();
        }

        return true;
    }

    /// <summary>
    /// Does nothing for a null person or one already heading to the exit.
    /// </summary>
    protected void makePersonWalkToExit(Person person, StationController stationController)
    {
        if (person == null || person.currentBehaviour is WalkToAttractionExitBehaviour)
        {
            return;
        }

        var walkToExitBehaviour = person.getBehaviour<WalkToAttractionExitBehaviour>();
        walkToExitBehaviour.stationController = stationController;
        person.changeBehaviour(walkToExitBehaviour);
    }

    public virtual bool rideIsReadyForNewGuests()
    {
        return true;
    }

    /// <summary>
    /// True when every controller is open, including when there are none. restraintsClosed works
    /// the same way with isClosed.
    /// </summary>
    public virtual bool restraintsOpened()
    {
        var restraintsOpened = true;

        foreach (var restraintController in restraintControllers)
        {
            if (!restraintController.isOpen())
            {
                restraintsOpened = false;
            }
        }

        return restraintsOpened;
    }

    public virtual bool restraintsClosed()
    {
        var restraintsClosed = true;

        foreach (var restraintController in restraintControllers)
        {
            if (!restraintController.isClosed())
            {
                restraintsClosed = false;
            }
        }

        return restraintsClosed;
    }

    /// <summary>
    /// Guests count as out once none are still walking to this station's exit.
    /// </summary>
    public virtual bool guestsAreOut(StationController stationController)
    {
        return !guestsAreWalkingToExit(stationController.getExit());
    }

    public virtual bool shouldLetGuestsIn(StationController stationController)
    {
        return guestsAreOut(stationController);
    }

    public Attraction getAttraction()
    {
        return this;
    }

    public string getDebugInfo()
    {
        return "FlatRide";
    }

    /// <summary>
    /// With m as the duration multiplier, excitement keeps 1 - (1-m)*0.75, intensity 1 - (1-m)*0.5
    /// and nausea 1 - (1-m)*0.25. Example: m = 0.5 gives factors 0.625, 0.75 and 0.875; m = 2
    /// raises excitement by 1.75.
    /// </summary>
    public override float getExcitementRating()
    {
        return excitementRating*(1 - (1 - getDurationRatingMultiplicator())*0.75f) * getExcitementBonusMultiplier();
    }

    public override float getIntensityRating()
    {
        return intensityRating * (1 - (1 - getDurationRatingMultiplicator())*0.5f);
    }

    public override float getNauseaRating()
    {
        return nauseaRating*(1 - (1 - getDurationRatingMultiplicator())*0.25f);
    }

    /// <summary>
    /// Measured duration over the expected one, clamped to [0, 3]; it is 1 while either value is
    /// unset or zero.
    /// </summary>
    private float getDurationRatingMultiplicator()
    {
        if (approximateRideDuration <= 0f || duration <= 0f)
        {
            return 1f;
        }
        else
        {
            return Mathf.Clamp(duration/approximateRideDuration, 0f, 3f);
        }
    }

    /// <summary>
    /// A flat ride takes exactly one entrance and one exit, so an additional one is allowed only
    /// while none is set.
    /// </summary>
    public override bool requiresEntrance()
    {
        return entrance == null;
    }

    public override bool requiresExit()
    {
        return exit == null;
    }

    public override bool canHaveAdditionalEntrance()
    {
        return requiresEntrance();
    }

    public override bool canHaveAdditionalExit()
    {
        return requiresExit();
    }

    public override void demolish()
    {
        destruct();
    }

    public int getXSizeReal()
    {
        return getXSizeReal(transform.forward);
    }

    /// <summary>
    /// When forward points mostly along world z (|dot| &gt;= 0.5), xSize is used; otherwise the
    /// sizes swap. Example: xSize 3, zSize 2 facing world x gives 2 along x and 3 along z.
    /// </summary>
    public int getXSizeReal(Vector3 forward)
    {
        return Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) >= 0.5f ? xSize : zSize;
    }

    public int getZSizeReal()
    {
        return getZSizeReal(transform.forward);
    }

    public int getZSizeReal(Vector3 forward)
    {
        return Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) >= 0.5f ? zSize : xSize;
    }

    public Vector3 getTilePos(int x, int z)
    {
        return getTilePos(x, z, transform.position, transform.forward);
    }

    /// <summary>
    /// Centres the grid on position in world axes; the y coordinate is position.y. Example: size 3
    /// gives xMid 1 and xAdd 0, so offsets -1, 0 and 1. Size 4 gives xMid 2 and xAdd 0.5, so
    /// offsets -1.5 to 1.5.
    /// </summary>
    public Vector3 getTilePos(int x, int z, Vector3 position, Vector3 forward)
    {
        var xSizeReal = getXSizeReal(forward);
        var zSizeReal = getZSizeReal(forward);

        var xMid = xSizeReal / 2;
        var zMid = zSizeReal / 2;

        var xAdd = 0.5f - ((float) xSizeReal / 2 - xSizeReal / 2);
        var zAdd = 0.5f - ((float)zSizeReal / 2 - zSizeReal / 2);

        return new Vector3(x - xMid + xAdd, 0, z - zMid + zAdd) + position;
    }

    /// <summary>
    /// Tile (0, 0) is the one with the lowest world x and z; the other corners follow from the real
    /// sizes.
    /// </summary>
    public Vector3 getBottomLeft(Vector3 position, Vector3 forward)
    {
        return getTilePos(0, 0, position, forward);
    }

    public Vector3 getBottomRight(Vector3 position, Vector3 forward)
    {
        return getTilePos(getXSizeReal(forward) - 1, 0, position, forward);
    }

    public Vector3 getTopLeft(Vector3 position, Vector3 forward)
    {
        return getTilePos(0, getZSizeReal(forward) - 1, position, forward);
    }

    public Vector3 getTopRight(Vector3 position, Vector3 forward)
    {
        return getTilePos(getXSizeReal(forward) - 1, getZSizeReal(forward) - 1, position, forward);
    }

    public Vector3 getBottomLeft()
    {
        return getBottomLeft(transform.position, transform.forward);
    }

    public Vector3 getBottomRight()
    {
        return getBottomRight(transform.position, transform.forward);
    }

    public Vector3 getTopLeft()
    {
        return getTopLeft(transform.position, transform.forward);
    }

    public Vector3 getTopRight()
    {
        return getTopRight(transform.position, transform.forward);
    }

    /// <summary>
    /// Every tile of the footprint must be a valid build position in the park.
    /// </summary>
    protected override bool isValidBuildPosition()
    {
        var xSizeReal = getXSizeReal();
        var zSizeReal = getZSizeReal();
        for (var x = 0; x < xSizeReal; ++x)
        {
            for (var z = 0; z < zSizeReal; ++z)
            {
                var tilePos = getTilePos(x, z);
                if (!GameController.Instance.park.isValidBuildPosition(tilePos))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public override ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.FLATRIDE;
    }

    /// <summary>
    /// Saves with version 4 or below have their station controllers replaced by a fresh one for
    /// this ride.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        if (context.header.savegameVersion <= 4)
        {
            clearStationControllers();
            addStationController(getNewStationControllerInstance());
        }
    }
}
