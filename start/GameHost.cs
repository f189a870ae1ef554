using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IOPath = System.IO.Path;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host's part of the game, as Unity's would be: paths, assets, the scenes in build order and the frame loop.
public static class GameHost
{
    public const float FrameTime = 1f / 60f;

    // StreamingAssets ships in the repository beside the game's code; the user folder stands for the player's documents
    public static void SetPaths(string userFolder)
    {
        string data = FindUp(IOPath.Combine("001_Assets", "StreamingAssets")) ?? throw new DirectoryNotFoundException("001_Assets/StreamingAssets");
        Application.dataPath = IOPath.GetDirectoryName(data);
        Application.streamingAssetsPath = data;
        userFolder = IOPath.GetFullPath(userFolder ?? IOPath.Combine(IOPath.GetTempPath(), "ParkitectUser-" + Guid.NewGuid().ToString("N").Substring(0, 8)));
        Directory.CreateDirectory(userFolder);
        Application.persistentDataPath = userFolder;
        Application.temporaryCachePath = IOPath.Combine(userFolder, "Cache");
        Environment.SetEnvironmentVariable("HOME", userFolder); // FilePaths keeps the game's folders in the user's Documents
        Directory.CreateDirectory(IOPath.Combine(userFolder, "Documents"));
    }

    static string FindUp(string relative)
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, IOPath.GetDirectoryName(SourceFile()) })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (Directory.Exists(IOPath.Combine(dir.FullName, relative))) return IOPath.Combine(dir.FullName, relative);
        return null;
    }

    static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") { return path; }

    public static void LoadAssets()
    {
        GameAssets.Load();
        foreach (var t in menuWindows) GameAssets.Prefab(t); // the menu's windows are assets too
    }

    // the build settings' scenes: loading (GameLoader), title, the loader's loading screen, audio, the park and the scenario editor
    public static void RegisterScenes()
    {
        SceneManager.RegisterScene("loading", s =>
        {
            var eventSystem = NewEventSystem();
            var canvas = Canvas("LoadingCanvas");
            canvas.AddComponent<CanvasGroup>();
            var loader = canvas.AddComponent<GameLoader>();
            loader.eventSystemObject = eventSystem;
            loader.fadeDuration = 0.25f;
            GameAssets.Fill(loader, canvas, 1);
        });
        SceneManager.RegisterScene("alphaSplashScene", s =>
        {
            NewEventSystem();
            NewCamera("Main Camera");
            var canvas = Canvas("TitleCanvas");
            canvas.AddComponent<CanvasGroup>();
            canvas.AddComponent<AudioSource>();
            var splash = canvas.AddComponent<AlphaSplash>();
            var panel = new GameObject("NewestAvailableVersionPanel", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
            panel.transform.SetParent(canvas.transform, false);
            splash.newestAvailableVersionPanel = (RectTransform)panel.transform;
            GameAssets.Fill(splash, canvas, 1);
            GameAssets.Listeners(canvas); // its buttons: start, new scenario, continue
        });
        SceneManager.RegisterScene("loadingScreen", s =>
        {
            var root = Canvas("LoadingScreen");
            root.tag = "LoadingScreen";
            var screen = new GameObject("Screen", typeof(RectTransform));
            screen.transform.SetParent(root.transform, false);
            screen.AddComponent<CanvasGroup>();
            var slider = new GameObject("Progress", typeof(RectTransform), typeof(Slider));
            slider.transform.SetParent(screen.transform, false);
            var animation = screen.AddComponent<LoadingScreenAnimationController>();
            animation.root = root;
            animation.peepRootGO = EngineHost.CreatePrefab("Peep", typeof(Animator));
            new GameObject("HeadJ").transform.SetParent(animation.peepRootGO.transform, false);
            animation.fadeInDuration = animation.fadeOutDuration = 0.25f;
            GameAssets.Fill(animation, screen, 1);
        });
        SceneManager.RegisterScene("audio", s => new GameObject("Audio", typeof(AudioListener)));
        SceneManager.RegisterScene("main", s =>
        {
            var gc = new GameObject("GameController") { tag = "GameController" };
            var controller = gc.AddComponent<GameController>();
            controller.parkGO = GameAssets.Prefab(typeof(Park)).gameObject;
            GameAssets.Fill(controller, gc, 1);
            var cam = NewCamera("Main Camera");
            cam.transform.eulerAngles = new Vector3(45f, 0f, 0f); // the controller's pitch out of the map view (it keeps 45° to 90°), at its base zoom
            cam.transform.position = -cam.transform.forward * CameraController.baseZoom;
            GameAssets.Fill(cam.AddComponent<CameraController>(), cam, 1);
            var statsView = cam.AddComponent<StatsViewImageEffect>(); // the overlays' image effect, off until one is shown
            GameAssets.Fill(statsView, cam, 1);
            statsView.enabled = false;
            cam.AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>().enabled = false; // the menus' background blur
            var keyLight = new GameObject("Directional Light").AddComponent<Light>(); // the sun, dimmed in the rain by the light mood
            keyLight.transform.rotation = Quaternion.Euler(35f, 315f, 0f);
            var mood = keyLight.gameObject.AddComponent<LightMoodController>();
            mood.keyLight = keyLight;
            mood.c = cam.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
            new GameObject("WorldSpaceUICamera", typeof(Camera)).AddComponent<CameraContdormeNiaSpaceUI>(); // renders the world-space UI
            var canvas = Canvas("UICanvas");
            GameAssets.Fill(canvas.AddComponent<UIWindowsController>(), canvas, 1);
            foreach (var t in new[] { typeof(UIMenuController), typeof(NotificationBar), typeof(UITooltipController), typeof(UIScaledOverlayController),
                typeof(UIWorldOverlayController), typeof(UIWorldSpaceController), typeof(SystemNotificationManager), typeof(WeatherCurrentVisualizer) })
            {
                var go = new GameObject(t.Name, typeof(RectTransform));
                go.transform.SetParent(canvas.transform, false);
                ((RectTransform)go.transform).anchorMin = Vector2.zero; // spanning the canvas
                ((RectTransform)go.transform).anchorMax = Vector2.one;
                ((RectTransform)go.transform).sizeDelta = Vector2.zero;
                if (t == typeof(UITooltipController)) new GameObject("Tooltip", typeof(RectTransform), typeof(Text)).transform.SetParent(go.transform, false);
                var ui = go.AddComponent(t);
                if (ui is NotificationBar) // the bar's style list: the default style
                {
                    var style = new NotificationStyle { notificationType = Notification.Type.DEFAULT };
                    GameAssets.Fill(style, go, 1);
                    typeof(NotificationBar).GetField("notificationStyles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, new[] { style });
                }
                GameAssets.Fill(ui, go, 1);
            }
            var menu = canvas.GetComponentInChildren<UIMenuController>();
            MenuBar(menu.gameObject); // after the canvas's fills, which take the first part they find
            Displays(canvas, menu.transform);
            NewEventSystem();
        });
        SceneManager.RegisterScene("scenarioEditor", s =>
        {
            var canvas = Canvas("ScenarioEditorCanvas"); // the editor's menu, shown once the park size is set
            var menu = new GameObject("ScenarioEditorMenu", typeof(RectTransform));
            menu.transform.SetParent(canvas.transform, false);
            canvas.AddComponent<ScenarioEditorController>().menus = new[] { menu };
            MenuButton<UIMenuWindowButton>(menu, "ScenarioEditorWindow").windowContentGO = ScriptableSingleton<UIAssetManager>.Instance.scenarioEditorWindowGO;
        });
    }

    // the menu bar's buttons: the bulldozer and one a window the player opens from the menu (finances, also opened from
    // the money display; staff, overlays and utility buildings, which no game code opens), each toggle calling its onChanged;
    // the game speed's buttons
    static readonly Type[] menuWindows = { typeof(ParkFinanceWindow), typeof(StaffManagementWindow), typeof(ParkVisualizersWindow), typeof(UtilityBuildingBuilderWindow) };

    // the build catalogs' and the tools' windows (plain windows holding the builder tabs, the land tools, the path builder), by the menu button's name;
    // the blueprints' window builds a blueprint picked from its list and makes one of objects selected
    static readonly Dictionary<string, Type[]> catalogWindows = new Dictionary<string, Type[]>
    {
        ["Attractions"] = new[] { typeof(AttractionBuilderTab) },
        ["Shops"] = new[] { typeof(ShopBuilderTab) },
        ["Scenery"] = new[] { typeof(DecoBuilderTab), typeof(StructureBuilderTab), typeof(PathAttachmentsBuilderTab) },
        ["Landscape"] = new[] { typeof(Terraformer), typeof(TerrainTypeTool), typeof(WaterTools), typeof(LandOwnershipTools), typeof(ZoningTools), typeof(ScenarioLandTools), typeof(SpawnBuilderTab) },
        ["Paths"] = new[] { typeof(PathBuilder) },
        ["Blueprints"] = new[] { typeof(BlueprintBuildingPanel), typeof(BlueprintCreationPanel) },
    };

    static T MenuButton<T>(GameObject menu, string name) where T : UIMenuButton
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(menu.transform, false);
        go.AddComponent<Toggle>();
        var button = go.AddComponent<T>();
        GameAssets.Listeners(go); // its toggle calls onChanged
        return button;
    }

    static void MenuBar(GameObject menu)
    {
        T Button<T>(string name) where T : UIMenuButton { return MenuButton<T>(menu, name); }
        Button<UIMenuToolButton>("Bulldozer").toolGO = (MenuTool)GameAssets.Prefab(typeof(BulldozerTool));
        foreach (var t in menuWindows) Button<UIMenuWindowButton>(t.Name).windowContentGO = (UIWindow)GameAssets.Prefab(t);
        foreach (var c in catalogWindows) Button<UIMenuWindowButton>(c.Key).windowContentGO = GameAssets.TabbedWindow(c.Key, c.Value);
        var scenery = menu.transform.Find("Scenery").GetComponent<UIMenuWindowButton>().windowContentGO; // the scenery window's pipette
        UnityEngine.Object.Instantiate(GameAssets.Prefab(typeof(ObjectPipetteButton)).gameObject, scenery.transform).name = nameof(ObjectPipetteButton);
        foreach (var level in new[] { 0, 1, 2, 3 }) // the speed controls: pause and the three speeds
        {
            var go = new GameObject("Speed" + level, typeof(RectTransform), typeof(Image));
            go.SetActive(false); // its fields set before it wakes
            go.transform.SetParent(menu.transform, false);
            var speed = go.AddComponent<TimeSpeedControlButton>();
            speed.speedLevel = level;
            speed.image = go.GetComponent<Image>();
            go.SetActive(true);
        }
        var landscape = menu.transform.Find("Landscape").GetComponent<UIMenuWindowButton>().windowContentGO.transform; // its script hides buying land in the scenario editor, where alone the editor's land tools show
        landscape.gameObject.AddComponent<TerrafomWindow>().buyLandTabButton = landscape.Find("Tabs/LandOwnershipTools").gameObject;
        landscape.Find("Tabs/ScenarioLandTools").gameObject.AddComponent<ScenarioEditorRestricted>();
        landscape.Find("Tabs/SpawnBuilderTab").gameObject.AddComponent<ScenarioEditorRestricted>(); // the editor's guest spawns, on paths of land no one can buy
    }

    // the main UI's displays: the money (a click opens the finances), the date, the guest count, the temperature, the month's
    // forecast gauge, the park rating (its parts in its tooltip, hidden until the mouse is over it); the button beside the menu
    // bar that hides it. Each made apart before it wakes, so its fields take parts of its own, then placed on the canvas
    static void Displays(GameObject canvas, Transform menu)
    {
        foreach (var t in new[] { typeof(MoneyVisualizer), typeof(DateVisualizer), typeof(GuestCountVisualizer), typeof(TemperatureVisualizer),
            typeof(WeatherForecastVisualizer), typeof(ParkRatingVisualizer), typeof(SideMenuHiderButton) })
        {
            var go = new GameObject(t.Name, typeof(RectTransform));
            go.SetActive(false);
            var ui = go.AddComponent(t);
            if (ui is SideMenuHiderButton hider) hider.sideMenu = menu;
            GameAssets.Fill(ui, go, 1);
            if (ui is ParkRatingVisualizer rating) // coloured from bad (red) to good (green)
            {
                rating.parkRatingTooltip.gameObject.SetActive(false);
                rating.ratingLevelGradient = ScriptableSingleton<AssetManager>.Instance.negativeToPositiveColorPalette.gradient;
            }
            if (ui is MoneyVisualizer) // light figures, red below zero
                foreach (var f in new[] { "positiveMoneyColor", "negativeMoneyColor", "positiveIncomeColor", "negativeIncomeColor" })
                    t.GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, f.StartsWith("negative") ? Color.red : Color.white);
            GameAssets.Listeners(go); // the hider's button calls its onClick
            go.transform.SetParent(canvas.transform, false);
            go.SetActive(true);
        }
    }

    static GameObject Canvas(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.AddComponent<Canvas>();
        var rect = (RectTransform)go.transform; // a screen-space canvas covers the screen
        rect.sizeDelta = new Vector2(Screen.width, Screen.height);
        rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
        return go;
    }

    static GameObject NewEventSystem() { var go = new GameObject("EventSystem"); go.AddComponent<EventSystem>(); return go; }

    static GameObject NewCamera(string name)
    {
        var go = new GameObject(name) { tag = "MainCamera" };
        go.AddComponent<Camera>();
        new GameObject("AudioListener", typeof(AudioListener)).transform.SetParent(go.transform, false); // a child: CameraController moves it to the point looked at
        return go;
    }

    // starts the game at the loading scene and steps frames until `frames` have run, `until` holds or the game quits;
    // `onFrame` is the player's part (clicks) and runs after each frame
    public static int Run(int frames, Func<int, bool> onFrame)
    {
        Screen.SetResolution(1920, 1080, false);
        Input.SetButton("Remove", KeyCode.Delete); // the project's input settings: the virtual button the game reads and its key
        SceneManager.LoadScene(0);
        int frame = 0;
        while (frame < frames && !EngineHost.QuitRequested)
        {
            EngineHost.Step(FrameTime);
            frame++;
            if (onFrame != null && !onFrame(frame)) break;
        }
        return frame;
    }

    // the title screen is shown once the GameLoader has finished and removed itself
    public static bool TitleShown { get { return SceneManager.GetSceneByName("alphaSplashScene").isLoaded && UnityEngine.Object.FindObjectOfType<GameLoader>() == null; } }

    public static Park LoadedPark
    {
        get
        {
            var gc = GameController.Instance;
            return gc != null && gc.park != null && !gc.isLoadingGame ? gc.park : null;
        }
    }
}
