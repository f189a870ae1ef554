using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("ByName", "Tests")]
[assembly: TestCaseOrderer("ByName", "Tests")]

// The tests share one running game, so they run in the same order on every run and machine: by class, then by name.
public class ByName : ITestCollectionOrderer, ITestCaseOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        => collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);

    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase
        => cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
}

// The game as the start runs it (GameHost: paths, assets, scenes), started once for all tests: GameLoader, title
// screen, then the park of "Sandbox small.scenario". The engine is global, so the tests run one after another.
public static class GameSession
{
    static bool started;

    // the park of the running game (a loaded savegame replaces it)
    public static Park Park
    {
        get
        {
            if (started) return GameController.Instance.park;
            started = true;
            UnityEngine.Random.InitState(1); // the same game every run: guests' choices follow the engine's random numbers
            GameHost.SetPaths(null);
            // the player's mod in the user's Mods folder before the game starts (the title screen loads the mods)
            string mod = System.IO.Path.Combine(GameController.modsPath, "OptionsTestMod");
            System.IO.Directory.CreateDirectory(mod);
            System.IO.File.Copy(typeof(OptionsTestMod).Assembly.Location, System.IO.Path.Combine(mod, "OptionsTestMod.dll"), true);
            GameHost.LoadAssets();
            GameHost.RegisterScenes();
            bool clicked = false;
            GameHost.Run(3000, frame =>
            {
                if (!clicked && GameHost.TitleShown) { clicked = true; Loader.Instance.load(GameController.GameMode.NORMAL); }
                return GameHost.LoadedPark == null;
            });
            return GameHost.LoadedPark ?? throw new InvalidOperationException("the park did not load");
        }
    }

    // runs frames as the host does; `until` stops early once it holds
    public static int Frames(int count, Func<bool> until = null)
    {
        for (int i = 0; i < count; i++)
        {
            if (until != null && until()) return i;
            EngineHost.Step(GameHost.FrameTime);
        }
        return count;
    }

    // the player's mouse: the camera looks down on a point of the land and the mouse points at it
    public static void MouseOver(float x, float z)
    {
        var world = new Vector3(x, GameSession.Park.getTerrain(new Vector3(x, 0, z)).getHighestHeight(), z);
        Look(world + new Vector3(0, 12, -8), world, world);
    }

    // the terraformer's mouse dragged up (dy > 0) or down from a tile raises or lowers it
    public static void Terraform(int x, int z, float dy)
    {
        var tool = GameSession.OpenTool<Terraformer>("Landscape");
        GameSession.MouseOver(x + 0.5f, z + 0.5f); GameSession.Frames(1);
        Input.SetMouseButton(0, true); GameSession.Frames(1);
        Input.SetMousePosition(Input.mousePosition + new Vector3(0f, dy, 0f)); GameSession.Frames(1);
        Input.SetMouseButton(0, false); GameSession.Frames(1);
        GameSession.CloseTool(tool);
    }

    // the player's camera looks from `eye` at `target`, closer than the camera controller's zoom goes (so with a near clip
    // plane to match), and the mouse points at `world`
    public static void Look(Vector3 eye, Vector3 target, Vector3 world)
    {
        var cam = Camera.main;
        cam.transform.position = eye;
        cam.transform.rotation = Quaternion.LookRotation(target - eye);
        cam.nearClipPlane = 0.3f;
        Input.SetMousePosition(cam.WorldToScreenPoint(world));
    }

    // the player picks the item in the catalog listing it (the utility buildings', shops' or scenery's): its builder
    public static Builder Pick(Prefabs item) { return Pick((BuildableObject)AssetManager.Instance.getPrefab(item)); }

    public static Builder Pick(BuildableObject item)
    {
        if (item is UtilityBuilding) return Pick(CatalogEntry<Parkitect.UI.UtilityBuildingBuilderTab, Parkitect.UI.UIItemEntry>(nameof(Parkitect.UI.UtilityBuildingBuilderWindow), item));
        if (item is Shop) return Pick(CatalogEntry<Parkitect.UI.ShopBuilderTab, Parkitect.UI.UIItemEntry>("Shops", item));
        if (item is PathAttachment) return Pick(CatalogEntry<Parkitect.UI.PathAttachmentsBuilderTab, Parkitect.UI.UIItemEntry>("Scenery", item));
        if (item is Structure) return Pick(CatalogEntry<Parkitect.UI.StructureBuilderTab, Parkitect.UI.UIItemEntry>("Scenery", item));
        return Pick(CatalogEntry<Parkitect.UI.DecoBuilderTab, Parkitect.UI.UIItemEntry>("Scenery", item));
    }

    // the player picks a flat ride in the attractions' catalog and clicks its centre tile (x, z); the ride's window opens and
    // its state tab has him place the entrance, then the exit, on the south side (tiles (x-1, z-2) and (x+1, z-2))
    public static FlatRide BuildFlatRide(Prefabs kind, int x, int z)
    {
        Park.parkInfo.setMoney(1000000f);
        Pick(CatalogEntry<Parkitect.UI.AttractionBuilderTab, Parkitect.UI.FlatRideBuilderEntry>("Attractions", AssetManager.Instance.getPrefab<FlatRide>(kind)));
        int count = Park.getAttractions().Count;
        Click(x + 0.5f, z + 0.5f);
        var ride = (FlatRide)Park.getAttractions()[count];
        Frames(120, () => ride.GetComponent<DropAnimator>() == null);
        Click(x - 0.3f, z - 1.4f);
        Click(x + 1.3f, z - 1.4f);
        Frames(120, () => UnityEngine.Object.FindObjectOfType<DropAnimator>() == null);
        InfoWindow<Parkitect.UI.AttractionInfoWindow>(ride).GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
        Frames(1);
        return ride;
    }

    // the player presses the mouse on the first tile and lets go on the last (`hover` points the mouse at a tile) with a
    // builder of the catalog or a tool, which is closed afterwards; what it built
    public static List<BuildableObject> Build(Builder builder, (int x, int z) from, (int x, int z) to, Action<int, int> hover)
    {
        var built = new List<BuildableObject>();
        builder.OnBuilt += b => built.Add(b);
        Frames(2);
        hover(from.x, from.z);
        Input.SetMouseButton(0, true);
        Frames(1);
        hover(to.x, to.z);
        Input.SetMouseButton(0, false);
        Frames(2);
        CloseTool(builder);
        return built;
    }

    // the player opens a tool's window from the menu (the landscape, paths or utility buildings' window) and the tool's tab
    public static T OpenTool<T>(string window) where T : Component { return OpenTab<T>(OpenFromMenu(window)); }

    // the player closes the window the tool sits in (a catalog's builder: the catalog it was picked from; one in none is
    // ended); until the tool is gone
    public static void CloseTool(Component tool)
    {
        var frame = tool != null ? tool.GetComponentInParent<Parkitect.UI.UIWindowFrame>() : null;
        if (frame == null && tool is Builder builder) pickedFrom.Remove(builder, out frame);
        if (frame != null) frame.close(); else if (tool != null) UnityEngine.Object.Destroy(tool.gameObject);
        Frames(60, () => tool == null);
    }

    // the player picks a tracked ride in the catalog, turns its builder once with R if asked, and clicks the station's
    // first tile: the ride's track builder, its window's buttons calling it as the prefab wires them
    public static TrackBuilder OpenTrackBuilder(Prefabs kind, int x, int z, bool turned, out TrackedRide ride)
    {
        Park.parkInfo.setMoney(1000000f);
        Pick(CatalogEntry<Parkitect.UI.AttractionBuilderTab, Parkitect.UI.TrackedRideBuilderEntry>("Attractions", AssetManager.Instance.getPrefab<TrackedRide>(kind)));
        if (turned)
        {
            Frames(2);
            Press(KeyCode.R);
        }
        int count = Park.getAttractions().Count;
        Click(x + 0.5f, z + 0.5f);
        ride = (TrackedRide)Park.getAttractions()[count];
        return UnityEngine.Object.FindObjectsOfType<TrackBuilder>().Single(b => b.gameObject.activeInHierarchy);
    }

    // a ride picked in the tracked rides tab, built as a loop from its station at (x, z), its entrance and exit on the tiles
    // clicked, the builders closed
    public static TrackedRide BuildRide(Prefabs kind, int x, int z, bool turned, (float x, float z) entrance, (float x, float z) exit)
    {
        var tb = OpenTrackBuilder(kind, x, z, turned, out var ride);
        BuildLoop(tb);
        Press(tb.transform.Find("startBuildingEntrance").GetComponent<Button>());
        Click(entrance.x, entrance.z);
        Click(exit.x, exit.z);
        CloseTool(tb);
        Press(KeyCode.Escape); // the entrance builder it leaves open (its window gone) is ended, or it takes the next click
        return ride;
    }

    // a station and a loop of straights and right curves back to it
    public static void BuildLoop(TrackBuilder tb)
    {
        var straight = tb.curveButtons[2].toggle; var right = tb.curveButtons[4].toggle;
        Press(tb.stationToggle);
        Build(straight);
        Build(right, 2);
        Build(straight, 4);
        Build(right, 2);
        Build(straight);
    }

    // the player clicks the menu bar's button of a window: the window it opens
    public static W OpenFromMenu<W>() where W : Parkitect.UI.UIWindow
    {
        var button = Parkitect.UI.UIMenuController.Instance.GetComponentsInChildren<Parkitect.UI.UIMenuWindowButton>().Single(b => b.windowContentGO is W);
        Press(button.GetComponent<Toggle>());
        return Parkitect.UI.UIWindowsController.Instance.getWindows().Last().GetComponentInChildren<W>();
    }

    // the player clicks the menu's button of a window the game has no class for (a build catalog, the editor's window): the window it opens
    public static Parkitect.UI.UIWindow OpenFromMenu(string name)
    {
        var button = UnityEngine.Object.FindObjectsOfType<Parkitect.UI.UIMenuWindowButton>().Single(b => b.name == name); // the main or the editor's menu
        Press(button.GetComponent<Toggle>());
        return Parkitect.UI.UIWindowsController.Instance.getWindows().Last().GetComponentInChildren<Parkitect.UI.UIWindow>();
    }

    // the player opens a build catalog from the menu and its tab listing such entries, and pages the catalog to the item's entry
    public static E CatalogEntry<Tab, E>(string name, BuildableObject item) where Tab : Parkitect.UI.BuilderTab where E : Parkitect.UI.UIItemEntry
    {
        var window = OpenFromMenu(name);
        var tab = OpenTab(window, window.GetComponentsInChildren<Tab>(true).First(t => t.builderItemEntryGO is E));
        E entry;
        for (int page = 0; (entry = tab.GetComponentsInChildren<E>().FirstOrDefault(e => e.item == item)) == null && page < 50; page++)
            Press(tab.GetComponentInChildren<Parkitect.UI.UIListPanel>().nextPageButton); // the catalog's next page button
        return entry;
    }

    // a click on a catalog entry: the builder it starts
    public static Builder Pick(Parkitect.UI.UIItemEntry entry)
    {
        var frame = entry.GetComponentInParent<Parkitect.UI.UIWindowFrame>();
        Press(entry.button);
        var builder = UnityEngine.Object.FindObjectsOfType<Builder>().Last(b => b.builtObjectGO == entry.item);
        pickedFrom[builder] = frame;
        return builder;
    }

    static readonly Dictionary<Builder, Parkitect.UI.UIWindowFrame> pickedFrom = new Dictionary<Builder, Parkitect.UI.UIWindowFrame>(); // the catalog a builder was picked from

    // the player hires in a staff tab of the staff window, picks the new employee up with the pick-up button of his entry in
    // the tab's list and drops him where `drop` clicks
    public static E Hire<Tab, E>(Action drop) where Tab : Parkitect.UI.EmployeeManagementTab<E> where E : Employee
    {
        var window = OpenFromMenu<Parkitect.UI.StaffManagementWindow>();
        var tab = OpenTab<Tab>(window);
        Press(tab.transform.Find("hireButton").GetComponent<Button>());
        var employee = (E)Park.getEmployees().Last();
        Press(tab.GetComponentsInChildren<Parkitect.UI.EmployeeEntry>().Single(e => e.getObject() == employee).transform.Find("pickUp").GetComponent<Button>());
        window.windowFrame.close();
        drop();
        return employee;
    }

    // a click on the button of a window's tab (the one given, else the first of its type): the tab group opens the tab's page
    // (its buttons in "Tabs", its pages in "Content")
    public static T OpenTab<T>(Component window, T tab = null) where T : Component
    {
        tab = tab ?? window.GetComponentInChildren<T>(true);
        int page = 0;
        while (tab.transform.parent.GetChild(page) != tab.transform) page++;
        var button = window.transform.Find("Tabs").GetChild(page).GetComponent<Button>();
        Assert.True(button.gameObject.activeInHierarchy); // the window shows the tab's button for its object
        Press(button);
        Frames(1);
        return tab;
    }

    // the player presses Escape until the options menu opens (the cancel key closes open windows first)
    public static Parkitect.UI.OptionsMenu Options()
    {
        for (int i = 0; i < 100 && Parkitect.UI.OptionsMenu.instance == null; i++) Press(KeyCode.Escape);
        return Parkitect.UI.OptionsMenu.instance;
    }

    // the options menu's Quit, confirmed: the park is left for the title screen (unless it shows already)
    public static AlphaSplash ToTitle()
    {
        if (!GameHost.TitleShown) { Press(Options().quitButton); Confirm(); }
        Frames(3000, () => GameHost.TitleShown && UnityEngine.Object.FindObjectOfType<AlphaSplash>() != null);
        return UnityEngine.Object.FindObjectOfType<AlphaSplash>();
    }

    // from the park, the title's Start: the new game window starts the scenario with the sandbox switch as given
    public static Park StartFromTitle(string scenario, bool sandbox)
    {
        Press(ToTitle().transform.Find("clickStart").GetComponent<Button>());
        var window = UnityEngine.Object.FindObjectOfType<Parkitect.UI.NewGameWindow>();
        Frames(1);
        window.savegamePicker.setSelectedSavegameEntry(scenario);
        if (window.sandboxToggle.isOn != sandbox) Press(window.sandboxToggle);
        Press(window.transform.Find("onStartClicked").GetComponent<Button>());
        Frames(3000, () => GameHost.LoadedPark != null);
        return GameHost.LoadedPark;
    }

    // from the park, the title's "new scenario": the scenario editor on a blank park, its scene loaded once the loading screen is gone
    public static Park OpenScenarioEditor()
    {
        Press(ToTitle().transform.Find("clickNewScenario").GetComponent<Button>());
        Frames(3000, () => GameHost.LoadedPark != null && GameController.Instance.isInScenarioEditor && GameObject.FindGameObjectWithTag("LoadingScreen") == null);
        return GameHost.LoadedPark;
    }

    // from the park or the editor, the title's Continue: the load window loads the file
    public static Park ContinueFromTitle(string file)
    {
        Press(ToTitle().continueButton);
        var window = UnityEngine.Object.FindObjectOfType<Parkitect.UI.LoadGameWindow>();
        Frames(1);
        window.savegamePicker.setSelectedSavegameEntry(file);
        Press(window.transform.Find("onLoadClicked").GetComponent<Button>());
        Frames(3000, () => GameHost.LoadedPark != null);
        return GameHost.LoadedPark;
    }

    // opens the load picker from the options menu, picks the file and loads it; the loaded park replaces the old one (in
    // the editor, once the loading screen is gone: the editor's scene loads after the park)
    public static Park LoadFromOptions(string file)
    {
        var old = GameController.Instance.park;
        Press(Options().transform.Find("onLoad").GetComponent<Button>());
        var window = UnityEngine.Object.FindObjectOfType<Parkitect.UI.LoadGameWindow>();
        Frames(1);
        window.savegamePicker.setSelectedSavegameEntry(file);
        Assert.Equal(file, window.savegamePicker.getSelectedSavegameEntry().savegameFile.path);
        Press(window.transform.Find("onLoadClicked").GetComponent<Button>());
        Frames(3000, () => GameHost.LoadedPark != null && GameHost.LoadedPark != old && (!GameController.Instance.isInScenarioEditor || GameObject.FindGameObjectWithTag("LoadingScreen") == null));
        return GameHost.LoadedPark;
    }

    // the options menu's Save: the save window saves the park (in the editor, the scenario) under the name typed
    public static void SaveFromOptions(string name)
    {
        Press(Options().saveButton);
        var window = UnityEngine.Object.FindObjectOfType<Parkitect.UI.SaveGameWindow>();
        Frames(1);
        Type(window.transform.Find("filenameInput").GetComponent<InputField>(), name);
        Press(window.transform.Find("saveButton").GetComponent<Button>());
    }

    // the player confirms in the bubble a button opened (quit, fire)
    public static void Confirm()
    {
        Press(UnityEngine.Object.FindObjectOfType<Parkitect.UI.ConfirmationBubble>().transform.Find("confirm").GetComponent<Button>());
    }

    // the player presses a key and lets go
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
        Frames(1);
    }

    // a click on a track builder button: the first one picks it, one on the picked button builds
    public static void Press(Toggle toggle)
    {
        toggle.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Frames(1);
    }

    // a click on a window's button
    public static void Press(Button button)
    {
        button.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Frames(1);
    }

    // the player clicks into a text field, types the text and leaves the field
    public static void Type(InputField field, string text)
    {
        field.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        field.text = text;
        EventSystem.current.SetSelectedGameObject(null);
        Frames(1);
    }

    // the window a click on the object opened (the windows controller keeps one window an object; others may be open)
    public static W InfoWindow<W>(object tagged) where W : Parkitect.UI.UIWindow
    {
        var frame = typeof(Parkitect.UI.UIWindowsController).GetMethod("getTaggedWindow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Parkitect.UI.UIWindowsController.Instance, new[] { tagged });
        return ((Parkitect.UI.UIWindowFrame)frame).GetComponentInChildren<W>();
    }

    // the player turns the camera to an object, clicks on it as it shows (the top of the box a click picks, seen from above)
    // and turns back: its window opens
    public static void ClickOn(Component obj)
    {
        var cam = Camera.main.transform;
        var (position, rotation, mouse) = (cam.position, cam.rotation, Input.mousePosition);
        var box = obj.GetComponentInChildren<MouseCollider>().getBounds();
        var top = box.center + new Vector3(0, box.extents.y, 0);
        Look(top + new Vector3(0, 12, -8), top, top);
        Input.SetMouseButton(0, true); Frames(1);
        Input.SetMouseButton(0, false);
        cam.position = position; cam.rotation = rotation;
        Input.SetMousePosition(mouse);
    }

    // the player opens the ride's window and clicks its state tab's "opened", "testing" or "closed" toggle (if given; an
    // entrance fee typed into its fee field first)
    public static void SetStatus(Attraction ride, string toggle, string fee = null)
    {
        ClickOn(ride);
        var window = InfoWindow<Parkitect.UI.AttractionInfoWindow>(ride);
        var tab = OpenTab<Parkitect.UI.AttractionStateTab>(window);
        if (fee != null) Type(tab.transform.Find("entranceFeeInput").GetComponent<InputField>(), fee);
        if (toggle != null) Press(tab.GetComponentInChildren<Parkitect.UI.AttractionStatusToggles>().transform.Find(toggle + "Toggle").GetComponent<Toggle>());
        window.GetComponentInParent<Parkitect.UI.UIWindowFrame>().close();
        Frames(1);
    }

    public static void Build(Toggle toggle, int times = 1)
    {
        if (!toggle.isOn) Press(toggle);
        for (int i = 0; i < times; i++) Press(toggle);
    }

    public static void Click(float x, float z)
    {
        MouseOver(x, z); GameSession.Frames(3);
        Input.SetMouseButton(0, true); GameSession.Frames(1);
        Input.SetMouseButton(0, false); GameSession.Frames(2);
    }

    public static void Drag(int x0, int z0, int x1, int z1)
    {
        MouseOver(x0 + 0.5f, z0 + 0.5f); GameSession.Frames(2);
        Input.SetMouseButton(0, true); GameSession.Frames(1);
        MouseOver(x1 + 0.5f, z1 + 0.5f); GameSession.Frames(2);
        Input.SetMouseButton(0, false); GameSession.Frames(2);
    }
}
