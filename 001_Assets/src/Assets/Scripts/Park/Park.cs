/*
 * Holds the whole state of one park: a grid of terrain patches drawn in land chunks of up to 20 by
 * 20 cells, per-cell person bins for spatial lookups, registries of people, guests, employees,
 * attractions, shops, zones and deliveries, and the park's open or closed state and view modes.
 * Awake creates the info, settings and campaign objects. For a park not loaded from a save,
 * Initialize builds the grid and data structures; for a loaded park, deserialize rebuilds them
 * from saved data. Each frame Update spawns guests on a random cooldown, redraws chunks with dirty
 * patches, batches one queued chunk, rebuilds dirty fences, raises week and month events and ticks
 * each person. Other objects keep the registries current through the add and remove methods, and
 * the setters raise events so listeners can follow state, name, zone, visibility and
 * underground-mode changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.IO;
using Fabric;
using System.Linq;

public class Park : SerializedMonoBehaviour, IOpinionableObject, IAdvertisable, ISerialized {
	
	/// <summary>
	/// Lower bound in seconds for the gap between guest spawns; recalculateNextGuestSpawnTime
	/// clamps each drawn cooldown into the range 2 to 90.
	/// </summary>
	const float minGuestSpawnCooldown = 2f;

	/// <summary>
	/// Width and depth in cells of a new park; spawnGuest also uses it as the exclusive upper bound
	/// of its random rolls, which gives integers 0 to 99.
	/// </summary>
	const int defaultSize = 100;
	[NonSerialized] public Walls walls;
	[NonSerialized] public SecurityPatrolTimes securityPatrolTimes;

	[NonSerialized] [SerializedReference] public WeatherController weatherController;

	[Serialized] private CameraSaveInfo savedCameraInfo;

	[Serialized] public bool isSandbox = false;
	[Serialized] public int xSize = defaultSize;
	[Serialized] public int zSize = defaultSize;
    [Serialized] public int ySize = 32;
	/// <summary>
	/// Height given to every corner of every patch by generateTerrain, and the height used for the
	/// fallback spawn position; unlike the three sizes it has no [Serialized] attribute.
	/// </summary>
	public int landHeight = 3;
	
	[ NonSerialized]
	[ Serialized]
	public JobAgency jobAgency = new JobAgency();
	public ReturningGuests returningGuests = new ReturningGuests();
	[Serialized]
	List<Zone> zones = new List<Zone>();
	[NonSerialized]
	public List<Spawn> spawns = new List<Spawn>();
	[Serialized]
	public LoanController loanController = new LoanController();
	[NonSerialized]
	public List<ITrashBagReceiver> trashBagReceivers = new List<ITrashBagReceiver>();
	[NonSerialized]
	public List<DeliveriesBuilding> deliveriesBuildings = new List<DeliveriesBuilding>();
	[NonSerialized]
	public List<DeliveriesPad> deliveriesPads = new List<DeliveriesPad>();
	[NonSerialized]
	public List<ParkEntrance> parkEntrances = new List<ParkEntrance>();
	[NonSerialized]
	public List<Shop> shops = new List<Shop>();
	[NonSerialized]
	public Dictionary<string, Color[]> employeeCostumeNameColorAssoc = new Dictionary<string, Color[]>();


	[Serialized] public CampaignRunner campaignRunner { get; set; }
	[Serialized] public MarketResearchCampaign.ResearchResults lastMarketResearchResults { get; set; }
	/// <summary>
	/// parkInfo supplies the overall rating that the guest cap, the value calculation and
	/// getSatisfactionRate all read.
	/// </summary>
	[Serialized] public ParkInfo parkInfo { get; private set; }
	public ParkSettings settings { get; private set; }
	public Scenario scenario { get; private set; }
	[Serialized] public State state { get; private set; }
	
	[Serialized] public string parkName { get; private set; }
	[Serialized] public string guid { get; private set; }

	/// <summary>
	/// One LandPatch per cell, indexed [x, z] and sized xSize by zSize; replaced wholesale by
	/// generateTerrain and by deserialize.
	/// </summary>
	private LandPatch[,] terrain;
	/// <summary>
	/// Chunk grid built by generateLandChunks; getLandChunkAt maps a cell to its chunk by integer
	/// division by 20.
	/// </summary>
	private LandChunk[,] landChunks;

	public Material terrainDepthOnlyMaterial;
	public Material terrainDepthResetMaterial;
	[SerializeField] public ParkEntrance parkEntranceGO;
	[SerializeField] public GameObject landChunkGO;
	[SerializeField] public GameObject[] overhangFlatGOs;
	[SerializeField] public GameObject overhangCornerGO;
	[SerializeField] public GameObject overhangSlopeLeftGO;
	[SerializeField] public GameObject overhangSlopeRightGO;
	[SerializeField] public GameObject overhangSlopeLeftHalfGO;
	[SerializeField] public GameObject overhangSlopeRightHalfGO;
	[SerializeField] public GameObject spawnGO;
	[SerializeField] public GameObject roadGO;
	[SerializeField] public GameObject billboardGO;
	[NonSerialized] public GameObject landChunksParent;
	[NonSerialized] public GameObject guestsParent;

	public int advertisementGuestIncreasement;

	private GameObject __fencesParent;
	/// <summary>
	/// Created on first access under the park's transform; Unity's overloaded null check also
	/// treats a destroyed object as null, so a destroyed container is recreated on the next access.
	/// </summary>
	public GameObject fencesParent
	{
		get {
			if (__fencesParent == null) {
				__fencesParent = new GameObject("Fences");
				__fencesParent.transform.parent = transform;
			}
			return __fencesParent;
		}
	}

	public bool hideSceneryEnabled { get; private set; } = false;
	public bool hidePathsEnabled { get; private set; } = false;
	public bool hideAttractionsEnabled { get; private set; } = false;

	private GameObject __unclassifiedParent = null;
	/// <summary>
	/// Created lazily in the same way as fencesParent.
	/// </summary>
	public GameObject unclassifiedParent
	{
		get {
			if (__unclassifiedParent == null) {
				__unclassifiedParent = new GameObject("Unclassified");
				__unclassifiedParent.transform.parent = transform;
			}
			return __unclassifiedParent;
		}
	}
	/// <summary>
	/// Last calendar week and month seen; -1 until Start reads the calendar, after which Update
	/// raises an event whenever Calendar reports a different value.
	/// </summary>
	private int currentMonth = -1;
	private int currentWeek = -1;

	/// <summary>
	/// Time.time after which Update may spawn the next guest; 0 until Start draws the first
	/// cooldown.
	/// </summary>
	private float nextGuestSpawnTime = 0f;

	/// <summary>
	/// One list per cell holding the persons whose position floors into that cell; updatePersonBin
	/// moves people between lists and the three neighbour queries read them.
	/// </summary>
	[NonSerialized] private List<Person>[,] personBins;

	/// <summary>
	/// Flags set elsewhere; Update checks them each frame and they are cleared by rebuildFences and
	/// renderDirtyLandChunks.
	/// </summary>
	[NonSerialized] public bool hasDirtyFences;
	[NonSerialized] public bool hasDirtyHeights;

	[NonSerialized] public BlockData blockData;
	[NonSerialized] public BlockData ghostBlockData;

	/// <summary>
	/// The underground view is on while either this user flag or the enforced flag is set; the
	/// enable and disable routines only act when the combined state actually flips.
	/// </summary>
	public bool undergroundModeUserRequestEnabled { get; private set; } = false;
	private bool undergroundModeEnforcedEnabled = false;

	/// <summary>
	/// Single material instance passed to every see-through material manager; it is created in
	/// Initialize, so updateSeeThroughObjectsMaterialAlpha must not run before that.
	/// </summary>
	private Material seeThroughMaterialInstance = null;

	/// <summary>
	/// Sets defaults before any save data is applied; state starts as OPENED, and deserialize may
	/// later replace settings with the ones stored in the savegame header.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		state = State.OPENED;

		parkInfo = new ParkInfo();
		settings = new ParkSettings();
		campaignRunner = new CampaignRunner();
	}
	
	public delegate void OnAttractionsVisibilityChangedHandler(bool hideAttractions);
	public event OnAttractionsVisibilityChangedHandler OnAttractionsVisibilityChanged;
	public delegate void OnGuestAddedHandler(Guest guest);
	public event OnGuestAddedHandler OnGuestAdded;
	public delegate void OnGuestEnteredHandler(Guest guest);
	public event OnGuestEnteredHandler OnGuestEntered;
	public delegate void OnGuestLeftHandler(Guest guest);
	public event OnGuestLeftHandler OnGuestLeft;
	public delegate void OnNameChangedHandler(string oldName, string newName);
	public event OnNameChangedHandler OnNameChanged;
	public delegate void OnPathsVisibilityChangedHandler(bool hidePaths);
	public event OnPathsVisibilityChangedHandler OnPathsVisibilityChanged;
	public delegate void OnSceneryVisibilityChangedHandler(bool hideScenery);
	public event OnSceneryVisibilityChangedHandler OnSceneryVisibilityChanged;
	/// <summary>
	/// setState invokes these handlers with the state the park had before the change, not the new
	/// one.
	/// </summary>
	public delegate void OnStateChangedHandler(State state);
	public event OnStateChangedHandler OnStateChanged;
	public event EventHandlers.OnSatisfactionRateChangedHandler OnSatisfactionRateChanged;
	public delegate void OnUndergroundModeEnabledChangedHandler(bool undergroundModeEnabled);
	public event OnUndergroundModeEnabledChangedHandler OnUndergroundModeEnabledChanged;
	public delegate void OnZoneAddedOrRemovedHandler();
	public event OnZoneAddedOrRemovedHandler OnZoneAddedOrRemoved;
	public delegate void OnZonesChangedHandler();
	public event OnZonesChangedHandler OnZonesChanged;

	/// <summary>
	/// isClosed treats both closed values as closed, while isClosedSendGuestsHome reports only the
	/// first.
	/// </summary>
	public enum State {
		CLOSED_SEND_GUESTS_HOME,
		CLOSED,
		OPENED,
	}

	/// <summary>
	/// Person bins, the guests container, the weather controller and the bird spawner are set up
	/// for every park; the data structures, default name, GUID, land chunks, flat terrain and empty
	/// scenario only for a park not loaded from a save, since for a loaded park deserialize builds
	/// those. Land chunks are generated before the terrain, and the final renderDirtyLandChunks
	/// draws whatever patches are flagged dirty at that point.
	/// </summary>
	public override void Initialize() {
		base.Initialize();

		// The instance must exist before the alpha update, which reads and writes its color.
		seeThroughMaterialInstance = new Material(AssetManager.Instance.seeThroughMaterial);
		updateSeeThroughObjectsMaterialAlpha();

		jobAgency.park = this;

		guestsParent = new GameObject("Guests");
		guestsParent.transform.parent = transform;

		createPersonBins();

		if (!isDeserialized) {
			setupDataStructures();

            parkName = I18N.GetString("Unnamed Park");

			assignParkGUID();

			generateLandChunks();
			generateTerrain();
            
            if(scenario == null)
                scenario = new Scenario();
        }
		// A loaded park whose save held no weather controller also gets a fresh one, so
		// weatherController is non-null when Initialize is called on the next line.
		if (!isDeserialized || weatherController == null) {
			weatherController = AssetManager.Instance.instantiatePrefab<WeatherController>(Prefabs.WeatherController);
		}
		weatherController.Initialize();

		EventManager.Instance.OnParkRatingChanged += onParkRatingChanged;

		loanController.initialize(this);

        // A loaded park may have no scenario, since deserialize copies it from the header even
        // when that is null.
        if(scenario != null)
            scenario.initialize();

        BirdFlockSpawner birdFlockSpawner = Instantiate<BirdFlockSpawner>(AssetManager.Instance.birdSpawnerGO);

		birdFlockSpawner.transform.parent = transform;

		renderDirtyLandChunks();
	}

	/// <summary>
	/// Does nothing when all four values already match. Otherwise bins, chunks and a flat terrain
	/// at the new landHeight are rebuilt, so earlier height edits are discarded;
	/// setupDataStructures runs last because Walls and SecurityPatrolTimes are sized from the new
	/// dimensions.
	/// </summary>
	public void resize(int x, int y, int z, int landHeight) {
		if (this.xSize == x && this.ySize == y && this.zSize == z && landHeight == this.landHeight)
			return;
		this.xSize = x;
		this.ySize = y;
		this.zSize = z;
		this.landHeight = landHeight;
		createPersonBins();
		generateLandChunks();
		generateTerrain();

		setupDataStructures();
	}
	
	/// <summary>
	/// Each patch starts flat with all four corner heights equal to landHeight. The second pass
	/// runs only after every cell of the array holds a patch, so no patch is initialized while
	/// later cells are still empty.
	/// </summary>
	private void generateTerrain() {
		terrain = new LandPatch[xSize, zSize];
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				LandPatch patch = new LandPatch();
				patch.h = new float[] { landHeight, landHeight, landHeight, landHeight };
				patch.x = x;
				patch.z = z;
				terrain[x, z] = patch;
			}
		}
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				terrain[x, z].Initialize();
			}
		}
	}

	/// <summary>
	/// Ten slots of initial capacity per cell; a default 100 by 100 park allocates 10,000 lists.
	/// </summary>
	private void createPersonBins() {
		personBins = new List<Person>[xSize, zSize];
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				personBins[x, z] = new List<Person>(10);
			}
		}
	}

	/// <summary>
	/// blockData and ghostBlockData are two separate instances built from this park; must run after
	/// xSize, ySize and zSize hold their final values.
	/// </summary>
	private void setupDataStructures() {
		blockData = new BlockData(this);
		ghostBlockData = new BlockData(this);
		walls = new Walls(xSize, zSize);
		securityPatrolTimes = new SecurityPatrolTimes(xSize, ySize, zSize);
	}

	/// <summary>
	/// The version checks are independent, so an old save can pass several: a version 1 save gets
	/// the trash dump, then the sidewalk, and, if it has no scenario, a new initialized one.
	/// </summary>
	public override void upgradeSavegame(SerializationContext context) {
		base.upgradeSavegame(context);
		if (context.header.savegameVersion == 1) {
			//add trash dump
			TrashDump trashDump = AssetManager.Instance.instantiatePrefab<TrashDump>(Prefabs.TrashDumpStandalone);
			// Placed on the highest corner of the patch at cell (5, 18).
			trashDump.transform.position = new Vector3(5, getTerrain(5, 18).getHighestHeight(), 18);
			trashDump.Initialize();
		}
		if (context.header.savegameVersion <= 16) {
			// Add a sidewalk.
			Path path = AssetManager.Instance.instantiatePrefab<Path>(Prefabs.Path);
			// Sidewalk path placed on the highest corner of the patch at cell (3, 0).
			int x = 3;
			int z = 0;
			path.pathStyleID = "sidewalk";
			path.transform.position = new Vector3(x, getTerrain(x, z).getHighestHeight(), z);
			path.Initialize();
		}
		if (scenario == null && context.header.savegameVersion <= 19) {
			scenario = new Scenario();
			scenario.initialize();
		}
	}

	/// <summary>
	/// The saved camera is used only when the camera controller is enabled and a save supplied it;
	/// otherwise the camera focuses on the first entrance, or on (10, 0, 10) when there is none.
	/// </summary>
	public override void Start() {
		base.Start();
		if (gameController.cameraController.enabled && savedCameraInfo != null) {
			gameController.cameraController.restoreFromSaveInfo(savedCameraInfo);
		} else {
			if (parkEntrances.Count > 0) {
				GameController.Instance.cameraController.focusOn(parkEntrances[0].transform.position);
			} else {
				GameController.Instance.cameraController.focusOn(new Vector3(10, 0, 10));
			}
		}

		ConnectivityMapper.Instance.triggerInstantRemapping();

		// Draws the first spawn cooldown so spawning starts with a random delay rather than at
		// once.
		recalculateNextGuestSpawnTime();
		parkInfo.onStartPlayingPark();
		AssetManager.Instance.onStartGame();
		SoundAssetManager.Instance.onStartGame();
		EventManager.Instance.RaiseOnGuestCountChanged(guests.Count);
		Settings.Instance.onStartGame();
		StartCoroutine(jobAgency.work());
		// Seeding week and month here keeps Update from raising change events on its first frame.
		currentWeek = Calendar.getWeek();
		currentMonth = Calendar.getMonth();
    }

	private void Update() {
		// A guest spawns only with the global switch on, the park open, the cooldown elapsed and
		// at least one spawn point; a new cooldown is drawn after each attempt, even when
		// spawnGuest returns null.
		if (Global.PERSON_SPAWN && !isClosed() && Time.time > nextGuestSpawnTime && spawns.Count > 0) {
			spawnGuest();
			recalculateNextGuestSpawnTime();
		}

		if (hasDirtyHeights)
			renderDirtyLandChunks();

		// At most one queued chunk is combined per frame, and none while any mouse button is held;
		// the rest wait in queue order.
		if (staticLandChunkBatchingQueue.Count > 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2)) {
			LandChunk chunk = staticLandChunkBatchingQueue[0];
			staticLandChunkBatchingQueue.RemoveAt(0);
			StaticBatchingUtility.Combine(chunk.gameObject);
		}

		if (hasDirtyFences) {
			rebuildFences();
		}

		// The month is compared only on a frame where the week changed, so a month event is always
		// raised right after a week event.
		if (Calendar.getWeek() != currentWeek) {
			currentWeek = Calendar.getWeek();
			EventManager.Instance.RaiseOnWeekChanged(currentWeek);

			if (Calendar.getMonth() != currentMonth) {
				currentMonth = Calendar.getMonth();
				EventManager.Instance.RaiseOnMonthChanged(currentMonth);
			}
		}

		// Shader time vector: x is raw time, y its cosine, z the sine of half the time, w zero.
		Shader.SetGlobalVector("_WaterTime", new Vector4(Time.time, Mathf.Cos(Time.time), Mathf.Sin(Time.time / 2), 0));

		// Each tick is wrapped on its own, so an exception from one person is logged and the
		// remaining people still tick this frame.
		for (int i = 0; i < people.Count; i++) {
			try {
				people[i].triggerTick();
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

        if(scenario != null)
		    scenario.update();

		campaignRunner.tick();
	}

	private void recalculateNextGuestSpawnTime() {
		// Mathf.Lerp clamps the multiplicator to 0..1, so the cap is scaled by a factor between
		// 0.25 and 1; with the multiplicator at 0.5 a cap of 135 becomes round(135 × 0.625) = 84.
		int maxGuests = Mathf.RoundToInt(calculateMaxGuestCount(true) * Mathf.Lerp(0.25f, 1f, settings.maxGuestMultiplicator));

		// On rainy days only a quarter of the guests visit:
		if (GameController.Instance.park.weatherController.IsRaining) {
			// Integer division: 84 becomes 21.
			maxGuests = maxGuests / 4;
		}

		// The gap to the cap, kept at least 1 so the division below stays finite when the park is
		// at or over its cap. With a cap of 21 and 11 guests, lack is 10 and expNumPerMinute is
		// 300 / 10 = 30; the fuller the park, the smaller lack and the larger this parameter.
		int lack = Mathf.Max(1, maxGuests - guests.Count);
		float expNumPerMinute = (1f / lack) * 60 * 5;

		// The random cooldown comes from Utility.expovariate with that parameter and is then
		// clamped to the 2 to 90 second range.
		float cooldown = Utility.expovariate(expNumPerMinute);

		cooldown = Mathf.Clamp(cooldown, minGuestSpawnCooldown, 90f);
		nextGuestSpawnTime = Time.time + cooldown;
	}

	/// <summary>
	/// Only attractions whose queue can be entered count. Example: two such attractions with
	/// excitement 0.5 each and an overall rating of 0.8 give (1.0 × 150 × 0.8 + 15) = 135,
	/// truncated to int, plus advertisementGuestIncreasement when includingCampaign is true; with
	/// no open attractions the base is 15.
	/// </summary>
	public int calculateMaxGuestCount(bool includingCampaign = true) {
		float paramSum = 0f;
		foreach (var attraction in attractions) {
			if (!attraction.queueCanBeEntered())
				continue;
			paramSum += attraction.getExcitementRating();
		}
		int maxGuests = (int)(paramSum * 150f * parkInfo.getOverallRating() + 15f);
		if (includingCampaign)
			maxGuests += advertisementGuestIncreasement;
		return maxGuests;
	}
	/// <summary>
	/// Returns null without spawn points, and also when the spawned person is not a Guest.
	/// Properties are set before Initialize so that Initialize runs with them in place.
	/// </summary>
	public Guest spawnGuest() {
		if (spawns.Count > 0) {
			Prefabs prefab = Prefabs.Guest;
			Guest guest = spawnUnInitializedPerson(prefab) as Guest;
			if (guest != null) {
				// If guest is a returning guest - apply the appropriate properties
				if (UnityEngine.Random.Range(0, defaultSize) <= 5) {
					guest.uniqueID = UniquePersonManager.Instance.getRandomAvailableUniquePersonId();
				}
				else if (UnityEngine.Random.Range(0, defaultSize) <= 0) {
					ReturningGuests.ReturningGuest returningGuest = returningGuests.retrieveReturningGuest();
					// When retrieveReturningGuest yields null the guest continues as an ordinary
					// new guest.
					if (returningGuest != null)
					{
						guest.seed = returningGuest.seed;
						guest.uniqueID = returningGuest.uniqueID;
						guest.visits = returningGuest.visits;

						guest.setIsFavorite(returningGuest.isFavorite);

						guest.triggerExperienceNotifications = returningGuest.triggerExperienceNotifications;

						guest.forename = returningGuest.forename;
						guest.surname = returningGuest.surname;
						guest.nickname = returningGuest.nickname;
					}
				}
				guest.Initialize();
			}
			return guest;
		}
		return null;   //couldn't spawn
	}

	/// <summary>
	/// Without spawn points the person is placed at the centre of cell (0, 0), half a unit above
	/// landHeight; otherwise at the position and rotation of one spawn chosen uniformly. Callers
	/// must call Initialize themselves, as spawnGuest and spawnPerson do.
	/// </summary>
	public Person spawnUnInitializedPerson(Prefabs prefab) {
		Vector3 position = new Vector3(0.5f, landHeight + 0.5f, 0.5f);
		Quaternion rotation = Quaternion.identity;
		if (spawns.Count > 0) {
			int index = UnityEngine.Random.Range(0, spawns.Count);
			Spawn spawn = spawns[index];
			position = spawn.transform.position;
			rotation = spawn.transform.rotation;
		}
		return AssetManager.Instance.instantiatePrefab<Person>(prefab, position, rotation);
	}

	public Person spawnPerson(Prefabs prefab) {
		Person person = spawnUnInitializedPerson(prefab);
		if (person != null) {
			person.Initialize();
		}
		return person;
	}

	/// <summary>
	/// person.bin always names the list the person was last added to. A position outside the grid,
	/// including a y below 0 or at or above ySize, leaves the person in no list while person.bin
	/// still references the list they were just removed from. Example: position (12.7, 3, 4.2)
	/// lands in bin [12, 4].
	/// </summary>
	public void updatePersonBin(Person person) {
		if (person.bin != null) {
			person.bin.Remove(person);
		}
		Vector3 position = person.transform.position;
		if (isValidPosition(position)) {
			List<Person> bin = personBins[Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z)];
			person.bin = bin;
			bin.Add(person);
		}
	}

	/// <summary>
	/// Example: x = 5.5 and distance 1 read cells 4 to 7 (floor of 4.5, ceiling of 6.5), clamped to
	/// the grid. Everyone in that square of cells is returned with no distance check, so callers
	/// needing a true radius must filter; personList is cleared first so it can be reused between
	/// calls.
	/// </summary>
	public void getNearbyPersons(Vector3 position, float distance, List<Person> personList) {
		personList.Clear();
		int minX = Mathf.Max(0, Mathf.FloorToInt(position.x - distance));
		int maxX = Mathf.Min(xSize - 1, Mathf.CeilToInt(position.x + distance));
		int minZ = Mathf.Max(0, Mathf.FloorToInt(position.z - distance));
		int maxZ = Mathf.Min(zSize - 1, Mathf.CeilToInt(position.z + distance));
		for (int x = minX; x <= maxX; x++) {
			for (int z = minZ; z <= maxZ; z++) {
				personList.AddRange(personBins[x, z]);
			}
		}
	}
	
	/// <summary>
	/// Reads only the cells under the two endpoints, not cells between them; the second cell is
	/// skipped when both points floor to the same cell, so nobody is listed twice, and cells
	/// outside the grid add nothing.
	/// </summary>
	public void getPersonsFromBins(Vector3 positionA, Vector3 positionB, List<Person> personList) {
		personList.Clear();

		int xPositionA = Mathf.FloorToInt(positionA.x);
		int zPositionA = Mathf.FloorToInt(positionA.z);
		
		if (isValidPosition(xPositionA, zPositionA)) {
			personList.AddRange(personBins[xPositionA, zPositionA]);
		}

		int xPositionB = Mathf.FloorToInt(positionB.x);
		int zPositionB = Mathf.FloorToInt(positionB.z);
		
		if (xPositionB != xPositionA || zPositionB != zPositionA) {
            if (isValidPosition(xPositionB, zPositionB)) {
				personList.AddRange(personBins[xPositionB, zPositionB]);
            }
		}
	}

	/// <summary>
	/// Inside the grid this is a read-only view of the live bin, so its contents change as people
	/// move; outside the grid a new empty list is returned.
	/// </summary>
	public IList<Person> getPersonsFromBin(Vector3 position) {
		int x = Mathf.FloorToInt(position.x);
		int z = Mathf.FloorToInt(position.z);
		if (!isValidPosition(x, z)) {
			return new List<Person>();
		} else {
			return personBins[x, z].AsReadOnly();
		}
	}

	/// <summary>
	/// Deliveries appear at the first spawn point, or at the origin when the park has none.
	/// </summary>
	public Vector3 getResourceDeliveryPosition() {
		if (spawns.Count == 0) return Vector3.zero;
		return spawns[0].transform.position;
	}

	/// <summary>
	/// Registries kept by the add and remove methods below; each add ignores duplicates and each
	/// remove ignores items that are not present.
	/// </summary>
	private List<ResourceDelivery> resourceDeliveries = new List<ResourceDelivery>();
	private List<Person> people = new List<Person>();
	private List<Guest> guests = new List<Guest>();
	private List<Employee> employees = new List<Employee>();
	
	private List<Attraction> attractions = new List<Attraction>();
	private List<UtilityBuilding> utilityBuildings = new List<UtilityBuilding>();

	/// <summary>
	/// Integer division by the chunk size, so cell (45, 19) maps to chunk [2, 0]; there is no
	/// bounds check of its own.
	/// </summary>
	public LandChunk getLandChunkAt(int x, int z) {
		return landChunks[x / 20, z / 20];
	}

	/// <summary>
	/// Makes 80 random bumps with a side of 1 to 4 cells, starting at x from 5 and z from 7; cells
	/// past the grid edge are skipped because getTerrain returns null for them. Each pass raises
	/// corners 0 to 2 of every patch in the square by one and then calls smoothChangeHeight on
	/// corner 3 along the square's first column.
	/// </summary>
	public void addTestLandscape() {
		for (int i = 0; i < 80; i++) {
			int x = UnityEngine.Random.Range(5, xSize - 1);
			int z = UnityEngine.Random.Range(7, zSize - 1);
			int mountain = UnityEngine.Random.Range(1, 5);
			for (int k = 0; k < UnityEngine.Random.Range(1, 3); k++) {
				for (int xx = x; xx < x + mountain; xx++) {
					for (int zz = z; zz < z + mountain; zz++) {
						LandPatch terrain = getTerrain(xx, zz);
						if (terrain == null)
							continue;
						terrain.changeHeight(0, 1);
						terrain.changeHeight(1, 1);
						terrain.changeHeight(2, 1);
					}
				}
				for (int zz = z; zz < z + mountain; zz++) {
					LandPatch terrain = getTerrain(x, zz);
					if (terrain == null)
						continue;
					terrain.smoothChangeHeight(this, 3, 1);
				}
			}
		}
		renderDirtyLandChunks();
	}

	/// <summary>
	/// Setting the current state again does nothing and raises no event.
	/// </summary>
	public void setState(State newState) {
		if (state == newState) return;
		State oldState = state;
		state = newState;
		if (OnStateChanged != null) OnStateChanged(oldState);
	}

	public bool isClosed() {
		return state == State.CLOSED || state == State.CLOSED_SEND_GUESTS_HOME;
	}
	public bool isClosedSendGuestsHome() {
		return state == State.CLOSED_SEND_GUESTS_HOME;
	}
	
	/// <summary>
	/// Raises OnNameChanged even when the new name equals the old one.
	/// </summary>
	public void setParkName(string parkName) {
		string oldParkName = this.parkName;
		this.parkName = parkName;

		if (OnNameChanged != null) OnNameChanged(oldParkName, parkName);
	}

    public string getAdvertisingName() {
        return this.parkName;
    }
	
	/// <summary>
	/// Outside the grid this returns the zero vector, so getHeightAt gives 0 there.
	/// </summary>
	public Vector3 getTerrainPointAt(Vector3 position) {
		LandPatch terrain = getTerrain(position);
		if (terrain == null) {
			return Vector3.zero;
		}
		return terrain.getPoint(position);
	}

	public float getHeightAt(Vector3 position) {
		return getTerrainPointAt(position).y;
	}
	
	/// <summary>
	/// Outside the grid the normal defaults to straight up.
	/// </summary>
	public Vector3 getNormalAt(Vector3 position) {
		LandPatch terrain = getTerrain(position);
		if (terrain == null) {
			return Vector3.up;
		}
		return terrain.getNormal(position);
	}

	//assumes int dx, int dy and int dz are tile positions
	public LandPatch getTerrain(Vector3 position, int dx, int dy, int dz) {
		// dy is added for symmetry, but the lookup below reads only x and z.
		position.x = position.x + dx;
		position.y = position.y + dy;
		position.z = position.z + dz;
		return getTerrain(position);
	}
    
	//assumes position is a tile position
	public LandPatch getTerrain(Vector3 position) {
		// The small offset absorbs float error just below a cell border: 2.99999 becomes 3.00009
		// and floors to 3 instead of 2.
		return getTerrain(Mathf.FloorToInt(position.x + 0.0001f), Mathf.FloorToInt(position.z + 0.0001f));
	}

	public LandPatch getTerrain(int x, int z) {
		// y is passed as 0, so only x and z are really checked here, given ySize is above zero.
		if (!isValidPosition(x, 0, z))
			return null;
		return terrain[x, z];
	}

	/// <summary>
	/// The position must lie inside the grid on all three axes; then building is allowed everywhere
	/// when the global flag is set or in the scenario editor, otherwise only on owned patches.
	/// </summary>
	public bool isValidBuildPosition(Vector3 position) {
		if (!isValidPosition(position))
			return false;
		return Global.CAN_BUILD_OUTSIDE_PARKBOUNDS || gameController.isInScenarioEditor || getTerrain(position).Ownership == LandPatch.OwnershipState.OWNED;
	}

	public bool isValidPosition(Vector3 position) {
		return isValidPosition(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), Mathf.FloorToInt(position.z));
	}

	/// <summary>
	/// Clamps to the last cell's lower edge as a float: in a 100-wide park x = 150.3 becomes 99,
	/// and x = 99.5 stays 99.5.
	/// </summary>
	public Vector3 clampToValidPosition(Vector3 position) {
		position.x = Mathf.Clamp(position.x, 0, xSize - 1);
		position.y = Mathf.Clamp(position.y, 0, ySize - 1);
		position.z = Mathf.Clamp(position.z, 0, zSize - 1);
		return position;
	}

	public bool isValidPosition(int x, int y, int z) {
		return x >= 0 && x < xSize && y >= 0 && y < ySize && z >= 0 && z < zSize;
	}
	public bool isValidPosition(int x, int z) {
		return x >= 0 && x < xSize && z >= 0 && z < zSize;
	}

	/// <summary>
	/// Also called on load when the save holds no GUID.
	/// </summary>
	private void assignParkGUID() {
		guid = Guid.NewGuid().ToString();
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values) {
		base.serialize(context, values);

		// Camera info is written only when the controller is enabled, matching Start, which
		// restores it only in that case.
		if (gameController.cameraController.enabled) {
			savedCameraInfo = gameController.cameraController.getSaveInfo();
			values["savedCameraInfo"] = Serializer.serialize(context, savedCameraInfo);
		}
		
		// Flattens the grid with index x × zSize + z; with zSize 100, cell (2, 3) goes to slot
		// 203. deserialize reads the same order back, so both must agree.
		LandPatch[] patches = new LandPatch[xSize * zSize];
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				patches[x * zSize + z] = terrain[x,z];
			}
		}

		string base64;
		// Terrain is stored as a protobuf stream encoded as a base64 string under "patches";
		// returning guests below use the same encoding.
		using (var stream = new MemoryStream()) {
			ProtoBuf.Serializer.Serialize(stream, patches);
			stream.Flush();
			stream.Position = 0;
			base64 = Convert.ToBase64String(stream.ToArray());
		}

		values.Add("patches", base64);

		using (var stream = new MemoryStream()) {
			ProtoBuf.Serializer.Serialize(stream, returningGuests);
			stream.Flush();
			stream.Position = 0;
			base64 = Convert.ToBase64String(stream.ToArray());
		}
		values.Add("returningGuests", base64);

		// Costume colors become a map from costume name to a list of serializable color values,
		// one entry per color in the array.
		Dictionary<string, object> employeeColorsSerialized = new Dictionary<string, object>();
		foreach (var name in employeeCostumeNameColorAssoc.Keys) {
			var colors = employeeCostumeNameColorAssoc[name];
			var serializedColors = new List<object>();
			for(int i = 0; i < colors.Length; i++) {
				serializedColors.Add(Serializer.makeSerializable(colors[i]));
			}
			employeeColorsSerialized[name] = serializedColors;
		}
		values.Add("employeeColors", employeeColorsSerialized);
	}

	/// <summary>
	/// Data structures and land chunks are built first from the sizes already held at this point.
	/// Settings and scenario come from the savegame header only in the savegame context; the
	/// scenario is taken even when null, which upgradeSavegame may then fill for old versions.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		base.deserialize(context, values);
		setupDataStructures();
		generateLandChunks();
		// Do not deserialize the ParkSettings in the scenario editor as the park name would be lost once a custom scenario is played
		if (context.isContext(SerializationContext.Context.Savegame)) {
			SavegameHeader serializedData = context.header as SavegameHeader;
			if (serializedData.parkSettings != null) {
				settings = serializedData.parkSettings;
			}

			scenario = serializedData.scenario;
		}

		LandPatch[] patches;
		byte[] serialized = Convert.FromBase64String((string)values["patches"]);
		using (var stream = new MemoryStream(serialized)) {
			stream.Seek(0, SeekOrigin.Begin);
			patches = ProtoBuf.Serializer.Deserialize<LandPatch[]>(stream);
		}
		// Each patch's x and z are rewritten from its slot, so the grid coordinates never depend
		// on values stored in the patch.
		terrain = new LandPatch[xSize, zSize];
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				LandPatch patch = patches[x * zSize + z];
				patch.x = x;
				patch.z = z;
				terrain[x, z] = patch;
			}
		}
		for (int x = 0; x < xSize; x++) {
			for (int z = 0; z < zSize; z++) {
				LandPatch terrain = this.terrain[x, z];
				terrain.Initialize();
				// Saves older than version 3 kept ownership as a plain flag; it is converted to
				// the OWNED state, and patches without it keep their loaded Ownership.
				if (context.header.savegameVersion < 3) {
					if (terrain.OBSOLETE__owned) {
						terrain.Ownership = LandPatch.OwnershipState.OWNED;
					}
				}
			}
		}
		// Draws the chunks of patches that come back flagged dirty and notifies terraform
		// listeners around them.
		renderDirtyLandChunks();
		
		// Both keys are optional, so saves written without them still load with the defaults.
		if (values.ContainsKey("returningGuests")) {
			serialized = Convert.FromBase64String((string)values["returningGuests"]);
			using (var stream = new MemoryStream(serialized)) {
				stream.Seek(0, SeekOrigin.Begin);
				returningGuests = ProtoBuf.Serializer.Deserialize<ReturningGuests>(stream);
			}
		}
		if (values.ContainsKey("employeeColors")) {
			var employeeColorsSerialized = (Dictionary<string, object>)values["employeeColors"];
			foreach (string name in employeeColorsSerialized.Keys) {
				// Exists
				if (AssetManager.Instance.getReferenceableScriptableObject<EmployeeCostume>(name) != null) {
					// Colors are restored only for costume names that still resolve to an asset;
					// entries for unknown names are dropped.
					var serializedColors = (List<object>)(employeeColorsSerialized[name]);
					List<Color> colorList = new List<Color>();
					foreach (object colorObj in serializedColors) {
						colorList.Add(Serializer.deserializeColor(colorObj));
					}
					employeeCostumeNameColorAssoc[name] = colorList.ToArray();
				}
			} 
		}
		// A save with an empty or missing GUID gets a fresh one here.
		if (String.IsNullOrEmpty(guid)) {
			assignParkGUID();
		}

		if (context.header.savegameVersion < 21) {
			// Savegames older than 21 were never created within scenarios.
			isSandbox = true;
		}
	}

	/// <summary>
	/// Destroys any previous container and its chunks before building new ones. Chunk counts are
	/// rounded up: xSize 105 gives 6 columns, the last with fromX 100 and toX 105.
	/// </summary>
	private void generateLandChunks() {
		if (landChunksParent != null) {
			GameObject.Destroy(landChunksParent);
		}
		
		landChunksParent = new GameObject("LandChunks");
		landChunksParent.transform.parent = transform;
		
		int chunksX = Mathf.CeilToInt((float)xSize / 20);
		int chunksZ = Mathf.CeilToInt((float)zSize / 20);
		landChunks = new LandChunk[chunksX, chunksZ];
		
		for (int cx = 0; cx < chunksX; cx++) {
			for (int cz = 0; cz < chunksZ; cz++) {
				LandChunk chunk = UnityEngine.Object.Instantiate(landChunkGO).GetComponent<LandChunk>();
				chunk.fromX = cx * 20;
				chunk.toX = Mathf.Min(cx * 20 + 20, xSize);
				chunk.fromZ = cz * 20;
				chunk.toZ = Mathf.Min(cz * 20 + 20, zSize);
				chunk.transform.parent = landChunksParent.transform;
				landChunks[cx, cz] = chunk;
			}
		}
	}

	/// <summary>
	/// Every patch flows before any patch renders, so rendering sees the results of the whole step
	/// rather than a half-updated grid.
	/// </summary>
	public void flowWater() {
		foreach (LandPatch terrain in this.terrain) {
			terrain.flowWater();
		}
		foreach (LandPatch terrain in this.terrain) {
			terrain.renderWater();
		}
	}

	/// <summary>
	/// The HashSet renders each chunk once however many of its patches are dirty. Dirty flags are
	/// cleared only after rendering, then the terraform listeners near the changed patches are
	/// notified and the park flag reset.
	/// </summary>
	private void renderDirtyLandChunks() {
		List<LandPatch> dirtyPatches = new List<LandPatch>();
		HashSet<LandChunk> dirtyLandChunks = new HashSet<LandChunk>();
		foreach (var patch in terrain) {
			if (patch.HeightDirty) {
				dirtyPatches.Add(patch);
				dirtyLandChunks.Add(patch.landChunk);
			}
		}
		foreach (var dirtyChunk in dirtyLandChunks) {
			dirtyChunk.render();
		}
		foreach (var dirtyPatch in dirtyPatches) {
			dirtyPatch.HeightDirty = false;
		}

		triggerTerraformListeners(dirtyPatches.ToArray());

		hasDirtyHeights = false;
	}

	/// <summary>
	/// Builds the bounding box of the given patches, widened by one cell on every side and spanning
	/// the full height 0 to ySize. Example: patches at (10, 4) and (12, 7) give a box from (9, 0,
	/// 3) to (13, ySize, 8). Every listener found on a colliding object or its parents is collected
	/// in a set, so each is called once.
	/// </summary>
	public void triggerTerraformListeners(params LandPatch[] landPatches) {
		HashSet<ITerraformListener> affectedListeners = new HashSet<ITerraformListener>();

		int fromX = xSize;
		int toX = 0;
		int fromZ = zSize;
		int toZ = 0;
		foreach (var landPatch in landPatches) {
			fromX = Mathf.Min(fromX, landPatch.x);
			toX = Mathf.Max(toX, landPatch.x);
			fromZ = Mathf.Min(fromZ, landPatch.z);
			toZ = Mathf.Max(toZ, landPatch.z);
		}

		fromX -= 1;
		fromZ -= 1;
		toX += 1;
		toZ += 1;

		List<GameObject> list = new List<GameObject>();
		Bounds bounds = new Bounds();
		bounds.SetMinMax(new Vector3(fromX, 0, fromZ), new Vector3(toX, ySize, toZ));
		Collisions.Instance.getColliding(list, bounds, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Support);
		for (int i = 0; i < list.Count; i++) {
			foreach (ITerraformListener listener in list[i].GetComponentsInParent<ITerraformListener>()) {
				affectedListeners.Add(listener);
			}
		}

		foreach (ITerraformListener listener in affectedListeners) {
			listener.onTerraformed();
		}
	}
	
	/// <summary>
	/// Clears each patch's HeightDirty flag and queries a 1 by 100 by 1 column around its centre;
	/// listeners found through several patches are still called only once.
	/// </summary>
	public void triggerWaterChangedListeners(params LandPatch[] landPatches) {
		HashSet<IWaterChangedListener> affectedListeners = new HashSet<IWaterChangedListener>();

		List<GameObject> list = new List<GameObject>();

		foreach (LandPatch landPatch in landPatches)
		{
			landPatch.HeightDirty = false;

			Bounds bounds = new Bounds(landPatch.CenterPosition, new Vector3(1,100,1));
			Collisions.Instance.getColliding(list, bounds, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Support);
			for (int i = 0; i < list.Count; i++) {
				foreach (IWaterChangedListener listener in list[i].GetComponentsInParent<IWaterChangedListener>()) {
					affectedListeners.Add(listener);
				}
			}
		}

		foreach (IWaterChangedListener listener in affectedListeners) {
			listener.onWaterChanged();
		}
	}

	private List<LandChunk> staticLandChunkBatchingQueue = new List<LandChunk>();

	/// <summary>
	/// A chunk already queued is not added again; Update drains the queue one chunk per frame.
	/// </summary>
	public void addLandChunkToBatchingQueue(LandChunk landChunk) {
		if (!staticLandChunkBatchingQueue.Contains(landChunk)) {
			staticLandChunkBatchingQueue.Add(landChunk);
		}
	}

	/// <summary>
	/// Scans the whole grid and rebuilds only patches flagged FencesDirty, clearing each flag and
	/// then the park-wide one.
	/// </summary>
	private void rebuildFences() {
		foreach (var patch in terrain) {
			if (patch.FencesDirty) {
				patch.rebuildFences();
				patch.FencesDirty = false;
			}
		}
		this.hasDirtyFences = false;
	}
	
	public bool isInUndergroundMode() {
		if (undergroundModeUserRequestEnabled || undergroundModeEnforcedEnabled) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// True when the terrain at that cell rises more than 0.1 above the given point, meaning the
	/// point is underground; outside the grid it is false.
	/// </summary>
	public bool shouldEnableUndergroundMode(Vector3 position) {
		LandPatch landPatch = getTerrain(position);
		if (landPatch != null) {
			if (landPatch.getPoint(position).y > position.y + 0.1f) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Sets or clears the enforced flag from the position; a user request still keeps the view on
	/// when enforcement is cleared.
	/// </summary>
	public void checkForceEnableUndergroundMode(Vector3 position) {
		if (shouldEnableUndergroundMode(position)) {
			forceEnableUndergroundMode();
		} else {
			forceDisableUndergroundMode();
		}
	}
	
	/// <summary>
	/// The flag is recorded even when the view is already on, so a later forced disable leaves the
	/// view on.
	/// </summary>
	public void userRequestEnableUndergroundMode() {
		bool undergroundModeWasEnabled = isInUndergroundMode();
		undergroundModeUserRequestEnabled = true;
		if (undergroundModeWasEnabled) {
			return;
		}
		enableUndergroundMode();
	}
	
	/// <summary>
	/// Example: with both flags set, a user disable clears only the user flag;
	/// disableUndergroundMode then finds the enforced flag still set and changes nothing.
	/// </summary>
	public void userRequestDisableUndergroundMode() {
		bool undergroundModeWasEnabled = isInUndergroundMode();
		undergroundModeUserRequestEnabled = false;
		if (!undergroundModeWasEnabled) {
			return;
		}
		disableUndergroundMode();
	}

	public void forceEnableUndergroundMode() {
		bool undergroundModeWasEnabled = isInUndergroundMode();
		undergroundModeEnforcedEnabled = true;
		if (undergroundModeWasEnabled) {
			return;
		}
		enableUndergroundMode();
	}
	
	public void forceDisableUndergroundMode() {
		bool undergroundModeWasEnabled = isInUndergroundMode();
		undergroundModeEnforcedEnabled = false;
		if (!undergroundModeWasEnabled) {
			return;
		}
		disableUndergroundMode();
	}

	/// <summary>
	/// The guard ensures work is done only while at least one flag is set. Patches and chunks
	/// switch to the underground material, existing objects tagged Tunnel turn transparent, and
	/// listeners receive the new combined state.
	/// </summary>
	private void enableUndergroundMode()
	{
		if (!isInUndergroundMode())
			return;

		foreach (LandPatch landPatch in terrain)
		{
			landPatch.onEnableUndergroundMode();
		}

		foreach (LandChunk landChunk in landChunks)
		{
			Utility.attachMaterialManager(landChunk.transform, "UndergroundTerrainMaterial", AssetManager.Instance.undergroundViewTerrainMaterial);
		}

		var gameObjects = GameObject.FindGameObjectsWithTag("Tunnel");
		foreach (GameObject gameObject in gameObjects)
		{
			turnTunnelTransparent(gameObject);
		}

		if (OnUndergroundModeEnabledChanged != null)
		{
			OnUndergroundModeEnabledChanged(isInUndergroundMode());
		}
	}

	/// <summary>
	/// Only Deco objects present at the time of the call receive or lose the see-through material
	/// manager. Setting the current value again does nothing and raises no event; setHidePaths and
	/// setHideAttractions follow the same pattern.
	/// </summary>
	public void setHideScenery(bool hideSceneryEnabled) {
		if (this.hideSceneryEnabled == hideSceneryEnabled) {
			return;
		}
		this.hideSceneryEnabled = hideSceneryEnabled;

		List<SerializedMonoBehaviour> objList = new List<SerializedMonoBehaviour>();
		if (hideSceneryEnabled) {
			foreach (var serializedObject in gameController.getSerializedObjects()) {
				if (serializedObject is Deco) {
					objList.Clear();
					serializedObject.retrieveObjectsBelongingToThis(objList);
					foreach (var obj in objList) {
						Utility.attachMaterialManagerByObject(obj, "SeeThroughDecoMaterial", seeThroughMaterialInstance);
					}
				}
			}
		} else {
			foreach (var serializedObject in gameController.getSerializedObjects()) {
				if (serializedObject is Deco) {
					objList.Clear();
					serializedObject.retrieveObjectsBelongingToThis(objList);
					foreach (var obj in objList) {
						Utility.destroyMaterialManagerByObject(obj, "SeeThroughDecoMaterial");
					}
				}
			}
		}

		if (OnSceneryVisibilityChanged != null)	{
			OnSceneryVisibilityChanged(hideSceneryEnabled);
		}
	}
	
	/// <summary>
	/// Same as setHideScenery but for Path objects, under a separate material manager name so both
	/// can be active at once.
	/// </summary>
	public void setHidePaths(bool hidePathsEnabled) {
		if (this.hidePathsEnabled == hidePathsEnabled) {
			return;
		}
		this.hidePathsEnabled = hidePathsEnabled;
		
		List<SerializedMonoBehaviour> objList = new List<SerializedMonoBehaviour>();
		if (hidePathsEnabled) {
			foreach (var serializedObject in gameController.getSerializedObjects()) {
				if (serializedObject is Path) {
					objList.Clear();
					serializedObject.retrieveObjectsBelongingToThis(objList);
					foreach (var obj in objList) {
						Utility.attachMaterialManagerByObject(obj, "SeeThroughPathsMaterial", seeThroughMaterialInstance);
					}
				}
			}
		} else {
			foreach (var serializedObject in gameController.getSerializedObjects()) {
				if (serializedObject is Path) {
					objList.Clear();
					serializedObject.retrieveObjectsBelongingToThis(objList);
					foreach (var obj in objList) {
						Utility.destroyMaterialManagerByObject(obj, "SeeThroughPathsMaterial");
					}
				}
			}
		}

		if (OnPathsVisibilityChanged != null) {
			OnPathsVisibilityChanged(hidePathsEnabled);
		}
	}

	/// <summary>
	/// Walks the park's own attractions list instead of all serialized objects.
	/// </summary>
	public void setHideAttractions(bool hideAttractionsEnabled) {
		if (this.hideAttractionsEnabled == hideAttractionsEnabled) {
			return;
		}
		this.hideAttractionsEnabled = hideAttractionsEnabled;
		
		List<SerializedMonoBehaviour> objList = new List<SerializedMonoBehaviour>();
		if (hideAttractionsEnabled) {
			foreach (var attraction in attractions)
			{
				objList.Clear();
				attraction.retrieveObjectsBelongingToThis(objList);
				foreach (var obj in objList) {
					Utility.attachMaterialManagerByObject(obj, "SeeThroughAttractionsMaterial", seeThroughMaterialInstance);
				}
			}
		} else {
			foreach (var attraction in attractions)
			{
				objList.Clear();
				attraction.retrieveObjectsBelongingToThis(objList);
				foreach (var obj in objList) {
					Utility.destroyMaterialManagerByObject(obj, "SeeThroughAttractionsMaterial");
				}
			}
		}

		if (OnAttractionsVisibilityChanged != null) {
			OnAttractionsVisibilityChanged(hideAttractionsEnabled);
		}
	}

	/// <summary>
	/// Stores the value in Settings so it outlives the park, then reapplies it to the shared
	/// material.
	/// </summary>
	public void setSeeThroughObjectAlpha(float alpha)
	{
		Settings.Instance.seeThroughObjectsAlpha = alpha;
		updateSeeThroughObjectsMaterialAlpha();
	}

	private void updateSeeThroughObjectsMaterialAlpha()
	{
		Color color = seeThroughMaterialInstance.color;
		// The setting selects between the two alpha limits; 0.5 gives about 0.094, and values
		// outside 0..1 are clamped by Lerp.
		color.a = Mathf.Lerp(0.03137255f, 0.15686275f, Settings.Instance.seeThroughObjectsAlpha);
		seeThroughMaterialInstance.color = color;
	}
	
	/// <summary>
	/// Tunnels created while the underground view is on are made transparent at once, since
	/// enableUndergroundMode only reaches tunnels that already exist.
	/// </summary>
	public void onAddedTunnelObject(GameObject tunnelObject) {
		if (isInUndergroundMode()) {
			turnTunnelTransparent(tunnelObject);
		}
	}
	
	private void turnTunnelTransparent(GameObject tunnelObject) {
		Utility.attachMaterialManager(tunnelObject.transform, "TunnelTransparency", AssetManager.Instance.undergroundViewTerrainMaterial);
	}
	
	/// <summary>
	/// Returns while either flag is still set, so the view turns off only when both are clear; then
	/// undoes each step of enableUndergroundMode.
	/// </summary>
	private void disableUndergroundMode() {
		if (isInUndergroundMode()) {
			return;
		}
		
		foreach (LandPatch landPatch in terrain)
		{
			landPatch.onDisableUndergroundMode();
		}
		
		foreach (LandChunk landChunk in landChunks)
		{
			Utility.destroyMaterialManager(landChunk.transform, "UndergroundTerrainMaterial");
		}
		
		var gameObjects = GameObject.FindGameObjectsWithTag("Tunnel");
		foreach (GameObject gameObject in gameObjects)
		{
			Utility.destroyMaterialManager(gameObject.transform, "TunnelTransparency");
		}
		
		if (OnUndergroundModeEnabledChanged != null)
		{
			OnUndergroundModeEnabledChanged(isInUndergroundMode());
		}
	}

	public void addDeliveriesPad(DeliveriesPad deliveriesPad) {
		deliveriesPads.Add(deliveriesPad);
	}
	
	public void removeDeliveriesPad(DeliveriesPad deliveriesTile) {
		deliveriesPads.Remove(deliveriesTile);
	}
	
	/// <summary>
	/// A pending delivery of the same resource with no target is reused and keeps its own amount;
	/// amount applies only to a newly created delivery. Without delivery pads the shop receives it
	/// immediately, otherwise it goes to the first pad.
	/// </summary>
	public void orderResources(ProductShop deliverTo, Resource resource, int amount) {
		ResourceDelivery delivery = null;
		foreach (var anotherDelivery in resourceDeliveries) {
			if (anotherDelivery.deliverTo == null && anotherDelivery.resource == resource) {
				delivery = anotherDelivery;
				break;
			}
		}

		if (delivery == null) {
			delivery = AssetManager.Instance.instantiatePrefab<ResourceDelivery>(Prefabs.ResourceDelivery, getResourceDeliveryPosition(), Quaternion.identity);
			delivery.resource = resource;
			delivery.amount = amount;
			
			delivery.Initialize();
		}

		delivery.setDeliverTo(deliverTo);
		
		if (deliveriesPads.Count == 0) {
			//immediately deliver
			deliverTo.onReceiveResourceDelivery(delivery);
		} else {
			deliveriesPads[0].receiveDelivery(delivery);
		}
	}
	public void addResourceDelivery(ResourceDelivery resourceDelivery) {
		resourceDeliveries.Add(resourceDelivery);
	}
	
	public void removeResourceDelivery(ResourceDelivery resourceDelivery) {
		resourceDeliveries.Remove(resourceDelivery);
	}
	
	/// <summary>
	/// Deliveries for this shop that are still on a stack have their job stopped, leave the stack
	/// and are delivered again, straight to the shop when there are no pads.
	/// </summary>
	public void resetDeliveriesFor(ProductShop deliverTo) {
		foreach (var resourceDelivery in resourceDeliveries) {
			if (resourceDelivery.deliverTo == deliverTo && resourceDelivery.isOnStack()) {
				resourceDelivery.stopDeliveryJob();
				resourceDelivery.removeFromStack();
				if (deliveriesPads.Count == 0) {
					deliverTo.onReceiveResourceDelivery(resourceDelivery);
				} else {
					deliveriesPads[0].receiveDelivery(resourceDelivery);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Each attraction adds twice its value above its entrance fee, never below zero, and the sum
	/// has a floor of 3. Example: values 5 and 1 with fees 2 and 3 give 3 × 2 + 0 = 6; with rating
	/// 0.8 and a generosity multiplicator of 1 the result is 4.8.
	/// </summary>
	public float calculateValueFor(Person person) {
		float value = 0f;
		
		foreach (var attraction in attractions) {
			float attractionValue = Mathf.Max(0f,attraction.calculateValueFor(person) - attraction.entranceFee);
			value += attractionValue * 2f;
		}
		value = Mathf.Max(3f, value);
		return value * parkInfo.getOverallRating() * person.getGenerosityMultiplicator();
	}
	
	/// <summary>
	/// With fewer than three attractions a setting-based mean replaces the real average:
	/// intensityMean 0.5 gives 0.5, and the result always stays between 0.3 and 0.7.
	/// </summary>
	public float calculateAverageRideIntensity() {
		float sum = 0f;
		if (attractions.Count >= 3) {
			foreach (var attraction in attractions) {
				sum += attraction.getIntensityRating();
			}
			sum /= attractions.Count;
		} else {
			sum = Mathf.Lerp(0.3f, 0.7f, settings.intensityMean);
		}
		return sum;
	}

	/// <summary>
	/// Returns the price of the first synchronized shop of the same concrete type, which may be the
	/// given shop itself when it is registered; otherwise the shop's default price.
	/// </summary>
	public float getSynchronizedAdmissionPrice(AdmissionShop shop) {
		//first check if any other shop of the same kind is synchronized
		for (int i = 0; i < shops.Count; i++) {
			AdmissionShop otherShop = shops[i] as AdmissionShop;
			if (otherShop == null || shop.GetType() != otherShop.GetType()) continue;
			AdmissionShopSettings otherSettings = (AdmissionShopSettings)otherShop.getSettings();
			if (otherSettings.synchronizedPrice) {
				return otherSettings.price;
			}
		}
		return shop.defaultPrice;
	}
	
	/// <summary>
	/// Only shops of the given shop's exact type with synchronization on are changed; the rest keep
	/// their prices.
	/// </summary>
	public void setSynchronizedAdmissionPrice(Shop shop, float price) {
		//set all synchronized admission shops of the same type to that price
		for (int i = 0; i < shops.Count; i++) {
			AdmissionShop otherShop = shops[i] as AdmissionShop;
			if (otherShop == null || shop.GetType() != otherShop.GetType()) continue;
			AdmissionShopSettings settings = otherShop.getSettings() as AdmissionShopSettings;
			if (settings.synchronizedPrice) {
				settings.price = price;
			}
		}
	}

	/// <summary>
	/// Returns -1 when no other product shop with synchronization on sells this product;
	/// excludedProductShop lets a shop ignore its own settings.
	/// </summary>
	public float getSynchronizedProductPrice(Product product, ProductShop excludedProductShop = null) {
		//first check if any other shop of the same kind is synchronized
		for (int i = 0; i < shops.Count; i++) {
			ProductShop otherShop = shops[i] as ProductShop;
			if (otherShop == null || otherShop == excludedProductShop) continue;
			for (int j = 0; j < otherShop.products.Length; j++) {
				if (otherShop.products[j] == product) {
					ProductShopSettings productShopSettings = otherShop.getSettings() as ProductShopSettings;
					ProductSettings productSettings = productShopSettings.getProductSettings(otherShop.products[j]);
					if (productSettings.synchronizedPrice) {
						return productSettings.price;
					}
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Uses setPrice on each synchronized entry for this product across all product shops.
	/// </summary>
	public void setSynchronizedProductPrice(Product product, float price) {
		//set all synchronized prices of that product to that price
		for (int i = 0; i < shops.Count; i++) {
			ProductShop otherShop = shops[i] as ProductShop;
			if (otherShop == null) continue;
			for (int j = 0; j < otherShop.products.Length; j++) {
				if (otherShop.products[j] == product) {
					ProductShopSettings productShopSettings = otherShop.getSettings() as ProductShopSettings;
					ProductSettings productSettings = productShopSettings.getProductSettings(otherShop.products[j]);
					if (productSettings.synchronizedPrice) {
						productSettings.setPrice(price);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sums medium factor times effectiveness over all running campaigns advertising this object,
	/// then maps that sum onto 0..max. Example: a factor of 0.5 with a maximum of 0.4 gives 1.2;
	/// sums above 1 are clamped, and objects that are neither shops nor attractions always get 1.
	/// </summary>
	public float getExtraCampaignInterestMultiplier(IAdvertisable advertisable) {
		float factor = 0f;
		for (int i = 0; i < GameController.Instance.park.campaignRunner.runningCampaigns.Count; i++) {
			AdvertisingCampaign campaign = GameController.Instance.park.campaignRunner.runningCampaigns[i] as AdvertisingCampaign;

			if (campaign != null && campaign.isAdvertisementFor(advertisable)) {
				factor += campaign.getMediumFactor() * campaign.effectiveness;
			}
		}
		float max = 0f;
		if (advertisable is Shop) {
			max = Global.AD_MAX_SHOP_INTEREST_INCREASEMENT;
		} else if (advertisable is Attraction) {
			max = Global.AD_MAX_ATTRACTION_INTEREST_INCREASEMENT;
		}
		return Mathf.Lerp(0, max, factor) + 1;
	}

	/// <summary>
	/// Raises the add-or-remove event and then the general zones-changed event.
	/// </summary>
	public void addZone(Zone zone) {
		zones.Add(zone);
		if (OnZoneAddedOrRemoved != null) OnZoneAddedOrRemoved();
		triggerOnZonesChanged();
	}
	
	public void removeZone(Zone zone) {
		// An absent zone returns early and raises nothing; the zone's own remove handlers run
		// before the park events.
		if (!zones.Remove(zone)) return;
		zone.triggerOnRemoveHandlers();
		if (OnZoneAddedOrRemoved != null) OnZoneAddedOrRemoved();
		triggerOnZonesChanged();
	}
	
	public void triggerOnZonesChanged() {
		if (OnZonesChanged != null) OnZonesChanged();
	}
	
	public ReadOnlyCollection<Zone> getZones() {
		return zones.AsReadOnly();
	}

	public ReadOnlyCollection<Person> getPeople() {
		return people.AsReadOnly();
	}

	/**
	 * Automagically called by the people when they are created.
	 */
	public void addPerson(Person person) {
		if (!people.Contains(person)) {
			people.Add(person);
		}
	}

	/**
	 * Automagically called by the people when they are destroyed.
	 */
	public void removePerson(Person person) {
		if (!people.Remove(person)) return;
	}
	
	public ReadOnlyCollection<Employee> getEmployees() {
		return employees.AsReadOnly();
	}

	/// <summary>
	/// The employee-added event is raised only when the employee was not registered yet;
	/// removeEmployee mirrors this.
	/// </summary>
	public void addEmployee(Employee employee) {
		if (!employees.Contains(employee)) {
			employees.Add(employee);
			EventManager.Instance.RaiseOnEmployeeAdded(employee);
		}
	}
	
	public void removeEmployee(Employee employee) {
		if (!employees.Remove(employee)) return;
		EventManager.Instance.RaiseOnEmployeeRemoved(employee);
	}
	
	public ReadOnlyCollection<Guest> getGuests() {
		return guests.AsReadOnly();
	}
	public int getGuestCount() {
		return guests.Count;
	}

	/// <summary>
	/// On a real addition the audio population parameter, the guest-count event and OnGuestAdded
	/// all see the new count.
	/// </summary>
	public void addGuest(Guest guest) {
		if (!guests.Contains(guest)) {
			guests.Add(guest);
			Fabric.EventManager.Instance.SetGlobalParameter("Population", guests.Count);
			EventManager.Instance.RaiseOnGuestCountChanged(guests.Count);
			if (OnGuestAdded != null) OnGuestAdded(guest);
		}
	}

	/// <summary>
	/// OnGuestEntered and the entered-park event are raised on every call, even when addGuest found
	/// the guest already registered.
	/// </summary>
	public void enter(Guest guest) {
		addGuest(guest);
		if (OnGuestEntered != null) OnGuestEntered(guest);
		EventManager.Instance.RaiseOnGuestEnteredPark(guest);
	}
	public void removeGuest(Guest guest) {
		if (!guests.Remove(guest)) return;
		Fabric.EventManager.Instance.SetGlobalParameter("Population", guests.Count);
		// Counts guests who left after being in the park, kept apart from rejections, which
		// onGuestReject records.
		parkInfo.guestsLeftCount++; //a guest left, not a bad guest rejection.
		EventManager.Instance.RaiseOnGuestCountChanged(guests.Count);
		if (OnGuestLeft != null) OnGuestLeft(guest);

		EventManager.Instance.RaiseOnGuestLeftPark(guest);
	}
	public void onGuestReject() {
		parkInfo.addMissedCustomer(); //a guest got rejected
	}

	public ReadOnlyCollection<Attraction> getAttractions() {
		return attractions.AsReadOnly();
	}
	public void addAttraction(Attraction attraction) {
		if (!attractions.Contains(attraction)) {
			attractions.Add(attraction);
			EventManager.Instance.RaiseOnAttractionAdded(attraction);
		}
	}
	public void removeAttraction(Attraction attraction) {
		if (!attractions.Remove(attraction)) return;
		EventManager.Instance.RaiseOnAttractionRemoved(attraction);
	}

	public ReadOnlyCollection<UtilityBuilding> getUtilityBuildings() {
		return utilityBuildings.AsReadOnly();
	}
	public void addUtilityBuilding(UtilityBuilding utilityBuilding) {
		if (!utilityBuildings.Contains(utilityBuilding)) {
			utilityBuildings.Add(utilityBuilding);
			EventManager.Instance.RaiseOnUtilityBuildingAdded(utilityBuilding);
		}
	}
	public void removeUtilityBuilding(UtilityBuilding utilityBuilding) {
		if (!utilityBuildings.Remove(utilityBuilding)) return;
		EventManager.Instance.RaiseOnUtilityBuildingRemoved(utilityBuilding);
	}

	public ReadOnlyCollection<Shop> getShops() {
		return shops.AsReadOnly();
	}
	
	public void addShop(Shop shop) {
		if (!shops.Contains(shop)) {
			shops.Add(shop);
			EventManager.Instance.RaiseOnShopAdded(shop);
		}
	}
	
	public void removeShop(Shop shop) {
		if (!shops.Remove(shop)) return;
		EventManager.Instance.RaiseOnShopRemoved(shop);
	}

	public float getSatisfactionRate() {
		return parkInfo.getOverallRating();
	}
	/// <summary>
	/// Relays the global park-rating event as this park's satisfaction event; subscribed in
	/// Initialize.
	/// </summary>
	private void onParkRatingChanged() {
		if (OnSatisfactionRateChanged != null) OnSatisfactionRateChanged();
	}

	/// <summary>
	/// Shows the live guest cap and intensity average plus the header data of the context the park
	/// was loaded from.
	/// </summary>
	public void drawDebugUI() {
		GUILayout.Label("Park", new GUILayoutOption[]{});
		GUILayout.Label("Max Guests: "+calculateMaxGuestCount(true), new GUILayoutOption[]{});
		GUILayout.Label("Avg. Ride Intensity: "+calculateAverageRideIntensity(), new GUILayoutOption[]{});
		GUILayout.Label("Save version: " + deserializedFromContext.header.savegameVersion, new GUILayoutOption[]{});
		GUILayout.Label("Saved with game version: " + deserializedFromContext.header.gameVersion + " (" + deserializedFromContext.header.gameVersionName + ")", new GUILayoutOption[]{});
	}
}
