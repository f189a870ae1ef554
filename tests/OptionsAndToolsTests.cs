using System.IO;
using IOPath = System.IO.Path;
using System.Linq;
using System.Reflection;
using Parkitect.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J41 options and settings, J42 mods, J45 game music and sounds, J49 debug tools
public class OptionsAndToolsTests
{
    /// <summary>
    /// Reads an instance field by name, public or not, through reflection. A wrong name makes
    /// GetField return null, so GetValue throws; a wrong T throws on the cast.
    /// </summary>
    static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    // a settings tab as the settings window's prefab holds it, opened with its tab button
    static T Tab<T>(SettingsWindow window) where T : Component { return GameSession.OpenTab<T>(window); }

    // an error window another test's repeated errors opened (the watcher shows one at a time) is closed first
    static void CloseErrorWindows()
    {
        // Every open stack-trace window is closed. The two frames let the closes take effect
        // before a test counts or looks up windows.
        foreach (var w in Object.FindObjectsOfType<PerformanceIssuesWindow>()) w.windowFrame.close();
        GameSession.Frames(2);
    }

    // J41 options menu, settings tabs, key rebinding, settings saved and read back
    [Fact]
    public void EscapeOpensTheOptionsWhoseTabsChangeAndSaveTheSettings()
    {
        GameSession.Frames(1, () => GameSession.Park != null);
        CloseErrorWindows();
        var settings = Settings.Instance;
        // Kept so the test can put the UI scale and music volume back and check that closing the
        // menu restores the game speed.
        float uiScale = settings.uiScale, music = settings.audioBackgroundMusicVolume, speed = Time.timeScale;
        var menu = GameSession.Options();
        Assert.NotNull(menu);
        // An open options menu holds the game at time scale 0.
        Assert.Equal(0f, Time.timeScale);

        GameSession.Press(menu.transform.Find("openSettings").GetComponent<UnityEngine.UI.Button>());
        var window = Object.FindObjectOfType<SettingsWindow>();
        var game = Tab<GameSettingsTab>(window);
        Assert.Equal(new[] { "English" }, game.GetComponentInChildren<LanguageSelection>().GetComponent<UnityEngine.UI.Dropdown>().options.Select(o => o.text)); // the languages the game has
        // The slider runs at ten times the scale, so 12 is saved as a uiScale of 1.2. The restore
        // further down multiplies by 10 for the same reason.
        Field<UnityEngine.UI.Slider>(game, "uiScaleSlider").value = 12f;
        Field<UnityEngine.UI.Slider>(game, "backgroundMusicSlider").value = 0.4f;
        Tab<ControlSettingsTab>(window);
        Tab<GameSettingsTab>(window); // the controls tab reopened lists its keys anew
        var entries = Tab<ControlSettingsTab>(window).GetComponentsInChildren<KeyRebindEntry>();
        var scenery = entries.First(e => Field<UnityEngine.UI.Text>(e, "keyName").text == "HotkeyToggleScenery");
        var underground = entries.First(e => Field<UnityEngine.UI.Text>(e, "keyName").text == "HotkeyToggleUnderground");
        GameSession.Press(Field<UnityEngine.UI.Button>(scenery, "rebindButton"));
        GameSession.Press(KeyCode.N);
        // The rebind takes the next key pressed after the rebind button.
        Assert.Equal(KeyCode.N, settings.getKeyMapping("HotkeyToggleScenery"));
        GameSession.Press(Field<UnityEngine.UI.Button>(underground, "rebindButton"));
        GameSession.Press(KeyCode.N); // a key bound twice leaves the first binding
        Assert.Equal(KeyCode.None, settings.getKeyMapping("HotkeyToggleScenery"));

        // Reading back what save wrote checks that these values reach the file the next start
        // loads.
        settings.save();
        // what the next start reads: the settings file
        var read = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(FilePaths.getFolderPath("settings.json")));
        // MiniJSON gives numbers back as double or long, hence Convert. The float 1.2 is compared
        // to three decimal places.
        Assert.Equal(1.2, System.Convert.ToDouble(read["uiScale"]), 3);
        Assert.Equal(0.4, System.Convert.ToDouble(read["audioBackgroundMusicVolume"]), 3);
        var keys = (System.Collections.Generic.Dictionary<string, object>)read["keyMappings"];
        Assert.Equal((long)KeyCode.N, System.Convert.ToInt64(keys["HotkeyToggleUnderground"]));
        Assert.Equal((long)KeyCode.None, System.Convert.ToInt64(keys["HotkeyToggleScenery"]));

        // The reset buttons and restored sliders put the player's own settings back, and the
        // second save writes them, so later tests and starts see them unchanged.
        GameSession.Press(Field<UnityEngine.UI.Button>(scenery, "resetButton"));
        GameSession.Press(Field<UnityEngine.UI.Button>(underground, "resetButton"));
        Field<UnityEngine.UI.Slider>(game, "uiScaleSlider").value = uiScale * 10f;
        Field<UnityEngine.UI.Slider>(game, "backgroundMusicSlider").value = music;
        window.close();
        GameSession.Press(KeyCode.Escape);
        // Escape closes the menu over a few frames, after which the speed from before the menu
        // must be back.
        GameSession.Frames(30, () => OptionsMenu.instance == null);
        Assert.Null(OptionsMenu.instance);
        Assert.Equal(speed, Time.timeScale);
        settings.save();

        // the title's settings button opens them too: imperial units chosen in the game tab show temperatures in °F
        string kept = GameController.savegamesPath + "options-kept.park";
        // The park is saved first because going to the title unloads it. ContinueFromTitle reloads
        // it for the tests that follow.
        GameController.Instance.saveGame(kept, false);
        GameSession.Press(GameSession.ToTitle().transform.Find("clickSettings").GetComponent<UnityEngine.UI.Button>());
        window = Object.FindObjectOfType<SettingsWindow>();
        var units = Field<UnityEngine.UI.Dropdown>(Tab<GameSettingsTab>(window), "unitSystemDropdown");
        units.value = units.options.FindIndex(o => o.text == "IMPERIAL");
        Assert.Equal(Settings.UnitSystem.IMPERIAL, settings.unitSystem);
        // 20 °C is 20 × 9/5 + 32 = 68 °F.
        Assert.Equal("68°F", TextUtility.formatTemperature(20f));
        // The enum cast is used as the dropdown index, so the options are taken to follow the
        // enum's order.
        units.value = (int)Settings.UnitSystem.METRIC;
        window.close();
        GameSession.ContinueFromTitle(kept);
    }

    // J42 mods: a mod in the user's Mods folder is listed, shows its settings, is turned on and off one by one and all together
    [Fact]
    public void AModInTheModsFolderIsListedEnabledAndDisabled()
    {
        GameSession.Frames(1, () => GameSession.Park != null);
        string folder = IOPath.Combine(GameController.modsPath, "OptionsTestMod"); // installed before the game started (GameSession)
        // Single throws unless exactly one entry has the mod's Id.
        var entry = ModManager.Instance.getModEntries().Single(e => e.mod.Identifier == OptionsTestMod.Id);
        // The mod's assembly must be the one loaded from the Mods folder.
        Assert.Equal(folder, IOPath.GetDirectoryName(entry.mod.GetType().Assembly.Location));

        GameSession.Press(GameSession.Options().transform.Find("openSettings").GetComponent<UnityEngine.UI.Button>());
        var window = Object.FindObjectOfType<SettingsWindow>();
        var tab = Tab<ModsSettingsTab>(window);
        var disableAll = Field<UnityEngine.UI.Toggle>(tab, "disableAllMods");
        GUI.PressNextButton(I18N.GetString("Settings")); // the mod's settings button, drawn in the frame's GUI pass
        GameSession.Frames(2);
        Assert.True(Field<bool>(entry.mod, "settingsOpen") && Field<int>(entry.mod, "drawn") > 0); // the mod's own copy of the class
        // While the mod is off it has registered no key mapping.
        Assert.Null(InputManager.Instance.getKeyMapping(OptionsTestMod.Id));
        ModToggle(); // on
        Assert.True(entry.isEnabled);
        Assert.NotNull(InputManager.Instance.getKeyMapping(OptionsTestMod.Id));
        // Disabling all mods runs the mod's onDisabled, which unregisters its mapping.
        GameSession.Press(disableAll);
        Assert.Null(InputManager.Instance.getKeyMapping(OptionsTestMod.Id));
        ModToggle(); ModToggle(); // off and on again: no mod runs while all are disabled
        Assert.False(entry.isEnabled);
        GameSession.Press(disableAll);
        // The registered mapping is the mod's own, built with Id as its first argument.
        Assert.Equal(OptionsTestMod.Id, InputManager.Instance.getKeyMapping(OptionsTestMod.Id).keyGroupIdentifier);
        ModToggle(); // off
        Assert.False(entry.isEnabled);
        Assert.Null(InputManager.Instance.getKeyMapping(OptionsTestMod.Id));
        window.close();
        // Unity's == treats a destroyed window as null, so this waits for the window to be gone.
        GameSession.Frames(30, () => window == null);
        GameSession.Press(KeyCode.Escape);
        GameSession.Frames(30, () => OptionsMenu.instance == null);
        // Closing the settings window calls the mod's onSettingsClosed.
        Assert.False(Field<bool>(entry.mod, "settingsOpen"));
    }

    // a click on the mod's toggle (the one unlabelled), drawn in the frame's GUI pass
    static void ModToggle()
    {
        // An empty label picks the unlabelled button. The next frame's GUI pass takes the press.
        GUI.PressNextButton("");
        GameSession.Frames(1);
    }

    // J45 background music mixed by zoom and by a pause
    [Fact]
    public void ZoomAndPauseSetTheBackgroundMusicMix()
    {
        GameSession.Frames(1, () => GameSession.Park != null);
        var camera = Camera.main.GetComponent<CameraController>();
        var fabric = Fabric.EventManager.Instance;
        // The wheel is read with the mouse held in the middle of the screen.
        Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
        // The wheel's sign depends on which half the zoom starts in, so twenty frames of scrolling
        // have room to change it.
        float zoom = camera.getZoomPercentage(), wheel = zoom > 0.5f ? -20f : 20f;
        for (int i = 0; i < 20; i++)
        {
            Input.SetAxis("Mouse ScrollWheel", wheel);
            GameSession.Frames(1);
        }
        // The music's ZoomLevel follows the camera over several frames, so the test waits until it
        // is within 1e-5.
        GameSession.Frames(400, () => Mathf.Abs(fabric.GetGlobalParameter("ZoomLevel") - camera.getZoomPercentage()) < 1e-5f);
        Assert.NotEqual(zoom, camera.getZoomPercentage(), 2);
        Assert.Equal(camera.getZoomPercentage(), fabric.GetGlobalParameter("ZoomLevel"), 3);

        GameSession.Press(KeyCode.Space); // pause: the music plays in full
        // While paused, ZoomLevel climbs to 1.
        GameSession.Frames(400, () => fabric.GetGlobalParameter("ZoomLevel") >= 1f);
        Assert.Equal(1f, fabric.GetGlobalParameter("ZoomLevel"), 3);
        GameSession.Press(KeyCode.Space);
        Assert.True(Time.timeScale > 0f);
        GameSession.Frames(400, () => Mathf.Abs(fabric.GetGlobalParameter("ZoomLevel") - camera.getZoomPercentage()) < 1e-5f);
        Assert.Equal(camera.getZoomPercentage(), fabric.GetGlobalParameter("ZoomLevel"), 3);

        // This scrolls back in steps of 0.1 toward the starting zoom, for at most 60 frames,
        // stopping within 0.02 of it.
        for (int i = 0; i < 60 && Mathf.Abs(camera.getZoomPercentage() - zoom) > 0.02f; i++)
        {
            Input.SetAxis("Mouse ScrollWheel", Mathf.Sign(zoom - camera.getZoomPercentage()) * 0.1f);
            GameSession.Frames(1);
        }
        var at = camera.transform.position + Vector3.one; // the camera settles before the next test points the mouse
        // at starts one unit off on each axis, so the first check fails. The wait ends once the
        // camera stays put from one frame to the next.
        GameSession.Frames(600, () => { bool still = camera.transform.position == at; at = camera.transform.position; return still; });
    }

    // J49 debug tools: spawn and settings menus, the console, the exception watcher's stack-trace window; J45 ambient sound
    [Fact]
    public void DebugMenusSpawnAndToggleRainAndRepeatedErrorsShowTheirStackTrace()
    {
        var park = GameSession.Park;
        CloseErrorWindows();
        var prefs = ScriptableSingleton<DebugPreferences>.Instance;
        // Turned on for the debug menus below and turned off again once they are done.
        prefs.drawDebugUI = true;
        var tools = new GameObject("DebugTools");
        tools.AddComponent<DebugSpawnMenu>();
        tools.AddComponent<DebugSettingsMenu>();
        Global.PERSON_SPAWN = false; // only the menu spawns
        int people = park.getPeople().Count;
        GUI.PressNextButton("Spawn Guest"); // drawn in the frame's GUI pass
        GameSession.Frames(2);
        // Spawning is switched back on before the checks, so a failed check does not leave it off.
        Global.PERSON_SPAWN = true;
        Assert.Equal(people + 1, park.getPeople().Count);
        // The newest person is last in the list.
        Assert.IsType<Guest>(park.getPeople().Last());

        // Kept so the toggle is checked from whichever weather the park is in.
        bool raining = park.weatherController.IsRaining;
        GUI.PressNextButton("Toggle Rain");
        GameSession.Frames(1);
        Assert.NotEqual(raining, park.weatherController.IsRaining);
        var sounds = ScriptableSingleton<SoundAssetManager>.Instance;
        var posted = Fabric.EventManager.Instance.GetLastPosted();
        Assert.Equal(sounds.ambient.name, posted.eventName);
        // Rain toggled off posts the sun parameter, and rain toggled on posts the rain parameter.
        Assert.Equal(raining ? sounds.ambientSun : sounds.ambientRain, posted.parameter);
        GUI.PressNextButton("Toggle Rain");
        GameSession.Frames(1);
        Assert.Equal(raining, park.weatherController.IsRaining);
        var back = Fabric.EventManager.Instance.GetLastPosted(); // rain and sun switch the ambient sound apart
        Assert.Equal((posted.eventName, Fabric.EventAction.SetSwitch), (back.eventName, back.action));
        Assert.NotEqual(posted.parameter, back.parameter);
        prefs.drawDebugUI = false;
        // Destroy removes the menus at the end of the frame.
        Object.Destroy(tools);

        var console = DebugConsole.Instance;
        console.toggleVisibility();
        int windows = UIWindowsController.Instance.getWindows().Count;
        // The loop runs from 0 to 50 inclusive, so the same error is logged 51 times.
        for (int i = 0; i <= 50; i++) Debug.LogError("options test error");
        Assert.Contains("options test error", Field<string>(console, "logText"));
        console.toggleVisibility();
        // The newest window is last in the controller's list.
        var window = UIWindowsController.Instance.getWindows().Last().GetComponentInChildren<PerformanceIssuesWindow>();
        Assert.Equal(windows + 1, UIWindowsController.Instance.getWindows().Count);
        Assert.Contains("options test error", Field<UnityEngine.UI.InputField>(window, "stacktraceInputComponent").text);
        window.windowFrame.close();
        GameSession.Frames(30, () => UIWindowsController.Instance.getWindows().Count == windows);
    }
}

// a mod as a player installs one: it adds a key binding while it is enabled and draws its settings
public class OptionsTestMod : IMod, IModSettings
{
    /// <summary>
    /// Public fields, read by name through Field because entry.mod is an instance of the class
    /// loaded from the Mods folder.
    /// </summary>
    public bool settingsOpen;
    public int drawn;
    public void onSettingsOpened() { settingsOpen = true; }
    public void onDrawSettingsUI() { drawn++; }
    public void onSettingsClosed() { settingsOpen = false; }
    public const string Id = "OptionsTestMod";
    /// <summary>
    /// A single instance, so onDisabled unregisters the same mapping that onEnabled registered.
    /// </summary>
    private readonly KeyMapping mapping = new KeyMapping(Id, KeyCode.K, KeyCode.None);
    public string Identifier { get { return Id; } }
    public string Name { get { return "Options test mod"; } }
    public string Description { get { return "Binds K"; } }
    public void onEnabled() { InputManager.Instance.registerKeyMapping(mapping); }
    public void onDisabled() { InputManager.Instance.unregisterKeyMapping(mapping); }
}
