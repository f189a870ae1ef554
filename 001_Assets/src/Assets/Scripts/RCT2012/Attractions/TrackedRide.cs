/*
 * Models a tracked ride as an attraction that owns a Track4 and the trains running on it, along
 * with the build, physics and rating settings set in the inspector. Initialize either fills in
 * defaults for a new ride or repairs color arrays after loading, then subscribes onStateChanged.
 * That handler resizes and respawns trains whenever the ride leaves a non-testing state for a
 * non-closed one, and removes them on close. Car colors are one shared palette that per-train,
 * per-car overrides can replace; track colors are pushed into the segments. Tracking runs fill
 * swapped DataPoint buffers, and updateStats stores the results that drive the ratings,
 * maintenance and rain protection. isBlocked and getNextBlockEndIndex compare train positions in
 * segment units to hold trains back in block sections.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ProtoBuf;

[SerializedPosition]
[SerializedRotation]
public class TrackedRide : Attraction, ITerraformListener, ISupportsMovedListener {
	public delegate void OnAllCarColorsChangedHandler();
	public delegate void OnNewStatsTrackingRunStartedHandler();
	public delegate void OnTrainSettingsMightHaveChangedHandler();
	public enum OperationMode {
		CONTINUOUS_CIRCUIT_MODE,
		BLOCK_SECTIONED_MODE
	}

	#region  CONFIG
	/// <summary>
	/// Prefab copied by the entrance and exit builder factories below; each copy is pointed at the
	/// matching entrance or exit object.
	/// </summary>
	public TrackedRideEntranceExitBuilder entranceExitBuilderGO;
	public MeshGenerator meshGenerator;
	public SupportConfiguration supportConfiguration;
	public Train trainGO;
	public CoasterCarInstantiator[] carTypes;
	[Velocity("Acceleration of the lift hills. Delta per second")]
	public float defaultLiftSpeed = 2.0833335f;
	[Velocity("Min acceleration of the lift hills, km/h")]
	public float minLiftSpeed = 1.388889f;
	[Velocity("Max acceleration of the lift hills, km/h")]
	public float maxLiftSpeed = 4.166667f;
	public bool canAdjustLiftSpeeds = true;

	public FabricEvent trackSpawnSound;
	public FabricEvent brakeReleaseSound = new FabricEvent { name = "Coaster.Hydraulic" };
	public FabricEvent runloopSound;
	public FabricEvent liftSound;
	public FabricEvent stopSound;

	public float gravity = 9.81f;
	public bool isRace;
	
    [Header("Track Settings")]
	public float[] laneOffsets;
	public int defaultLaps = 1;
	public float stationStopPositionOffset;
	public bool removeGroundDecorators;
	public float minDeltaHeightUp;
	public float minDeltaHeightDown;
	public float trackPricePerUnit = 50;
	public int min90CurveSize = 1;
	public int maxBankingAngle = 180;
	public float maxDeltaHeightUp = 10;
	public float maxDeltaHeightDown = 10;
	public float maxDeltaHeightPerUnit = 1;
	public float maxDeltaHeightForLift = 1;
	public int maxSupportHeight = 10;
	public bool everyUpIsLift;
	public bool canHaveLifts = true;
	public bool canChangeCarRotation;
	public bool canCurveVertical;
	public bool canCurveUp {
		get {
			// True unless all three hold: every upward slope is a lift, lifts cannot curve, and
			// slopes can curve. For example, everyUpIsLift=true, canCurveLifts=false and
			// canCurveSlopes=true gives false; flipping any one of the three gives true.
			return !everyUpIsLift || canCurveLifts || !canCurveSlopes;
		}
	}
	public bool canCurveLifts = true;
	public bool canHaveBrakes = true;
	public bool canHaveBlockBrakes = true;
	public bool canConfigureBrakeMaxSpeed = true;
	public bool canCurveSlopes = true;
	public int loopHorizontalSize = 1;
	public int minHalfHelixSize = 1;
	public float halfHelixDeltaHeightChange = 0.25f;
	public SpecialSegmentsList specialSegments;
	[Tooltip("Can this ride spawn more trains than fitting into the station? This value defines how many % of the track length are used for train spawns.")]
	[Range(0,1)]
	public float trackLengthPercentageUsedForTrainSpawns;

	[Header("Powered Train Settings")]
	[Tooltip("Enable if this ride is not just driven by gravity")]
	public bool isPowered;
	[Tooltip("Enable if the trains of this ride accelerate/decelerate by themselves (doesn't receive any speed modifications from stations, lift hills, brakes, etc.)")]
	public bool isSelfPowered;
	[Tooltip("Can this ride have special segment that tell the train to change its speed?")]
	[OnlyVisibleIf("isPowered", true)]
	public bool canChangeTargetVelocityPerSegment;
	[Velocity]
	public float minPerSegmentVelocity;
	[Velocity]
	public float maxPerSegmentVelocity;
	[Velocity("If the ride is powered, which velocity should it try to reach?")]
	public float targetVelocity;
	[Velocity("If the ride is powered, how fast does it accelerate? Delta per second")]
	public float accelerationVelocity;

	[Header("Braking Train Settings")]
	[Tooltip("Should this ride never exceed a certain velocity?")]
	public bool isSpeedLimited;
	[Velocity("The maximum velocity this ride can reach")]
	public float maximumVelocity;

	[Header("Intensity Settings")]
	public float baseIntensity;
	
	[Header("Excitement Settings")]
	public float baseExcitement;
	public AnimationCurve rideLengthTimeContributionExcitement;
	public AnimationCurve directionChangesPerMinuteContributionExcitement;
	public AnimationCurve dropsContributionExcitement;
	public AnimationCurve inversionsContributionExcitement;
	public AnimationCurve airtimeContributionExcitement;
	public AnimationCurve velocityContributionExcitement;
	public AnimationCurve maxPositiveVertGContributionExcitement;
	public AnimationCurve accelerationContributionExcitement;
	public AnimationCurve averageLatGContributionExcitement;
	
	[Header("Nausea Settings")]
	public float baseNausea;
	
	[Header("Maintenance")]
	public float maintenanceCostPerMeter;
	public float baseMaintencanceCost;
	#endregion

	#region FIELDS
	/// <summary>
	/// Backing field for Track; the shown code reads trains and segments through it and assumes it
	/// is set.
	/// </summary>
	protected Track4 track;
	private TrackedRideStatVisualizer activeStatVisualizer;
	[Serialized]
	private List<SerializedTrainColors> customizedTrainColors = new List<SerializedTrainColors>();

	/// <summary>
	/// Excluded from Unity's own serialization by NonSerialized but still tagged Serialized. It is
	/// set to defaultLiftSpeed for new rides and for older saves in deserialize.
	/// </summary>
	[NonSerialized] [Serialized]
	public float liftSpeed; // in Delta per second

	[NonSerialized]
	public OperationMode operationMode;
	#endregion

	#region EVENTS
	public event TrackedRide.OnAllCarColorsChangedHandler OnAllCarColorsChanged;
	public event TrackedRide.OnNewStatsTrackingRunStartedHandler OnNewStatsTrackingRunStarted;
	public event TrackedRide.OnTrainSettingsMightHaveChangedHandler OnTrainSettingsMightHaveChanged;
	#endregion

	#region PROPERTIES
	[Serialized]
	public Color[] carColors { get; private set; }
	[Serialized]
	public Color[] trackColors { get; private set; }

	[Serialized]
	public string carType { get; private set; }
	[Serialized]
	public string guid { get; private set; }

	[SerializedReference]
	public Track4 Track {
		get {
			return track;
		}
		set {
			// The back-reference is set on the assigned track, so assigning null throws here.
			track = value;
			track.TrackedRide = this;
		}
	}

	/// <summary>
	/// Skipped when saving if it is 0. In race mode, onStateChanged sets it to the number of trains
	/// on the track.
	/// </summary>
	[NonSerialized] [Serialized] [DontSerializeIfValue(0)]
	public int finishedRacers;
	#endregion

	#region METHODS
	/// <summary>
	/// Requires carTypes to have at least one entry, because both branches may use carTypes[0].
	/// </summary>
	public override void Initialize() {
		base.Initialize();
		// A fresh ride gets a new guid, the first car type, that type's colors, a clone of the
		// mesh generator's track colors, the type's default train length, the default laps and
		// lift speed. The clones keep later edits from changing the shared template arrays.
		if (!isDeserialized) {
			// initalize default properties when constructing an entirely new instance
			guid = Guid.NewGuid().ToString();
			carType = carTypes[0].getReferenceName();
			this.applyCarColorsFromCurrentCarType();
			trackColors = (Color[]) meshGenerator.customColors.Clone();
			trainLength = carTypes[0].defaultTrainLength;
			laps = this.defaultLaps;
			this.liftSpeed = defaultLiftSpeed;
		} else {
			// ensure that color palettes are there
			CustomColors carCustomColors = this.getCarInstantiator().getCarGO(0,1).GetComponent<CustomColors>();
            if (carCustomColors != null) {
				if (this.carColors == null ||carCustomColors.getColors().Length != this.carColors.Length) {
					this.applyCarColorsFromCurrentCarType();
				}
			}
			// A missing or wrongly sized saved track palette is replaced by the template colors
			// and then reapplied to every segment.
			if (this.trackColors == null || this.trackColors.Length != this.meshGenerator.customColors.Length) {
				this.trackColors = (Color[]) this.meshGenerator.customColors.Clone();
				applyTrackColors();
			}
		}

		// Subscribed after the setup above, so state changes can rely on colors and train settings
		// being in place.
		OnStateChanged += this.onStateChanged;
	}

	[NonSerialized] [Serialized]
	public int trainCount = 1;
	[NonSerialized] [Serialized]
	public int trainLength = 1;
	/// <summary>
	/// Skipped when saving if it holds 1.
	/// </summary>
	[NonSerialized] [Serialized] [DontSerializeIfValue(1)]
	public int laps = 1;

	public override Builder instantiateBuilder() {
		TrackedRideBuilder instance = (TrackedRideBuilder) Instantiate(ScriptableSingleton<AssetManager>.Instance.trackedRideBuilderGO);
		instance.builtObjectGO = this;
		return instance;
	}

	/// <summary>
	/// Pads both lists so the indices exist, then stores a clone of colors. The loops add index
	/// minus count plus one entries; for example, with 1 stored train and trainIndex 3, i runs
	/// 0..2, adds 3 entries and makes index 3 valid.
	/// </summary>
	public void setCustomizedCarColors(int carIndex, int trainIndex, Color[] colors) {
		if (trainIndex >= this.customizedTrainColors.Count) {
			// add some additional entries to the list
			for (int i = this.customizedTrainColors.Count - 1; i < trainIndex; i++) {
				this.customizedTrainColors.Add(new SerializedTrainColors());
			}
		}

		SerializedTrainColors trainColors = this.customizedTrainColors[trainIndex];
		if (carIndex >= trainColors.carColorPalettes.Count) {
			// add some additional entries to the list
			for (int i = trainColors.carColorPalettes.Count - 1; i < carIndex; i++) {
				trainColors.carColorPalettes.Add(new SerializedColorPalette());
			}
		}

		SerializedColorPalette carColorPalette = trainColors.carColorPalettes[carIndex];
		carColorPalette.colors = (Color[]) colors.Clone();
	}

	/// <summary>
	/// Returns carColors itself when no override exists for that train or car, so callers that
	/// change the result change the shared palette. An override is returned as its stored array,
	/// not a copy.
	/// </summary>
	public Color[] getCustomizedCarColors(int carIndex, int trainIndex) {
		if (trainIndex >= this.customizedTrainColors.Count) {
			return this.carColors;
		}
		SerializedTrainColors trainColors = this.customizedTrainColors[trainIndex];

		if (carIndex >= trainColors.carColorPalettes.Count) {
			return this.carColors;
		}
		SerializedColorPalette carColorPalette = trainColors.carColorPalettes[carIndex];
		return carColorPalette.colors;
	}

	/// <summary>
	/// Raises OnAllCarColorsChanged even when the sample car has no CustomColors and carColors
	/// stays as it was.
	/// </summary>
	private void applyCarColorsFromCurrentCarType() {
		CustomColors carCustomColors = this.getCarInstantiator().getCarGO(0,1).GetComponent<CustomColors>();
		if (carCustomColors != null) {
			this.carColors = (Color[]) carCustomColors.getColors().Clone();
		}
		if (OnAllCarColorsChanged != null) {
			OnAllCarColorsChanged();
		}
	}

	/// <summary>
	/// Clears every per-car override, because palettes from the old car type may not match the new
	/// one; then refreshes colors and lets the track react to the change.
	/// </summary>
	public void setCarType(string carType) {
		this.carType = carType;

		// reset car color customizations
		this.customizedTrainColors.Clear();
		this.applyCarColorsFromCurrentCarType();

		track.onCarTypeChanged();
	}

	protected override AttractionSeatConfiguration[] getSeatConfigurations() {
		return this.getCarInstantiator().seatConfigurations;
	}

	/// <summary>
	/// Adds the track's own objects after those from the base class; a ride without a track
	/// contributes only the base set.
	/// </summary>
	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis) {
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

		if (track != null) {
			track.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

	#region station
	public override StationController getNewStationControllerInstance() {
		return new TrackedRideStationController();
	}

	public override Builder getNewEntranceBuilderInstance() {
		TrackedRideEntranceExitBuilder instance = (TrackedRideEntranceExitBuilder) Instantiate(entranceExitBuilderGO);
		instance.builtObjectGO = entranceGO;
		instance.trackedRide = this;
		return instance;
	}

	public override Builder getNewExitBuilderInstance() {
		TrackedRideEntranceExitBuilder instance = (TrackedRideEntranceExitBuilder) Instantiate(entranceExitBuilderGO);
		instance.builtObjectGO = exitGO;
		instance.trackedRide = this;
		return instance;
	}
	#endregion

	#region UI
	/// <summary>
	/// The colors panel goes to the front of the base list and the train panel to the end; the laps
	/// panel is added only for ride types whose defaultLaps is above 1.
	/// </summary>
	public override List<RectTransform> getSettingsUIPanels() {
		List<RectTransform> settingsUIPanels = base.getSettingsUIPanels();
		settingsUIPanels.Insert(0, (RectTransform) Instantiate(UIAssetManager.Instance.trackedRideColorsSettingsPanelGO));
		settingsUIPanels.Add((RectTransform) Instantiate(UIAssetManager.Instance.trackedRideTrainSettingsPanelGO));
		if (this.defaultLaps > 1) {
			settingsUIPanels.Add((RectTransform) Instantiate(UIAssetManager.Instance.trackedRideLapsSettingsPanelGO));
		}
		return settingsUIPanels;
	}

	public override List<RectTransform> getStatsUIPanels() {
		List<RectTransform> statsUiPanels = base.getStatsUIPanels();
		statsUiPanels.Add((RectTransform) Instantiate(UIAssetManager.Instance.trackedRideStatsPanelGO));
		return statsUiPanels;
	}
	#endregion

	private void onStateChanged(State previousState) {
		// Coming out of TESTING keeps the existing trains. Any other change into a non-closed
		// state clamps the train settings and respawns every train; a change into CLOSED only
		// removes them.
		if (state != State.CLOSED && previousState != State.TESTING) {
			// discard invalid values (due to track length changes)
			this.trainLength = Mathf.Max(this.trainLength, this.getCarInstantiator().minTrainLength);
			this.trainLength = Mathf.Min(this.trainLength, this.track.calculateMaxTrainLength());
			this.trainCount = Mathf.Min(this.trainCount, this.track.calculateMaxTrainCount());

			// initially place train(s)
			this.removeAllTrains();
			this.putTrainsOnTrack();
			if (isRace) {
				// In race mode the counter starts at the number of trains just placed.
				this.finishedRacers = this.track.trains.Count;
			}
		} else if (state == State.CLOSED) {
			// if track is invalid, remove all trains
			this.removeAllTrains();
		}
	}

	/// <summary>
	/// Entrances and exits reported through onAddEntrance/onAddExit, without duplicates, and handed
	/// to station controllers by assignEntrancesAndExistsToStationControllers.
	/// </summary>
	protected List<Entrance> entrances = new List<Entrance>();

	protected List<Exit> exits = new List<Exit>();

	/// <summary>
	/// Most recent computed stats; replaced as a whole by updateStats and read by the rating,
	/// maintenance and rain protection getters.
	/// </summary>
	[NonSerialized] [Serialized]
	public TrackedRideStats stats = new TrackedRideStats();

	[NonSerialized]
	public List<DataPoint> statsDataPoints = new List<DataPoint>();

	[NonSerialized]
	public List<DataPoint> previousStatsDataPoints = new List<DataPoint>();

	public void assignEntrancesAndExistsToStationControllers() {
		foreach (Entrance entrance in this.entrances) {
            entrance.assignToStationController();
		}
		
		foreach (Exit exit in this.exits) {
            exit.assignToStationController();
		}
	}

	/// <summary>
	/// Race rides must be a closed circuit with at most one station; the two checks run in that
	/// order, and only after both pass do the base class checks run.
	/// </summary>
	public override bool canOpen(out string errorMessage) {
		errorMessage = string.Empty;

		if (isRace && !track.isClosedTrack) {
			errorMessage = I18N.GetString("This track is not a closed circuit.");
			return false;
		}

		if (isRace && this.stationControllers.Count > 1) {
			errorMessage = I18N.GetString("This attraction can only have one station.");
			return false;
		}

		return base.canOpen(out errorMessage);
	}

	#region TRAINS
	public void putTrainsOnTrack() {
		// Spawns trainCount copies of the configured train prefab; existing trains are not removed
		// here.
		for (int i = 0; i < trainCount; i++) {
			addTrain(trainGO);
		}
	}

	public Train addTrain(Train trainGO) {
		// The track is assigned before Initialize runs, then the train applies its custom colors.
		Train train = (Train) UnityEngine.Object.Instantiate(trainGO);
		train.track = track;
		train.Initialize();
		train.applyCustomColors();
		return train;
	}

	public void onUpdateCarColors() {
		for (int i = 0; i < track.trains.Count; i++) {
			// Each train gets its own clone of the shared palette, so later changes to carColors
			// do not reach trains already colored.
			track.trains[i].applyCustomColors((Color[]) this.carColors.Clone());
		}
	}
	#endregion

	#region ITERRAFORM LISTENER
	public void onTerraformed() {
		// Terraforming and moved supports only reapply the colors each segment already holds;
		// onUpdateTrackColors is the method that pushes new trackColors.
		applyTrackColors();
	}

	public void onSupportsMoved() {
		applyTrackColors();
	}

	/// <summary>
	/// Explicit interface member that returns this component's own gameObject.
	/// </summary>
	GameObject ISupportsMovedListener.gameObject {
		get {
			return base.gameObject;
		}
	}

	private void applyTrackColors() {
		for (int cycleIndex = 0; cycleIndex < track.trackSegments.Count; cycleIndex++) {
			track.trackSegments[cycleIndex].customColors.apply();
		}
	}

	public void onUpdateTrackColors() {
		for (int cycleIndex = 0; cycleIndex < track.trackSegments.Count; cycleIndex++) {
			track.trackSegments[cycleIndex].applyCustomColors((Color[]) this.trackColors.Clone());
		}
	}
	#endregion

	#region ENTRANCE/EXIT METHODS
	public override void onAddEntrance(Entrance entrance) {
		// The Contains checks keep an entrance or exit from being listed twice when it is reported
		// again.
		if (!entrances.Contains(entrance)) {
			entrances.Add(entrance);
		}
	}

	public override void onAddExit(Exit exit) {
		if (!exits.Contains(exit)) {
			exits.Add(exit);
		}
	}

	public override void onRemoveEntrance(Entrance entrance) {
		entrances.Remove(entrance);
	}

	public override void onRemoveExit(Exit exit) {
		exits.Remove(exit);
	}
	
	/// <summary>
	/// Builds the walk from an entrance to a seat by inserting at the front. The list ends with the
	/// entrance center, preceded by a point on the platform ramp, a point 0.55 units back along the
	/// entrance's forward and raised by the platform height, and the outer entrance waypoint just
	/// behind that. The in-car or seat-side points go in front of all of these, so the seat side
	/// comes first.
	/// </summary>
	public List<Vector3> getPathFromEntranceToSeat (Entrance entrance, Seat seat) {
		Car car = seat.transform.GetComponentInParent<Car>();
		Waypoints carWaypoints = car.GetComponent<Waypoints>();
        float platformHeight = entrance.connectedAttractionPlatform.platformHeight; 
        Vector3 difBetweenEntranceAndPlatform = entrance.centerPosition - entrance.connectedAttractionPlatform.centerPosition;
        difBetweenEntranceAndPlatform.y = 0;
        difBetweenEntranceAndPlatform.Normalize();
        List<Vector3> path = new List<Vector3>();
        path.Insert(0, entrance.centerPosition);
        path.Insert(0, entrance.connectedAttractionPlatform.centerPosition + (difBetweenEntranceAndPlatform * (0.5f + entrance.connectedAttractionPlatform.platformRampWaypointOffset)));
        Vector3 waypointBeforeDirectionSwitch = entrance.centerPosition - entrance.transform.forward * 0.55f + new Vector3(0, platformHeight, 0);
        path.Insert(0, waypointBeforeDirectionSwitch);
        Vector3 outerEntranceWaypoint = waypointBeforeDirectionSwitch - entrance.transform.forward * 0.05f;
        path.Insert(0, outerEntranceWaypoint);

		if (carWaypoints != null) {
			// path from in-ride entrance waypoint to seat
			Waypoint innerEntranceWaypoint = null;
			float minDirInnerWaypoint = float.MaxValue;
			Waypoint seatWaypoint = null;
			float minDirSeatWaypoint = float.MaxValue;
			// One pass finds two nearest waypoints by squared distance, which avoids square roots:
			// the one closest to the seat among all waypoints, and the one closest to the outer
			// entrance waypoint among those marked isOuter.
			foreach (Waypoint waypoint in carWaypoints.waypoints) {
				Vector3 waypointPos = waypoint.getWorldPosition(car.transform);
				float dirSeatWaypoint =
					(waypointPos - seat.transform.position).sqrMagnitude;
				if (dirSeatWaypoint < minDirSeatWaypoint) {
					seatWaypoint = waypoint;
					minDirSeatWaypoint = dirSeatWaypoint;
				}

				if (!waypoint.isOuter) {
					continue;
				}
				float dirInnerWaypoint =
					(waypointPos - outerEntranceWaypoint).sqrMagnitude;
				if (dirInnerWaypoint < minDirInnerWaypoint) {
					innerEntranceWaypoint = waypoint;
					minDirInnerWaypoint = dirInnerWaypoint;
				}
			}

			// With no outer waypoint on the car, no in-car path is added and the list starts at
			// the outer entrance waypoint.
			if (innerEntranceWaypoint != null && seatWaypoint != null) {
				PathfindingWaypoints pathfindingWaypoints =
					new PathfindingWaypoints(carWaypoints, innerEntranceWaypoint, seatWaypoint);
				pathfindingWaypoints.run();
				path.InsertRange(0, pathfindingWaypoints.path);
			}
        } else {
			// Cars without waypoints get a point in front of the seat, leveled to the height of
			// the outer entrance waypoint. Subtracting the offset's projection onto the entrance's
			// forward gives a corner point, so the walk turns at a right angle toward the seat
			// instead of cutting diagonally.
			Vector3 seatExitWaypoint = seat.transform.position + seat.transform.forward * car.seatWaypointOffset;
    	    seatExitWaypoint.y = outerEntranceWaypoint.y;
        	Vector3 steeringSeatExitWaypoint = Vector3.Project(seatExitWaypoint - outerEntranceWaypoint, entrance.transform.forward);
			path.Insert(0, seatExitWaypoint - steeringSeatExitWaypoint);
	        path.Insert(0, seatExitWaypoint);
		}
        
		return path;
	}
	
	/// <summary>
	/// Mirrors the entrance path but appends, so the list runs from 0.55 units outside the exit
	/// along its path direction, through the exit center, the platform ramp, the raised point and
	/// the outer exit waypoint, and then on toward the seat.
	/// </summary>
	public List<Vector3> getPathFromSeatToExit (Seat seat, Exit exit) {
		Car car = seat.transform.GetComponentInParent<Car>();
		Waypoints carWaypoints = car.GetComponent<Waypoints>();

        float platformHeight = exit.connectedAttractionPlatform.platformHeight;
        Vector3 difBetweenExitAndPlatform = exit.centerPosition - exit.connectedAttractionPlatform.centerPosition;
        difBetweenExitAndPlatform.y = 0;
        difBetweenExitAndPlatform.Normalize(); 
        List<Vector3> path = new List<Vector3>();
        path.Add(exit.centerPosition + exit.getPathDirection() * 0.55f);
        path.Add(exit.centerPosition);
		path.Add(exit.connectedAttractionPlatform.centerPosition + (difBetweenExitAndPlatform * (0.5f + exit.connectedAttractionPlatform.platformRampWaypointOffset)));
		Vector3 waypointBeforeDirectionSwitch = exit.centerPosition - exit.transform.forward * 0.55f + new Vector3(0, platformHeight, 0);
        path.Add(waypointBeforeDirectionSwitch);
        Vector3 outerExitWaypoint = waypointBeforeDirectionSwitch - exit.transform.forward * 0.05f;
        path.Add(outerExitWaypoint);
        
		// As for entrances, the nearest waypoint to the seat and the nearest outer waypoint to the
		// outer exit waypoint are chosen; the pathfinding here goes from the seat waypoint to the
		// exit-side waypoint.
		if (carWaypoints != null) {
			// path from seat to in-ride exit waypoint
			Waypoint innerExitWaypoint = null;
			float minDirInnerWaypoint = float.MaxValue;
			Waypoint seatWaypoint = null;
			float minDirSeatWaypoint = float.MaxValue;
			foreach (Waypoint waypoint in carWaypoints.waypoints) {
				Vector3 waypointPos = waypoint.getWorldPosition(car.transform);
				float dirSeatWaypoint =
					(waypointPos - seat.transform.position).sqrMagnitude;
				if (dirSeatWaypoint < minDirSeatWaypoint) {
					seatWaypoint = waypoint;
					minDirSeatWaypoint = dirSeatWaypoint;
				}

				if (!waypoint.isOuter) {
					continue;
				}
				float dirInnerWaypoint =
					(waypointPos - outerExitWaypoint).sqrMagnitude;
				if (dirInnerWaypoint < minDirInnerWaypoint) {
					innerExitWaypoint = waypoint;
					minDirInnerWaypoint = dirInnerWaypoint;
				}
			}

			if (innerExitWaypoint != null && seatWaypoint != null) {
				PathfindingWaypoints pathfindingWaypoints =
					new PathfindingWaypoints(carWaypoints, seatWaypoint, innerExitWaypoint);
				pathfindingWaypoints.run();
				path.AddRange(pathfindingWaypoints.path);
			}
        } else {
			// Without car waypoints only the corner point is appended; it lies in line with the
			// outer exit waypoint along the exit's forward and at its height.
			Vector3 seatExitWaypoint = seat.transform.position + seat.transform.forward * car.seatWaypointOffset;
    	    seatExitWaypoint.y = outerExitWaypoint.y;
        	Vector3 steeringSeatExitWaypoint = Vector3.Project(outerExitWaypoint - seatExitWaypoint, exit.transform.forward);
			path.Add(seatExitWaypoint + steeringSeatExitWaypoint);
		}

		return path;
	}
	#endregion

	#region KILL METHODS
	protected override void onKill() {
		// Trains are removed while the track still exists, since removeAllTrains reads them from
		// the track.
		base.onKill();
		this.removeAllTrains();
		this.track.Kill();
	}

	public void removeAllTrains() {
		// Kills every train from the last to the first, then empties the list.
		for (int i = track.trains.Count - 1; i >= 0; i--) {
			track.trains[i].Kill();
		}
		track.trains.Clear();
	}
	#endregion

	/// <summary>
	/// Weight for picking a car: cars farther from the middle of the train get a higher value, with
	/// a floor of 1, and scenic rides weigh all cars equally. For trainLength 5 the middle is 2:
	/// car 0 gets 4, car 1 gets 2, car 2 gets 1 instead of 0, and car 4 gets 4.
	/// </summary>
	public int carSeatSelectionProbabilityValue(int carNumber, int trainLength) {
		if (isScenicRide) {
			return 1;
		}

		int seatSelectionMiddle = trainLength / 2;
		int distanceFromMiddle = Mathf.Abs(carNumber - seatSelectionMiddle);
		int probability = distanceFromMiddle * 2;
		if (probability < 1) {
			probability = 1;
		}
		return probability;
	}

	#region STATS METHODS

	/// <summary>
	/// Replaces the stats object, clears the outdated flag, then notifies listeners so they read
	/// the new values.
	/// </summary>
	public void updateStats(TrackedRideStats stats) {
		this.stats = stats;
		this.statsAreOutdated = false;
		this.triggerOnStatsChanged();
	}

	public override float getExcitementRating() {
		return stats.ratingExcitement;
	}

	public override float getIntensityRating() {
		return stats.ratingIntensity;
	}

	public override float getNauseaRating() {
		return stats.ratingNausea;
	}

	protected override float getBaseMaintenanceCost() {
		// Grows linearly with track length; for example, 200 m at 0.5 per meter plus a base of 100
		// gives 200.
		return stats.rideLengthDistance * maintenanceCostPerMeter + baseMaintencanceCost;
	}

	public override float getRainProtection() {
		// A ride with no measured length offers no protection, whatever its car type or own
		// setting.
		if (stats.rideLengthDistance == 0) {
			return 0;
		}
		// Share of the ride spent underground; for example, 30 of 120 units gives 0.25, which wins
		// only when it is larger than both the car type's and the attraction's rain protection.
		float undergroundProtection = stats.rideLengthDistanceUnderground / stats.rideLengthDistance;

		return Mathf.Max(Mathf.Max(getCarInstantiator().rainProtection, rainProtection), undergroundProtection);
	}
		
	public override int getSeatCount() {
		CoasterCarInstantiator carInstantiator = this.getCarInstantiator();
		int singleTrainSeatCount = 0;
		// Counts the seats car by car, since the car prefab can depend on its index and the train
		// length; seats are initialized on each car before they are counted.
		for (int i = 0; i < trainLength; i++) {
			Car car = carInstantiator.getCarGO(i, trainLength).GetComponent<Car>();
			car.seats.initialize(car.transform);
			singleTrainSeatCount += car.seats.Count;
		}

		return this.trainCount * singleTrainSeatCount;
	}

	/// <summary>
	/// One sample recorded along a tracking run: position and time, velocity, the three g-force
	/// components, airtime so far, and flags for airtime and nausea.
	/// </summary>
	public class DataPoint {
		public float t;
		public float time;
		public float velocity;
		public float vertG;
		public float latG;
		public float longG;

		public float sumAirtime;
		public bool hasAirtime;

		public bool isNauseating;
	}

	#endregion

	public override bool requiresEntrance() {
		// An entrance is needed only when no station has one, so a ride with no stations also
		// reports that it needs one.
		foreach (StationController stationController in this.stationControllers) {
			if (stationController.getEntrance() != null) {
				return false;
			}
		}
		return true;
	}

	public override bool requiresExit() {
		foreach (StationController stationController in this.stationControllers) {
			if (stationController.getExit() != null) {
				return false;
			}
		}
		return true;
	}

	public override bool canHaveAdditionalEntrance() {
		// Another entrance fits while at least one station lacks one; with no stations the answer
		// is false.
		foreach (StationController stationController in this.stationControllers) {
			if (stationController.getEntrance() == null) {
				return true;
			}
		}
		return false;
	}

	public override bool canHaveAdditionalExit() {
		foreach (StationController stationController in this.stationControllers) {
			if (stationController.getExit() == null) {
				return true;
			}
		}
		return false;
	}

	public CoasterCarInstantiator getCarInstantiator() {
		// Looks up the car type by its stored reference name and falls back to the first
		// configured type when the lookup fails.
		CoasterCarInstantiator carInstantiator =
			ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<CoasterCarInstantiator>(carType);
		if (carInstantiator == null) {
			carInstantiator = this.carTypes[0];
		}

		return carInstantiator;
	}

	public override void demolish() {
		// Destructs every track segment first, then the ride itself.
		foreach (TrackSegment4 segment in this.track.trackSegments) {
			segment.destruct();
		}
		this.destruct();
	}

	#region CAMERA
	protected override Vector3 getFallbackCameraFocusPoint() {
		// Requires at least one segment; uses the first Station segment if there is one, otherwise
		// the first segment, and returns its endpoint.
		TrackSegment4 initialSegment = this.Track.trackSegments[0];
		foreach (TrackSegment4 segment in this.Track.trackSegments) {
			if (segment is Station) {
				initialSegment = segment;
				break;
			}
		}
		return initialSegment.getEndpoint();
	}
	#endregion

	/// <summary>
	/// BLOCK SECTIONED METHODS
	/// </summary>
	private int getNextBlockEndIndex(int trackSegmentIndex) {
		// Walks forward from the given segment, wrapping around the list, for at most count-2
		// steps. It stops at a segment not connected to the next one, or at a block segment whose
		// next segment is not a block segment or where the route moves between station and
		// non-station. The result is one past the last segment visited and is not wrapped.
		int trackSegmentCount = this.track.trackSegments.Count;
		int nextBlockEndIndex = trackSegmentIndex;
		for (int i = 1; i < trackSegmentCount - 1; i++) {
			int cycledTrackSegmentIndex = (trackSegmentIndex + i) % trackSegmentCount;
			// Counted without the modulo, so the index can exceed the segment count and can be
			// compared with wrapped train positions. For example, with 10 segments, start 8 and a
			// block end at segment 0, steps reach 9 and then 10, and the method returns 11.
			nextBlockEndIndex++;
			if (!this.track.trackSegments[cycledTrackSegmentIndex].isConnectedToNextSegment) {
				break;
			}
			int nextCycledTrackSegmentIndex = (cycledTrackSegmentIndex + 1) % trackSegmentCount;
			if (this.track.trackSegments[cycledTrackSegmentIndex].isBlockSegment() &&
				((!this.track.trackSegments[nextCycledTrackSegmentIndex].isBlockSegment()) ||
					(this.track.trackSegments[cycledTrackSegmentIndex] is Station &&
						!(this.track.trackSegments[nextCycledTrackSegmentIndex] is Station)) ||
					(!(this.track.trackSegments[cycledTrackSegmentIndex] is Station) &&
						this.track.trackSegments[nextCycledTrackSegmentIndex] is Station))) {
				break;
			}
		}

		// When no stop condition is hit, the result is trackSegmentIndex + count - 1.
		int blockEndTrackSegmentIndex = nextBlockEndIndex + 1;

		return blockEndTrackSegmentIndex;
	}

	/// <summary>
	/// Checks wether there is track ahead of the train in this* segment.
	/// </summary>
	/// <returns><c>true</c>, if the necessary track length ahead of the train is available., <c>false</c> if not</returns>
	/// <param name="train">Train.</param>
	/// <param name="trackSegmentIndex">Track segment index.</param>
	public virtual bool isBlocked(Train train, int trackSegmentIndex) {
		// Returns true (hold the train) whenever the ride cannot operate; otherwise a lone train
		// is never held.
		if (canCurrentlyNotOperate()) {
			return true;
		}

		//if there is only one train, there is no train behind which could trigger the brakes
		if (track.trains.Count <= 1) {
			return false;
		}

		int trackSegmentCount = track.trackSegments.Count;

		//get the train in front of this one
		Train trainInfront = track.getNextTrain(train.trainNumber);
		// The backside of the train ahead is unwrapped by one full lap when it lies behind this
		// train. For example, with 10 segments, a train at 8.3 and the train ahead's back at 2.1,
		// the value becomes 12.1.
		float trainInfrontTrackDistance = trainInfront.currentBacksideTrackPosition;
		if (trainInfrontTrackDistance < train.currentTrackPosition) {
			trainInfrontTrackDistance += trackSegmentCount;
		}

		int nextBlockEndIndex = getNextBlockEndIndex(trackSegmentIndex);

		//if the track distance between the trains is smaller than the space so far covered,
		//trigger the brakes!
		if (trainInfrontTrackDistance < nextBlockEndIndex) {
			return true;
		} else {
			return false;
		}
	}

	public void startNewTrackingRun() {
		// Swaps the two buffers so the finished run becomes previousStatsDataPoints, then clears
		// the old previous list for reuse as the new current run; listeners are notified
		// afterward.
		List<DataPoint> tmp = this.previousStatsDataPoints;
		this.previousStatsDataPoints = this.statsDataPoints;
		this.statsDataPoints = tmp;
		this.statsDataPoints.Clear();
		
		if (OnNewStatsTrackingRunStarted != null) {
			OnNewStatsTrackingRunStarted();
		}
	}

	public override float gaugeInterest(IAttractionRider attractionRider) {
		float rating = base.gaugeInterest(attractionRider);
		// Scales interest by 1 to 1.5 based on excitement, then clamps it to 0..1. For example,
		// 0.6 with excitement 0.5 gives 0.75, and 0.8 with excitement 1 gives 1.2, clamped to 1.
		rating *= Mathf.Lerp(1, 1.5f, this.getExcitementRating());
		return Mathf.Clamp01(rating);
	}

	public override ResearchCategoryType getResearchCategory() {
		return ResearchCategoryType.TRACKED_RIDE;
	}

	/// <summary>
	/// Lets other code announce that train settings may have changed; nothing is raised when there
	/// are no subscribers.
	/// </summary>
	public void triggerOnTrainSettingsMightHaveChanged() {
		if (OnTrainSettingsMightHaveChanged != null) {
			OnTrainSettingsMightHaveChanged();
		}
	}

	/// <summary>
	/// Only one visualizer exists at a time: the previous one's GameObject is destroyed before a
	/// new GameObject with the requested component is created and linked to this ride.
	/// </summary>
	public T enableStatVisualizer<T>() where T : TrackedRideStatVisualizer {
		if (this.activeStatVisualizer != null) {
			// remove previous visualizer
			GameObject.Destroy(this.activeStatVisualizer.gameObject);
		}

		GameObject go = new GameObject("Visualizer");
		T visualizer = go.AddComponent<T>();
		visualizer.material = ScriptableSingleton<AssetManager>.Instance.trackedRideStatVisualizerMaterial;
		visualizer.trackedRide = this;

		this.activeStatVisualizer = visualizer;
		return visualizer;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		base.deserialize(context, values);
		
		// Saves older than savegameVersion 22 get the default lift speed, overriding whatever was
		// loaded.
		if (context.header.savegameVersion < 22) {
			//Set liftspeed for oldly built coasters
			this.liftSpeed = defaultLiftSpeed;
		}
	}

	#region STUFF

	/// <summary>
	/// Weights used when rating the ride. The Range bounds only limit the inspector sliders, not
	/// values set from code, and the HideInInspector fields cannot be edited in the inspector at
	/// all.
	/// </summary>
	[Header("Stats tracking")]
	public bool statsTrackLatG = true;
	[Range(0, 2)]
	public float positiveVertGMultiplierIntensity = 1;
	[Range(0, 2)]
	public float negativeVertGMultiplierIntensity = 1;
	[Range(0, 2)]
	public float peakLatGMultiplierIntensity = 1;
	[Range(0, 2)]
	public float decelerationMultiplierIntensity = 1;
	[Range(0, 2)]
	public float highestDropMultiplierIntensity = 1;
	[Range(0, 2)]
	public float inversionsMultiplierIntensity = 1;
	[Range(0, 2)]
	public float velocityMultiplierIntensity = 1;
	[Tooltip("How much does the average drop height affect the excitement gained from the number of drops?")]
	[Range(0, 1)]
	public float dropImportanceAverageHeight = 1;
	[Tooltip("How much does the intensity rating affect the overall excitement rating?")]
	[Range(0, 1)]
	public float excitementImportanceIntensity = 1;
	[Tooltip("How much does the ride length time affect the overall excitement rating?")]
	[HideInInspector]
	[Range(0, 1)]
	public float excitementImportanceRideLengthTime = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float dropsImportanceExcitement = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float inversionsImportanceExcitement = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float airtimeImportanceExcitement = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float velocityImportanceExcitement = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float accelerationImportanceExcitement = 1;
	[Range(0, 1)]
	[HideInInspector]
	public float averageLatGImportanceExcitement = 1;
	[Range(0, 2)]
	public float gForcesMultiplierNausea = 1;
	[Range(0, 2)]
	public float latGTimeMultiplierNausea = 1;
	[Range(0, 2)]
	public float inversionsMultiplierNausea = 1;
	[Range(0, 2)]
	public float dropsMultiplierNausea = 1;

	#endregion
	#endregion
}
