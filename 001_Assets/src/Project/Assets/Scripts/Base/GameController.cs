/*
 * Central scene controller: on Awake it creates the save folders, loads the audio scene and spawns
 * the grid projectors, and on Start it either loads a built-in scenario or creates a blank park.
 * Each frame it handles hotkeys, game speed, escape, click-to-inspect and right-click or drag
 * deletion. It keeps an ordered list of objects registered through addSerializedObject. Saving
 * writes one header line and then one JSON line per object. Loading is a coroutine that
 * deserializes, activates, initializes and, for older versions, upgrades those objects in list
 * order. Mouse tools form a stack whose top entry is active, and a counter of input locks suspends
 * hotkeys while it is above zero.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.SceneManagement;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Profiling;
using ICSharpCode.SharpZipLib.GZip;

public class GameController : MonoBehaviour {
	/// <summary>
	/// Written into every save header; on load, a header with a lower value than this triggers
	/// upgradeSavegame on every object.
	/// </summary>
	public const int savegameVersion = 23;
	public const int lastCompatibleSavegameVersion = 0;
	public const int gameVersion = 34;
	public const string versionName = "Alpha 10";
	
	/// <summary>
	/// Default save target when no path is given; it is a relative path, so it resolves against the
	/// process working directory, and its .txt extension means it is written uncompressed.
	/// </summary>
	public const string filename = "savegame.txt";
	public const string scenarioFilename = "savegame.scenario";
	public const string contactMailAddress = "contact@studio.example";
	
	public GameObject lightRig;
	public GameObject parkGO;
	private static NumberFormatInfo __currencyFormat = null;

	public Lutify rainImageEffect;
	
	/// <summary>
	/// Bit flags, so a caller can ask about several features at once; each value is a distinct
	/// power of two.
	/// </summary>
	[Flags]
	public enum GameFeature
	{
		Picking = 1,
		Delete = 2,
		DragDelete = 4,
	}
	
	public enum GameMode
	{
		NO_OVERRIDE,
		NORMAL,
		SANDBOX,
		SCENARIO_EDITOR,
	}

	/**
	 * Savegamespath relative to the operating system's user folder
	 */
	public static string savegamesPathRelative
	{
		get { return "Saves/Savegames/"; }
	}

	public static string savegamesPath
	{
		get { return FilePaths.getFolderPath(savegamesPathRelative); }
	}

	public static string scenariosPathRelative
	{
		get { return "Saves/Scenarios/"; }
	}

	public static string scenariosPath
	{
		get { return FilePaths.getFolderPath(scenariosPathRelative); }
	}

	public static string blueprintsPathRelative
	{
		get { return "Saves/Blueprints/"; }
	}

	public static string blueprintsPath
	{
		get { return FilePaths.getFolderPath(blueprintsPathRelative); }
	}
	
	public static string modsPathRelative
	{ 
		get { return "Mods/"; }
	}

	public static string modsPath
	{
		get { return FilePaths.getFolderPath(modsPathRelative); }
	}

	public static string builtInSavegamesPath
	{
		get { return System.IO.Path.Combine(Application.streamingAssetsPath, "Savegames"); }
	}

	public static string builtInScenariosPath
	{
		get { return System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios"); }
	}

	public static string builtInBlueprintsPath
	{
		get { return System.IO.Path.Combine(Application.streamingAssetsPath, "Blueprints"); }
	}

	/// <summary>
	/// Returns a new array on each call, user folder first and then the built-in one.
	/// </summary>
	public static string[] allBlueprintsPaths
	{
		get { return new string[] {blueprintsPath, builtInBlueprintsPath}; }
	}
	
	/// <summary>
	/// Can be used to search for the existing paths
	/// </summary>
	public static string[] allRelativePaths
	{
		get
		{ 
			return new[] { savegamesPathRelative, blueprintsPathRelative, modsPathRelative };
		}
	}

	public bool isInScenarioEditor { get; set; }

	public float loadingProgress {
		get;
		private set;
	}
	
	public string loadedSavegamePath {
		get;
		private set;
	}

	public bool isLoadedFromFile
	{
		get;
		private set;
	}

	public CameraController cameraController {
		get;
		set;
	}

	public TerrainGridProjector terrainGridProjector
	{
		get;
		private set;
	}

	public TerrainGridBuilderProjector terrainGridBuilderProjector {
		get;
		private set;
	}

	[NonSerialized]
	public Park park;

	// Save utilities
	private int garbabeCollections;
	/// <summary>
	/// Read by drawDebugUI to show how many frames have passed since this frame number.
	/// </summary>
	private int lastGarbageCollectionFrameNr = 0;
	
	/// <summary>
	/// The list holds the save and initialization order, while the HashSet gives constant-time
	/// duplicate checks; addSerializedObject and removeSerializedObject update both together.
	/// </summary>
	private List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();
	private HashSet<SerializedMonoBehaviour> serializedObjectsLookup = 
		new HashSet<SerializedMonoBehaviour>();

	private uint lastHeapSize = 0;
	/// <summary>
	/// Seconds of real time accumulated over all saves of this park; it is restored from the header
	/// on load.
	/// </summary>
	private float timePlayed = 0f;
	/// <summary>
	/// Real time of the last successful save or load; the next save adds the time elapsed since
	/// then to timePlayed.
	/// </summary>
	private float lastSaveTime = 0f;

	public static GameController Instance;

	/// <summary>
	/// Built lazily from the en-US culture on first read. Negative pattern 1 puts the minus sign
	/// before the symbol, for example -$5.00 rather than ($5.00). A value assigned here replaces
	/// the cached one.
	/// </summary>
	public static NumberFormatInfo currencyFormat
	{
		get
		{
			if(__currencyFormat == null)
			{
				__currencyFormat = new System.Globalization.CultureInfo("en-US").NumberFormat;
				__currencyFormat.CurrencyNegativePattern = 1;
			}

			return __currencyFormat;
		}
		set { __currencyFormat = value; }
	}

	private List<IMouseTool> mouseTools = new List<IMouseTool>();
	private List<Parkitect.UI.UICanvas> uiCanvasObjects = new List<Parkitect.UI.UICanvas>();

	/// <summary>
	/// Remembered from the right click that starts a drag-delete, so dragging only deletes other
	/// objects of the same category.
	/// </summary>
	private BuildableObject lastDeletedObject;
	private string lastDeletedObjectCategory;

	private Vector3 deleteDragStartMousePosition;
	private bool isDeleteDragging;

	/// <summary>
	/// Nesting counter rather than a flag: two pushes need two pops before hotkeys work again.
	/// </summary>
	private	int	gameInputLocks;
	
	public bool isSavingGame { get; private set; }
	public bool isLoadingGame { get; private set; }
	public bool isQuittingGame { get; private set; }

	private float defaultFixedDeltaTime;
	
	/// <summary>
	/// Speed to return to when unpausing; setGameSpeed refreshes it on every change.
	/// </summary>
	private float previousGameSpeed = 1.0f;
	
	void Awake()
	{
		// Captured before any speed change so setGameSpeed and OnDestroy can restore the unscaled
		// physics step.
		defaultFixedDeltaTime = Time.fixedDeltaTime;

		var startTime = Time.realtimeSinceStartup;

		// A second instance only logs an error; it still replaces the static reference.
		if (Instance != null) {
			Debug.LogError("There already is an existing GameController instance!");
		}
		Instance = this;
		
		HotkeyManager.setup();
		
		var steamManager = SteamManager.Initialized;
		var contentProviderManager = ContentProviderManager.Instance;
		
		var i18n = I18N.GetInstance();
		
		var audioScene = SceneManager.GetSceneByName("audio");
		// Loaded additively so the current scene stays; the check keeps a second copy from being
		// loaded.
		if (audioScene.isLoaded == false)
		{
			SceneManager.LoadScene("audio", LoadSceneMode.Additive);
		}
		
		setupRequiredDirectories();
		
		// Enable mods if needed
		// Not the cleanest way to ensure mod components are enabled within a reasonable time
		ModManager.Instance.triggerEnable();
		
		terrainGridProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainGridProjectorGO);
		terrainGridBuilderProjector = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainGridBuilderProjectorGO);
		
		Debug.Log("GameController Awake: " + (Time.realtimeSinceStartup - startTime) * 1000f);
	}
	
	void Start()
	{
		EventManager.Instance.OnAudioMixChanged += onAudioMixChanged;

		// Pushes the saved grid preference to the projector created in Awake, so it must run after
		// Awake.
		enableTerrainGrid(Settings.Instance.showGrid);
		
		Instantiate(ScriptableSingleton<AssetManager>.Instance.saveControllerGo);
		
		// Does nothing if a park already exists or a load is running.
		startNewPark();
	}

	private void Update()
	{
		// Hotkeys are ignored while typing in a text field or while any input lock is held; only
		// one toggle runs per frame because of the else-if chain.
		if (!UIUtility.isInputFieldFocused() && !isGameInputLocked())
		{
			if (InputManager.getKeyDown("HotkeyToggleUI"))
			{
				toggleUICanvasVisibility(Parkitect.UI.UICanvas.UICanvasTag.GameUI);
			}
			else if (InputManager.getKeyDown("HotkeyToggleUnderground"))
			{
				if (this.park.undergroundModeUserRequestEnabled)
				{
					this.park.userRequestDisableUndergroundMode();
				}
				else
				{
					this.park.userRequestEnableUndergroundMode();
				}
			}
			else if (InputManager.getKeyDown("HotkeyToggleScenery"))
			{
				this.park.setHideScenery(!this.park.hideSceneryEnabled);
			}
			else if (InputManager.getKeyDown("HotkeyTogglePaths"))
			{
				this.park.setHidePaths(!this.park.hidePathsEnabled);
			}
			else if (InputManager.getKeyDown("HotkeyToggleAttractions"))
			{
				this.park.setHideAttractions(!this.park.hideAttractionsEnabled);
			}

			// Speed keys are skipped while either building modifier is held, so the same keys can
			// serve other purposes during placement.
			if ( !InputManager.getKey("BuildingSnapToGrid")
				 && !InputManager.getKey("BuildingChangeHeight"))
			{
				if (InputManager.getKeyDown("RunSpeed1"))
				{
					setGameSpeed(1.0f);
				}
				else if (InputManager.getKeyDown("RunSpeed2"))
				{
					setGameSpeed(2.0f);
				}
				else if (InputManager.getKeyDown("RunSpeed3"))
				{
					setGameSpeed(3.0f);
				}
				else if (InputManager.getKeyDown("RunSpeedPause"))
				{
					// Pause toggles: at speed 2, pausing stores 2 in previousGameSpeed and sets 0;
					// pressing again calls setGameSpeed(2), which first stores 0 and then restores
					// 2.
					if(Time.timeScale > 0.0f)
					{
						setGameSpeed(0.0f);
					}
					else
					{
						setGameSpeed(previousGameSpeed);
					}
				}
			}
		}

		// Runs even when input is locked. The topmost escape handler wins; otherwise the foremost
		// window is closed, and only when no window was open does the options menu appear.
		if (InputManager.getKeyDown("GeneralCancelAction"))
		{
			var escapeHandler = EscapeHierarchy.Instance.getCurrent();

			if (escapeHandler != null)
			{
				escapeHandler();
			}
			else if (!UIWindowsController.Instance.closeForemostWindow())
			{
				OptionsMenu.launch();
			}
		}

		// Handle opening the InfoWindow
		if (Input.GetMouseButtonDown(0))
		{
			if (!UIUtility.isMouseUsable(GameFeature.Picking))
			{
				// Returning here also skips the deletion handling below for this frame.
				return;
			}
			
			var objectBelowMouseInfo = Utility.getObjectBelowMouse();
			
			if (objectBelowMouseInfo.hitObject != null) objectBelowMouseInfo.hitObject.onOpenInfoWindow();
		}

		if (!UIUtility.isMouseUsable(GameFeature.Delete))
		{
			return;
		}
		
		// Handle building destruction
		if (Input.GetMouseButtonDown(1))
		{
			var objectForDeletion = getObjectForDeletion();

			// Cleared on every right click, so a click on empty space ends the previous drag's
			// category.
			this.lastDeletedObject = null;
			this.lastDeletedObjectCategory = null;

			if (objectForDeletion != null)
			{
				objectForDeletion.onDestructionClick();

				this.lastDeletedObject = objectForDeletion;
				this.lastDeletedObjectCategory = objectForDeletion.categoryTag;
				this.deleteDragStartMousePosition = Input.mousePosition;
				this.isDeleteDragging = false;
			}
		}

		if (!UIUtility.isMouseUsable(GameFeature.DragDelete))
		{
			return;
		}
		
		if (Input.GetMouseButton(1))
		{
			// Drag-delete starts only after the cursor moves more than 10 pixels from where the
			// right click began, so a slightly shaky click deletes one object.
			if ((Input.mousePosition - deleteDragStartMousePosition).magnitude > 10)
			{
				this.isDeleteDragging = true;
			}
		}

		if (Input.GetMouseButton(1) && this.isDeleteDragging)
		{
			var objectForDeletion = getObjectForDeletion();

			// Skips the first object, which the click already handled, and anything of another
			// category. Each further object is not remembered, so hovering over it on several
			// frames calls onDestructionClick each frame.
			if (objectForDeletion != null && objectForDeletion != this.lastDeletedObject && objectForDeletion.categoryTag == lastDeletedObjectCategory)
			{
				objectForDeletion.onDestructionClick();
			}
		}
	}

	/// <summary>
	/// These bodies are empty, so calls to them have no effect.
	/// </summary>
	[System.Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
	public void enableVisibleMouseColliders() { }

	[System.Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
	public void enableAllMouseColliders() { }

	[System.Obsolete("This method isn't needed anymore and any calls can be safely removed.")]
	public void disableMouseColliders() { }

	public void addUICanvas(Parkitect.UI.UICanvas uiCanvas) {
		uiCanvasObjects.Add(uiCanvas);
	}

	public void setUICanvasVisibility(Parkitect.UI.UICanvas.UICanvasTag canvasTag, bool visibility) {
		foreach (Parkitect.UI.UICanvas uiCanvas in uiCanvasObjects) {
			// The tag is a bit mask; a canvas is affected when it shares any bit with canvasTag.
			if ((uiCanvas.uiCanvasTag & canvasTag) == 0) {
				continue;
			}

			uiCanvas.setIsVisible(visibility, true);
		}
	}

	public void toggleUICanvasVisibility(Parkitect.UI.UICanvas.UICanvasTag canvasTag)
	{
		// Stays true only if every matching canvas ends up hidden. It is also true when no canvas
		// matches.
		var openLayoutFound = true;

		foreach (Parkitect.UI.UICanvas uiCanvas in uiCanvasObjects) {
			if ((uiCanvas.uiCanvasTag & canvasTag) == 0) {
				continue;
			}

			uiCanvas.setIsVisible(!uiCanvas.isVisible, true);
			openLayoutFound &= !uiCanvas.isVisible;
		}

		// When the UI has just been hidden, an escape handler is pushed so the cancel key shows it
		// again; showing the UI removes that handler.
		if (openLayoutFound)
		{
			EscapeHierarchy.Instance.push(this.uiVisibilityEscapeHandler);
		}
		else
		{
			EscapeHierarchy.Instance.remove(this.uiVisibilityEscapeHandler);
		}
	}

	private void uiVisibilityEscapeHandler()
	{
		toggleUICanvasVisibility(Parkitect.UI.UICanvas.UICanvasTag.GameUI);
	}
	
	public bool isGameInputLocked()
	{
		return gameInputLocks > 0;
	}
	
	public void pushGameInputLock()
	{
		gameInputLocks++;
	}

	public void popGameInputLock() {
		gameInputLocks--;
		// Clamped so an extra pop cannot leave the count negative and unlock too early on a later
		// push.
		if (gameInputLocks < 0) gameInputLocks = 0;
	}
	
	private BuildableObject getObjectForDeletion()
	{
		var objectBelowMouseInfo = Utility.getObjectBelowMouse<BuildableObject>();
		var hitObject = objectBelowMouseInfo.hitObject as BuildableObject;

		return hitObject;
	}
	
	public void setGameSpeed(float newSpeed)
	{
		// Stored before the equality check, so even a call with the current speed updates
		// previousGameSpeed.
		previousGameSpeed = Time.timeScale;

		// avoid raising the event if no change was made
		if (newSpeed == previousGameSpeed)
		{
			return;
		}
		
		//Simulation won't be slow, as the deltaTime is modified with the timescale
		//That is why the fixed update timestep is scaled as well
		Time.timeScale = newSpeed;
		
		// Only speeds below 1 shrink the physics step, so slow motion still steps smoothly. For
		// example, a default of 0.02 at speed 0.5 gives 0.01. Pause and speeds of 1 or more keep
		// the default.
		if ( 0.0f < newSpeed && newSpeed < 1.0f )
		{
			Time.fixedDeltaTime = defaultFixedDeltaTime * newSpeed;
		}
		else
		{
			Time.fixedDeltaTime = defaultFixedDeltaTime;
		}
		
		// Raised with the old and new speed; it is not raised when the speed did not change.
		EventManager.Instance.RaiseOnTimeSpeedChanged(previousGameSpeed, newSpeed);
	}
	
	void OnApplicationQuit()
	{
		quitGame();
	}

	void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			// Refreshed on focus so blueprint files changed outside the game while it was in the
			// background are picked up.
			BlueprintManager.Instance.updateCache();
		}
	}

	
	public void quitGame()
	{
		ModManager.Instance.triggerDisable();
		
		this.isQuittingGame = true;
	}

	public void enableTerrainGrid(bool enabled)
	{
		Settings.Instance.showGrid = enabled;

		this.terrainGridProjector.setEnabledFromSettings(enabled);
	}

	public bool isAllSoundMuted() {
		// True only when all five volumes are at or below zero; any one audible channel makes it
		// false.
		return (
		        Settings.Instance.audioWorldSfxVolume <= 0.0f &&
		        Settings.Instance.audioGlobalSfxVolume <= 0.0f &&
		        Settings.Instance.audioBackgroundMusicVolume <= 0.0f &&
		        Settings.Instance.audioRideMusicVolume <= 0.0f &&
		        Settings.Instance.audioVoicesVolume <= 0.0f);
	}

	private void onAudioMixChanged()
	{
		if (this.cameraController != null)
		{
			this.cameraController.updateAudioMix();
		}

		if (this.isAllSoundMuted())
		{
			// When everything is muted, a specific unique guest is spawned once its id is valid
			// and still available. The id is set before Initialize, and the low happiness is
			// applied afterwards.
			var gordonId = ScriptableSingleton<UniquePersonManager>.Instance.getUniquePersonIdByTag(UniquePerson.Tag.GORDON);
			if (gordonId >= 0 && ScriptableSingleton<UniquePersonManager>.Instance.isUniquePersonIdAvailable(gordonId))
			{
				var gordon = this.park.spawnUnInitializedPerson(Prefabs.Guest);
				gordon.uniqueID = gordonId;
				gordon.Initialize();
				gordon.Happiness = 0.15f;
			}
		}
	}

	public bool isActiveMouseTool(IMouseTool mouseTool) {
		if (mouseTool == null) {
			return false;
		}

		var controller = getActiveMouseTool();
		if (controller == null) {
			return false;
		}

		// Reference comparison against the top of the stack; a tool that is in the list but not on
		// top returns false.
		return controller == mouseTool;
	}

	public IMouseTool getActiveMouseTool() {
		if(mouseTools.Count <= 0) {
			return null;
		}

		return mouseTools[mouseTools.Count-1];
	}

	/// <summary>
	/// Moving the tool to the end keeps it in the list only once. The previous top is disabled
	/// before the new one is enabled. Enabling the tool that is already on top does nothing.
	/// </summary>
	public void enableMouseTool(IMouseTool mouseTool) {
		var currentController = this.getActiveMouseTool();

		if (mouseTool == currentController) {
			return;
		}

		this.mouseTools.Remove(mouseTool);
		this.mouseTools.Add(mouseTool);

		if (currentController != null) {
			currentController.onMouseToolDisable();
		}

		mouseTool.onMouseToolEnable();
	}
	
	public void removeMouseTool(IMouseTool mouseTool) {
		if (!this.mouseTools.Contains(mouseTool)) {
			return;
		}

		// Must be read before Remove, because afterwards the top of the list has changed.
		var wasActive = this.getActiveMouseTool() == mouseTool;
		this.mouseTools.Remove(mouseTool);

		if (mouseTool != null) {
			if (wasActive) {
				mouseTool.onMouseToolDisable();
			}
			mouseTool.onMouseToolRemove();
		}

		// enable next active tool
		for (var i = this.mouseTools.Count - 1; i >= 0; --i) {
			if (this.mouseTools[i] == null) {
				this.mouseTools.RemoveAt(i);
				continue;
			}

			this.mouseTools[i].onMouseToolEnable();
			break;
		}
	}

	public void saveGame() {
		// The scenario editor saves to the scenario file name, which is gzip-compressed because of
		// its extension.
		saveGame(isInScenarioEditor ? scenarioFilename : filename);
	}

	public void saveGame(string filePath, bool rememberAsCurrentlyLoadedSavegame = true) {
		// Passing false writes a copy without changing which file later plain saves go to.
		if (rememberAsCurrentlyLoadedSavegame) loadedSavegamePath = filePath;

		timePlayed += Time.realtimeSinceStartup - lastSaveTime;

		isSavingGame = true;

		var extension = System.IO.Path.GetExtension(filePath);
		// Only .park and .scenario are compressed; any other extension, such as .txt, is written
		// as plain text.
		var saveAsGzipArchive = extension.Equals(".park") || extension.Equals(".scenario");

		var serializationContext = new SerializationContext(
			isInScenarioEditor == false ? SerializationContext.Context.Savegame : SerializationContext.Context.Savegame | SerializationContext.Context.Scenario);
		
		var header = new SavegameHeader();
		header.name = park.parkName;
		header.savegameVersion = savegameVersion;
		header.gameVersion = gameVersion;
		header.gameVersionName = GameController.versionName;
		header.date = DateTime.Now.Ticks;
		header.parkDate = ParkInfo.ParkTime;
		header.guestCount = park.getGuestCount();
		header.money = park.parkInfo.money;
		header.timePlayed = timePlayed;
		header.parkRating = park.parkInfo.getOverallRating();
		header.isScenario = isInScenarioEditor;
		header.parkSettings = park.settings;
		header.scenario = park.scenario;

		// The header lists every object that will follow, using the same canBeSerialized filter as
		// the writing loop below.
		foreach (SerializedMonoBehaviour smb in serializedObjects) {
			if (!smb.canBeSerialized()) {
				continue;
			}

			header.addSerializedObject(smb);
		}

		var success = true;
		SerializedMonoBehaviour lastSaveObject = null;
		try {
			// Everything is serialized into memory first and the file is opened only afterwards,
			// so an exception during serialization leaves any existing file untouched.
			using (var memoryStream = new MemoryStream()) {
				Stream writeStream = memoryStream;
				if (saveAsGzipArchive) {
					writeStream = new GZipOutputStream(memoryStream);
				}
				using (StreamWriter writer = new StreamWriter(writeStream)) {
					writer.WriteLine(MiniJSON.Json.Serialize(Serializer.serialize(serializationContext, header)));

					for (int i = 0; i < serializedObjects.Count; i++) {
						// Kept in a variable outside the try so the generic catch can name the
						// object that failed.
						lastSaveObject = serializedObjects[i];
						if (lastSaveObject == null) {
							Debug.LogError("Trying to serialize an object that is null! " +
							               "There has probably been some sort of error earlier befor this. Skipping." +
							               lastSaveObject);
							continue;
						}

						if (!lastSaveObject.canBeSerialized()) {
							continue;
						}

						writer.WriteLine(lastSaveObject.getJSONString(serializationContext));
					}

					writer.Flush();
				}

				// Cleared before the file write, so an error while writing the file is not blamed
				// on the last serialized object.
				lastSaveObject = null;

				using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
					byte[] data = memoryStream.ToArray();
					file.Write(data, 0, data.Length);
					file.Flush();
				}
			}
		} catch (UnauthorizedAccessException) {
			ErrorWindow.launch(I18N.GetString(
								   "You do not have sufficient permissions to write to your savegames folder. We were trying to write to \"{0}\".",
								   filePath), I18N.GetString("Whoops!"));
			success = false;
		} catch (IOException e) {
			ErrorWindow.launch(e.Message, I18N.GetString("Whoops!"));
			success = false;
		} catch (Exception e) {
			spawnErrorMessageFor(I18N.GetString("Something went wrong with saving your game."), lastSaveObject, e);
			success = false;
		} finally {
			// Reset in finally so a failed save does not leave isSavingGame stuck at true.
			isSavingGame = false;
		}

		if (success) {
			// Only a successful save moves the time baseline, raises the saved event and shows the
			// notification.
			lastSaveTime = Time.realtimeSinceStartup;
			
			EventManager.Instance.RaiseOnGameSaved();

			NotificationBar.Instance.addNotification(
				new Notification(I18N.GetString("Game saved"), I18N.GetString("Saved as {0}", System.IO.Path.GetFileName(filePath)), Notification.Type.SAVE), false);
		}
	}
	
	void OnDestroy()
	{
		Settings.Instance.save();

		// it's important this happens before (which it should if awake isn't first in the execution order)
		Time.timeScale = 1f;
		Time.fixedDeltaTime = defaultFixedDeltaTime;

		cleanup();
	}
	
	// loads a game from a given file path
	public Coroutine loadGameFromFile(string filename, bool rememberFilePath, GameMode gameMode = GameMode.NO_OVERRIDE)
	{
		// The path is remembered only on request; built-in scenarios are loaded without one so a
		// later save does not overwrite them.
		this.loadedSavegamePath = rememberFilePath ? filename : null;
		this.isLoadedFromFile = filename != null;

		var context = SerializationContext.Context.Savegame;
		if (isInScenarioEditor)
		{
			// In the scenario editor the Scenario flag is combined with Savegame so both kinds of
			// data are read.
			context |= SerializationContext.Context.Scenario;
		}
		
		return this.loadGame(new SavegameDeserializer(filename, new SerializationContext(context)), gameMode);
	}

	private Coroutine loadGame(SavegameDeserializer savegameDeserializer, GameMode gameMode = GameMode.NO_OVERRIDE) {
		// Stops every coroutine on this component, including an earlier load, before starting the
		// new one.
		StopAllCoroutines();
		return StartCoroutine(loadGameCoroutine(savegameDeserializer, gameMode));
	}
	
	private IEnumerator loadGameCoroutine(SavegameDeserializer savegameDeserializer, GameMode gameMode = GameMode.NO_OVERRIDE)
	{
		if (isLoadingGame)
		{
			Debug.LogError("There already is a savegame being loaded!");
			yield break;
		}
		
		// Loading requires an empty object list; call unload first, or the load is abandoned with
		// only a log message.
		if(serializedObjects != null && serializedObjects.Count > 0) {
			Debug.LogError("There are still some objects loaded!");
			yield break;
		}
			
		isLoadingGame = true;

		var timestamp = Time.realtimeSinceStartup;
		var loadStartTime = timestamp;

		float timeSinceLastYield = Time.realtimeSinceStartup;

		// Input stays locked and time stays frozen for the whole load; the finally block undoes
		// both.
		this.pushGameInputLock();

		Time.timeScale = 0f;
		
		try
		{
			loadingProgress = 0.0f;

			serializedObjects = new List<SerializedMonoBehaviour>();

			// spawn a new park
			park = Instantiate(parkGO).GetComponent<Park>();
			// The new park is registered first, so it comes before everything read from the file
			// in the list.
			addSerializedObject(park);
			
			Deserializer.Instance.start();

			Debug.Log("Reading savegame file...");
			using (savegameDeserializer)
			{
				int readLines = 0;
				foreach (ISerialized deserializedObject in savegameDeserializer.loadNextObject())
				{
					var deltaTime = Time.realtimeSinceStartup - timeSinceLastYield;

					readLines += 1;
					loadingProgress = savegameDeserializer.getProgress() * 0.5f;

					// Yields to keep the frame rate up: only when more than about 1/15 second has
					// passed and more than 50 objects were read since the last yield. Progress
					// covers only the first half of the range here.
					if (deltaTime > 0.06666667f && readLines > 50)
					{
						timeSinceLastYield = Time.realtimeSinceStartup;
						readLines = 0;
						yield return null;
					}
				}
			}

			if (gameMode != GameMode.NO_OVERRIDE)
			{
				// Only an explicit mode overrides the sandbox flag from the file; NO_OVERRIDE
				// keeps the saved value.
				this.park.isSandbox = gameMode == GameMode.SANDBOX;
			}

			Debug.Log("Finished reading file.");

			var errorsLoadingGame = false;
			foreach (SerializedMonoBehaviour smb in serializedObjects)
			{
				try
				{
					// A failure activating one object does not stop the others. Only the first
					// error opens a window; every error is logged.
					smb.gameObject.SetActive(true);
				}
				catch (Exception e)
				{
					if (errorsLoadingGame == false)
					{
						spawnErrorMessageFor(I18N.GetString("There were problems loading this savegame."), smb, e);
					}

					errorsLoadingGame = true;

					Debug.LogError("Problem activating savegame entry (" + smb.getDebugData() + "): " + e);
				}
			}

			// Runs after every object is active and before any is initialized.
			Deserializer.Instance.onAfterDeserialization();

			// release native resources
			Deserializer.Instance.Dispose();

			Debug.Log("Finished loading savegame in " + TextUtility.formatNumber((Time.realtimeSinceStartup - timestamp) * 1000, 2) + " ms");

			timestamp = Time.realtimeSinceStartup;

			int smbCount = serializedObjects.Count;
			
			for (int i = 0; i < smbCount; i++)
			{
				try
				{
					var obj = serializedObjects[i];

					// The hasBeenInitialized check lets the loop revisit objects after the index
					// moves back, without initializing them twice.
					if (!obj.hasBeenInitialized)
					{
					    obj.Initialize();
					}
					
					var newSmbCount = serializedObjects.Count;
					var smbsCountDiff = newSmbCount - smbCount;
					smbCount = newSmbCount;
					
					// If initializing deletes objects, later entries shift down. Example: with 100
					// objects, initializing index 10 deletes 2, so i becomes 8 and then 9 after
					// the increment, which revisits entries that may now occupy those slots.
					if (smbsCountDiff < 0)
					{
						// objects were deleted
						// decrement the iterator to avoid missing items whose index has shifted
						i += smbsCountDiff;
						Debug.LogWarning(Mathf.Abs(smbsCountDiff) + " objects have been deleted due to initializing " + obj + " " +
						               "("+ obj.getDebugData() + "). Shouldn't delete objects from within Initialize().");
					}
					else if(smbsCountDiff > 0)
					{
						// objects were added
						Debug.LogWarning(Mathf.Abs(smbsCountDiff) + " objects have been created due to initializing " + obj +
						                 " (" + obj.getDebugData() + "). Shouldn't create objects from within Initialize().");
					}
				}
				catch (Exception e)
				{
					if (errorsLoadingGame == false)
					{
						spawnErrorMessageFor(I18N.GetString("There were problems loading this savegame."), serializedObjects[i], e);
					}
					
					errorsLoadingGame = true;
						
					Debug.LogError("Problem initializing savegame entry (" + serializedObjects[i].getDebugData() + "): " + e);
				}
			}

			SavegameHeader savegameHeader = savegameDeserializer.serializationContext.header as SavegameHeader;

			// succeeded loading savegame from a different savegame version
		    if (savegameHeader.savegameVersion < savegameVersion)
		    {
				Debug.Log("Upgrading from older savegame version");
				// upgrade savegame
				for (int i = (smbCount - 1); i >= 0; i--)
				{
					serializedObjects[i].upgradeSavegame(savegameDeserializer.serializationContext);
				}
			}

			timePlayed = savegameHeader.timePlayed;
		}
		finally
		{
			// The finally block always clears the loading flag, releases the input lock, resumes
			// time at speed 1 (not the speed before loading) and forces a garbage collection.
			isLoadingGame = false;

			Debug.Log("Initialized objects in " + TextUtility.formatNumber((Time.realtimeSinceStartup - timestamp) * 1000, 2) + " ms");

			timestamp = Time.realtimeSinceStartup;

			// clean up large allocations from savegame deserializer
			System.GC.Collect();

			// Resets the baseline so time spent loading is not counted as time played.
			lastSaveTime = Time.realtimeSinceStartup;

			this.popGameInputLock();

			Time.timeScale = 1f;

			Debug.Log("Total load time: " + TextUtility.formatNumber((Time.realtimeSinceStartup - loadStartTime) * 1000, 2) + " ms");
		}

		yield return null;
	}

	public void startNewPark()
	{
		// initialize default park if not yet loaded
		if (park == null && isLoadingGame == false)
		{
			if (!this.isInScenarioEditor)
			{
				// load sandbox small scenario
				string filename = builtInScenariosPath + "/Sandbox small.scenario";
				// The loaded scenario is not remembered as the current save, although
				// isLoadedFromFile becomes true.
				loadGameFromFile(filename, false, GameMode.NO_OVERRIDE);
			}
			else
			{
				// start new blank park
				park = Instantiate(parkGO).GetComponent<Park>();
			
				// In the editor a blank park is created and initialized directly, without going
				// through the load coroutine.
				park.Initialize();
			}
		}
	}

	private void spawnErrorMessageFor(string errorMessage, SerializedMonoBehaviour smb, Exception e)
	{
		string additionalInfo = "Object: ";
		if (smb != null) additionalInfo += smb.getReferenceName();
		else additionalInfo += "null";

		string modInfo;
		ModManager.ModEntry modEntry = ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(smb);
		// If the object came from a mod, the message points to that mod's author; otherwise it
		// asks for a report to the contact address constant.
		if (modEntry != null) {
			modInfo = Environment.NewLine + I18N.GetString("This seems to be caused by the \"{0}\" mod. Please contact the author of that mod.", modEntry.mod.Name);
		} else {
			modInfo = Environment.NewLine + I18N.GetString("Please report this to {0}.", GameController.contactMailAddress);
		}

		StacktraceErrorWindow.launch(errorMessage + modInfo, e.ToString(), additionalInfo);
	}
	
	private void cleanup()
	{
		Collisions.cleanup();
		MouseCollisions.cleanup();
		CullingGroupManager.cleanup();
	}

	public void unload()
	{
		if (park != null)
		{
			// Nothing happens without a park. When there is one, the object list is emptied so
			// loadGameCoroutine's empty-list check passes.
			cleanup();
			
			Destroy(park);

			foreach (SerializedMonoBehaviour smb in serializedObjects)
			{
				if (smb != null)
				{
					Destroy(smb.gameObject);
				}
			}

			serializedObjects.Clear();
		}
	}

	public void addSerializedObject(SerializedMonoBehaviour serializedObject)
	{
		// Objects that cannot be serialized and objects already registered are silently ignored,
		// so repeated calls are harmless.
		if(!serializedObject.canBeSerialized())
			return;
		
		if (this.hasSerializedObject(serializedObject))
			return;

		serializedObjects.Add(serializedObject);
		serializedObjectsLookup.Add(serializedObject);
	}

	public bool hasSerializedObject(SerializedMonoBehaviour serializedObject)
	{
		return this.serializedObjectsLookup.Contains(serializedObject);
	}

	public void removeSerializedObject(SerializedMonoBehaviour serializedObject)
	{
		serializedObjects.Remove(serializedObject);
		this.serializedObjectsLookup.Remove(serializedObject);
	}

	/// <summary>
	/// Returns the live list, so callers see later changes and any change they make alters save and
	/// load order.
	/// </summary>
	public List<SerializedMonoBehaviour> getSerializedObjects()
	{
		return serializedObjects;
	}

	public void setMouseInspectorEnabled(bool enabled)
	{
		// The debug viewer component is added only the first time the inspector is turned on;
		// later toggles only flip the global flag.
		if(!Global.DRAW_COORDS_AT_MOUSE && enabled && GetComponent<CursorDebugViewer>() == null) {
			gameObject.AddComponent(typeof(CursorDebugViewer));
		}
		
		Global.DRAW_COORDS_AT_MOUSE = enabled;
	}

	public virtual void drawDebugUI()
	{
		GUILayout.Label("GCs: " + this.garbabeCollections);
		GUILayout.Label("#Frames since last GC: " + (Time.frameCount - lastGarbageCollectionFrameNr));
	}

	public static void setupRequiredDirectories()
	{
		// Create required folders
		if (!Directory.Exists(savegamesPath))
		{
			Directory.CreateDirectory(savegamesPath);
		}
		if (!Directory.Exists(scenariosPath))
		{
			Directory.CreateDirectory(scenariosPath);
		}
		if (!Directory.Exists(blueprintsPath))
		{
			Directory.CreateDirectory(blueprintsPath);
		}
		if (!Directory.Exists(modsPath))
		{
			Directory.CreateDirectory(modsPath);
		}

		// Moves old folders if available
		foreach (string pathRel in GameController.allRelativePaths)
		{
			// Old layouts kept these folders next to the data folder; any that still exist are
			// moved under the user folder.
			string oldPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath + "/..", pathRel));
			
			if (Directory.Exists(oldPath))
			{
				Utility.MoveDirectory(oldPath, FilePaths.getFolderPath(pathRel));
			}
		}
		
		// Move settings file from old folder
		string oldSettings = System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath + "/..", "settings.txt"));
		// The settings file is moved from the same old location to the user folder.
		if (File.Exists(oldSettings))
		{
			File.Move(oldSettings, FilePaths.getFolderPath("settings.txt"));
		}
	}
}
