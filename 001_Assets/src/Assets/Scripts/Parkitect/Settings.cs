/*
 * Holds the player's options as one lazily loaded instance that is read from and written to a JSON
 * file through the game's serializer. Fields marked Serialized are the ones written out; the
 * per-window settings are not marked. The change methods set a field and, for some options, also
 * push the value into the engine or raise an event. onStartGame pushes the engine-held options
 * again. Nothing reaches the disk until save is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

///<summary>
///The player's settings, kept in settings.json in the game's user folder; defaults when there is no such file.
///</summary>
public class Settings : SerializedRawObject
{
	public enum UnitSystem
	{
		METRIC,
		IMPERIAL
	}

	public enum CameraRotationMode
	{
		SNAP,
		FREE
	}

	public enum SavegameSortOrder
	{
		DATE,
		FILE_NAME
	}

	private static Settings __instance;

	/// <summary>
	/// load starts from a fresh instance, so these initial values are what a missing or unreadable
	/// file yields.
	/// </summary>
	[Serialized] public string localeIsoCode = "en";
	[Serialized] public UnitSystem unitSystem = UnitSystem.METRIC;
	[Serialized] public float uiScale = 1f;
	[Serialized] public bool tutorialEnabled = true;
	[Serialized] public bool runInBackground;
	[Serialized] public bool sandboxMoney;
	[Serialized] public int autosaveInterval = 300;
	[Serialized] public SavegameSortOrder savegameSortOrder = SavegameSortOrder.DATE;
	[Serialized] public string blueprintManufacturerName;
	[Serialized] public bool disableAllMods;

	[Serialized] public float audioGlobalSfxVolume = 1f;
	[Serialized] public float audioWorldSfxVolume = 1f;
	[Serialized] public float audioAmbianceVolume = 1f;
	[Serialized] public float audioBackgroundMusicVolume = 1f;
	[Serialized] public float audioRideMusicVolume = 1f;
	[Serialized] public float audioVoicesVolume = 1f;

	[Serialized] public bool graphicsVSync = true;
	[Serialized] public bool graphicsSSAO = true;
	[Serialized] public bool graphicsTiltShift = true;
	[Serialized] public bool graphicsBloom = true;
	[Serialized] public bool graphicsRainEffect = true;
	[Serialized] public string graphicsColorCorrectionFilterIdentifier;

	[Serialized] public float cameraPanSpeed = 0.5f;
	[Serialized] public float cameraZoomSpeed = 0.5f;
	[Serialized] public float cameraRotationSpeed = 0.5f;
	[Serialized] public CameraRotationMode cameraRotationMode = CameraRotationMode.SNAP;
	[Serialized] public float cameraRotationSnapAngle = 45f;
	[Serialized] public bool controlsEdgeScrolling = true;
	[Serialized] public bool controlsLockCursor;

	[Serialized] public bool showGrid;
	[Serialized] public float gridLineIntensity = 0.5f;
	[Serialized] public float seeThroughObjectsAlpha = 0.5f;
	[Serialized] public bool sideMenuIsHidden;
	[Serialized] public bool trackBuilderShowHeightmarks = true;
	[Serialized] public bool trackBuilderShowGhostStats = true;
	[Serialized] public List<string> filteredThemes = new List<string>();
	[Serialized] public List<string> collapsedDecoCategories = new List<string>();
	[Serialized] public List<string> collapsedBlueprintsCategories = new List<string>();

	/// <summary>
	/// Holds only the keys the player rebound; getKeyMapping falls back to the InputManager default
	/// for any identifier not found here.
	/// </summary>
	[Serialized] private Dictionary<string, KeyCode> keyMappings = new Dictionary<string, KeyCode>();
	/// <summary>
	/// A mod with no entry here counts as inactive in isModActive.
	/// </summary>
	[Serialized] private Dictionary<string, bool> activeMods = new Dictionary<string, bool>();

	/// <summary>
	/// Not marked Serialized; getWindowSettings fills it on demand with one shared object per
	/// window name.
	/// </summary>
	private Dictionary<string, WindowSettings> windowSettings = new Dictionary<string, WindowSettings>();

	public static Settings Instance
	{
		get
		{
			if (__instance == null)
			{
				// Loaded on the first access, so the file is read at most once unless the instance
				// is cleared.
				__instance = load();
			}
			return __instance;
		}
	}

	private static string filePath
	{
		get { return FilePaths.getFolderPath("settings.json"); }
	}

	private static Settings load()
	{
		Settings settings = new Settings();
		// Any exception while reading or deserializing is logged and the defaults are kept. A file
		// whose content does not come back as a JSON object also leaves the defaults.
		try
		{
			if (File.Exists(filePath))
			{
				var values = MiniJSON.Json.Deserialize(File.ReadAllText(filePath)) as Dictionary<string, object>;
				if (values != null)
					Serializer.deserialize(new SerializationContext(SerializationContext.Context.Savegame), settings, values);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Couldn't load settings, using defaults: " + e);
		}
		return settings;
	}

	public void save()
	{
		try
		{
			// CreateDirectory does nothing if the folder already exists; it is needed for the
			// first save into a user folder that does not exist yet.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
			// Errors are only logged, so the caller cannot tell whether the file was written.
			File.WriteAllText(filePath, MiniJSON.Json.Serialize(Serializer.serialize(new SerializationContext(SerializationContext.Context.Savegame), this)));
		}
		catch (Exception e)
		{
			Debug.LogWarning("Couldn't save settings: " + e);
		}
	}

	// applies the settings the engine holds once a park is running
	public void onStartGame()
	{
		// These three options write straight into engine state (QualitySettings, Application,
		// Cursor), so the stored values have to be pushed into the engine again here.
		changeGraphicsVSync(graphicsVSync);
		changeRunInBackground(runInBackground);
		changeLockCursor(controlsLockCursor);
	}

	public KeyCode getKeyMapping(string keyIdentifier)
	{
		KeyCode keyCode;
		// A stored override wins. Otherwise the InputManager default is used, and an identifier
		// unknown to both yields KeyCode.None.
		if (keyMappings.TryGetValue(keyIdentifier, out keyCode))
			return keyCode;

		KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
		return keyMapping != null ? keyMapping.defaultKeyCode : KeyCode.None;
	}

	public void setKeyMapping(string keyIdentifier, KeyCode keyCode)
	{
		// An existing override is replaced. Setting the default key still stores an override.
		keyMappings[keyIdentifier] = keyCode;
	}

	public bool isModActive(string modIdentifier)
	{
		bool active;
		// A missing entry and a stored false both give false.
		return activeMods.TryGetValue(modIdentifier, out active) && active;
	}

	public void setModActive(string modIdentifier, bool active)
	{
		activeMods[modIdentifier] = active;
	}

	public WindowSettings getWindowSettings(string windowName)
	{
		WindowSettings settings;
		// The first request creates and caches the entry, so later callers get the same object and
		// see each other's changes.
		if (!windowSettings.TryGetValue(windowName, out settings))
		{
			settings = new WindowSettings();
			windowSettings[windowName] = settings;
		}
		return settings;
	}

	public void changeCameraRotationSnapAngle(float angle)
	{
		cameraRotationSnapAngle = angle;
		// The event lets listeners pick up the new snap angle; changing the field directly raises
		// no event.
		InternalEventManager.Instance.RaiseOnCameraSnapAngledChanged();
	}

	public void changeTutorialEnabled(bool enabled)
	{
		tutorialEnabled = enabled;
	}

	public void changeSandboxMoney(bool enabled)
	{
		sandboxMoney = enabled;
	}

	public void changeRunInBackground(bool enabled)
	{
		runInBackground = enabled;
		// Applied to the engine at once, in addition to being stored.
		Application.runInBackground = enabled;
	}

	public void changeLockCursor(bool enabled)
	{
		controlsLockCursor = enabled;
		// Confined keeps the cursor inside the game window; None releases it.
		Cursor.lockState = enabled ? CursorLockMode.Confined : CursorLockMode.None;
	}

	public void changeGraphicsVSync(bool enabled)
	{
		graphicsVSync = enabled;
		// 1 waits for every vertical blank, 0 turns VSync off.
		QualitySettings.vSyncCount = enabled ? 1 : 0;
	}

	public void changeGraphicsSSAO(bool enabled)
	{
		// Only the field changes here, with no engine call or event; the new value takes effect
		// wherever the field is read.
		graphicsSSAO = enabled;
	}

	public void changeGraphicsTiltShift(bool enabled)
	{
		graphicsTiltShift = enabled;
	}

	public void changeGraphicsBloom(bool enabled)
	{
		graphicsBloom = enabled;
	}

	public void changeRainEffect(bool enabled)
	{
		graphicsRainEffect = enabled;
	}

	public void changeGraphicsColorCorrectionFilter(string identifier)
	{
		graphicsColorCorrectionFilterIdentifier = identifier;
	}

	public void changeAudioGlobalSfxVolume(float volume)
	{
		audioGlobalSfxVolume = volume;
		// Each of the six volume setters raises the same audio-mix event after storing its value.
		EventManager.Instance.RaiseOnAudioMixChanged();
	}

	public void changeAudioWorldSfxVolume(float volume)
	{
		audioWorldSfxVolume = volume;
		EventManager.Instance.RaiseOnAudioMixChanged();
	}

	public void changeAudioAmbianceVolume(float volume)
	{
		audioAmbianceVolume = volume;
		EventManager.Instance.RaiseOnAudioMixChanged();
	}

	public void changeAudioBackgroundMusicVolume(float volume)
	{
		audioBackgroundMusicVolume = volume;
		EventManager.Instance.RaiseOnAudioMixChanged();
	}

	public void changeAudioRideMusicVolume(float volume)
	{
		audioRideMusicVolume = volume;
		EventManager.Instance.RaiseOnAudioMixChanged();
	}

	public void changeAudioVoicesVolume(float volume)
	{
		audioVoicesVolume = volume;
		EventManager.Instance.RaiseOnAudioMixChanged();
	}
}
