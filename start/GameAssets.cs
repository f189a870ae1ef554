using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

// Unity's part of loading the assets: the ScriptableSingleton assets and the prefabs the game names, each a GameObject
// holding the game's own script with its serialized fields set as a prefab file would set them; art is a blank placeholder.
public static class GameAssets
{
    static readonly Assembly game = typeof(GameController).Assembly;
    /// <summary>
    /// Keyed by simple name; of two game types with one name, the later in GetTypes wins.
    /// </summary>
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    /// <summary>
    /// One component or asset per type. Prefab and Value return it for every field naming that
    /// type.
    /// </summary>
    static readonly Dictionary<Type, Object> shared = new Dictionary<Type, Object>();
    /// <summary>
    /// Keyed by field name, not by type.
    /// </summary>
    static readonly Dictionary<string, GameObject> blanks = new Dictionary<string, GameObject>();
    /// <summary>
    /// lookedUp: per script type, the components its own code fetches from itself. fetchedFrom: per
    /// type, those other scripts fetch from a local of that type.
    /// </summary>
    static readonly Dictionary<Type, List<Type>> lookedUp = new Dictionary<Type, List<Type>>(), fetchedFrom = new Dictionary<Type, List<Type>>();
    static readonly Dictionary<FieldInfo, List<Type>> fetchedByField = new Dictionary<FieldInfo, List<Type>>();
    static readonly HashSet<(Type, Type)> inChildren = new HashSet<(Type, Type)>(); // a script's own GetComponentInChildren<T>(): a child may hold it
    static readonly Dictionary<Type, List<Type>> inParent = new Dictionary<Type, List<Type>>(); // a window's own GetComponentInParent<T>(): its prefab's root holds it beside
    /// <summary>
    /// Past this depth, Value returns null for components, GameObjects, assets and serializable
    /// classes. This bounds how deep a chain of fields builds children and objects.
    /// </summary>
    const int MaxDepth = 4;

    // the prefabs the Prefabs enum names whose script has another name than the prefab (first existing type wins)
    static readonly string[][] families =
    {
        new[] { "^DeliveriesPad", "DeliveriesPad" }, new[] { "^TrashDump", "TrashDump" },
        new[] { "Car$|Car0\\d$|Leadcar$|Rearcar$|^DragonTrain|^GoKart$|^CarTest|^matterhorn", "Car" },
        new[] { "StationPlatform", "StationPlatform" }, // before the coasters: a coaster's station platform is no coaster
        new[] { "Coaster$|^WildMouse$", "Coaster", "TrackedRide" }, new[] { "Railway$|^Monorail$|^SuspendedTrain$", "TransportRide", "TrackedRide" },
        new[] { "^CarRide$|Ride$|^GoKarts$|^LogFlume$", "TrackedRide" },
        new[] { "Train$", "Train" }, // after the rides: the suspended train is a ride
        new[] { "^AttractionEntrance$", "Entrance" }, new[] { "^AttractionExit$", "Exit" },
        new[] { "Stall$", "ConsumablesShop" }, new[] { "Shop$|^VendingMachine$|^InfoKiosk$", "ProductShop" }, new[] { "^Toilets$", "Toilet" },
        new[] { "^Fence", "Fence" }, new[] { "Wall", "Wall" }, new[] { "^Bench", "Seating", "Bench" }, new[] { "^TrashBin|^Bin", "TrashBin" },
        new[] { "^Lamp", "Lamp", "PathAttachment" }, new[] { "^TV", "TV", "PathAttachment" }, new[] { "^PathTextSign|^SignScifi", "PathTextSign" },
        new[] { "Trash$", "Trash" }, new[] { "^Vomit", "Vomit" }, new[] { "^Balloon", "Balloon" }, new[] { "^Backpack", "Backpack" },
        new[] { "Broom$|Wrench$|^Cellphone$", "Item" }, new[] { "^HappyBot$", "Entertainer" },
        new[] { "Hat$|cap|Sombrero|Tricorn|Sunvisor|AsherDocker|Glasses|CyberHeadset", "WearableProduct", "Product" },
        new[] { "^(BubbleTea|Candy|ChineseFood|ChipBag|Coffee|CottonCandy|Fries|Hamburger|HotDog|IceCream|MiniDonuts|Pizza|PopCan|Popcorn|Pretzel|Snowcone|SoftDrink|Tea)$", "ConsumableProduct", "Product" },
        new[] { "Cars", "CoasterCarInstantiator" }, new[] { "Costume", "EmployeeCostume" }, new[] { "Resource$", "Resource" },
        new[] { "^RoofBorder|^Doorframe$", "Structure" }, // the generic building set's parts on a tile's edge that Deco's savegame fix does not name as scenery
        new[] { ".", "FlatRide", "Deco" },
    };

    public static void Load()
    {
        foreach (var t in game.GetTypes()) types[t.Name] = t;
        var names = Enum.GetNames(typeof(Prefabs));
        var prefabs = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // With no matching script the prefab still exists, bare.
            var t = ScriptFor(names[i], typeof(SerializedMonoBehaviour));
            prefabs[i] = EngineHost.CreatePrefab(names[i]);
            // The first prefab holding a script becomes the one Prefab returns for it. Later
            // prefabs of the same script (the car prefabs falling back to Car) do not replace it.
            if (t != null) shared.TryAdd(t, prefabs[i].AddComponent(t));
        }
        // Filled only once every enum prefab holds its script, so a field naming another enum
        // prefab's script gets that prefab, not a fresh one.
        foreach (var go in prefabs) foreach (var c in go.GetComponents<MonoBehaviour>()) Fill(c, go, 1);
        // Layers are set after Fill, so the children Fill added get theirs too.
        foreach (var go in prefabs) { SetLayers(go); Model(go); }
        var soNames = Enum.GetNames(typeof(ScriptableObjectPrefab));
        var scriptables = new ScriptableObject[soNames.Length];
        for (int i = 0; i < soNames.Length; i++)
            scriptables[i] = (ScriptableObject)NewAsset(ScriptFor(soNames[i], typeof(ScriptableObject)), soNames[i], 1);
        foreach (var go in prefabs) // an employee prefab holds the costumes named after it (JanitorCostume, EntertainerCostume...)
            if (go.GetComponent<Employee>() is Employee e && e.costumes.Length == 0)
                e.costumes = Array.ConvertAll(Array.FindAll(scriptables, s => s is EmployeeCostume && s.name.StartsWith(go.name + "Costume")), s => (EmployeeCostume)s);
        foreach (var so in scriptables) // a costume's name for the costume dropdown: its asset's name less the employee's (EntertainerCostumeShark: "Shark")
            if (so is EmployeeCostume costume) costume.costumeName = Regex.Replace(Regex.Replace(so.name, "^\\w+Costume(?=.)|Costume$", ""), "(?<=[a-z])(?=[A-Z0-9])", " ");

        foreach (var t in game.GetTypes())
        {
            // Only direct subclasses of ScriptableSingleton<T>; a subclass of such a class is
            // skipped.
            if (t.IsAbstract || t.BaseType == null || !t.BaseType.IsGenericType || t.BaseType.GetGenericTypeDefinition() != typeof(ScriptableSingleton<>)) continue;
            // The setup runs before Fill, so the containers it sets count as set and are kept.
            var asset = NewAsset(t, t.Name, 0, a =>
            {
                if (!(a is AssetManager)) return;
                Set(a, "serializablePrefabs", NewAsset(typeof(GameObjectContainer), "SerializablePrefabs", 1, c => ((GameObjectContainer)c).gameObjects = prefabs));
                Set(a, "scriptableObjectPrefabs", NewAsset(typeof(ScriptableObjectContainer), "ScriptableObjectPrefabs", 1, c => ((ScriptableObjectContainer)c).scriptableObjects = scriptables));
            });
            Resources.Register(t.Name, asset);
        }
        Content(ScriptableSingleton<AssetManager>.Instance);
    }

    // what the asset files hold beyond art: a terrain type, a path style per path kind, a few names, a bird for the flocks, a ride song,
    // the editor's deliveries pad
    static void Content(AssetManager am)
    {
        var terrain = (TerrainType)Value(typeof(TerrainType), "terrainType", null, 1);
        am.terrainTypes = new[] { terrain, (TerrainType)Value(typeof(TerrainType), "terrainType", null, 1) }; // grass and a second ground to repaint with
        foreach (var styles in new[] { am.pathStyles, am.employeePathStyles, am.queueStyles })
        {
            var style = (PathStyle)Value(typeof(PathStyle), "pathStyle", null, 1);
            style.identifier = styles == am.queueStyles ? "queue" : styles == am.employeePathStyles ? "employee" : "sidewalk";
            styles.pathStyles.Add(style);
        }
        am.forenamesMale.setValues(new[] { "Alan", "Ben", "Carl" }, new[] { 1f, 2f, 3f });
        am.forenamesFemale.setValues(new[] { "Ada", "Beth", "Cleo" }, new[] { 1f, 2f, 3f });
        am.surnames.setValues(new[] { "Miller", "Smith", "Young" }, new[] { 1f, 2f, 3f });
        var birds = new[] { new BirdFlockSpawner.BirdType { birdGO = (Bird)Prefab(typeof(Bird)), spawnProbability = 1f } };
        // One array shared by both seasons: a change to one season's birds changes the other's.
        am.birdSpawnerGO.summerBirds = am.birdSpawnerGO.winterBirds = birds;
        birds[0].birdGO.flyingStateObject.AddComponent<MeshRenderer>();
        am.flySwarmGO.flyGO.gameObject.AddComponent<MeshRenderer>(); // a fly is drawn (it flies while it is seen)
        birds[0].birdGO.chirpSound.name = "WorldSfx/Birds/Chirp"; birds[0].birdGO.flapSound.name = "WorldSfx/Birds/Flap"; // its sounds, named as the game names world sounds (it chirps when it isn't raining)
        var song = new Jukebox.Song { title = "Carousel", songEvent = new FabricEvent { name = "Music/Rides/Carousel" } }; // the ride jukebox's song
        Set(song, "referenceName", "Carousel");
        Set(ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox, "songs", new[] { song });
        // NewAsset already ran OnEnable while the song list was empty, so it runs again with the
        // song set.
        ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.OnEnable();
        var prefabs = ((GameObjectContainer)typeof(AssetManager).GetField("serializablePrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(am)).gameObjects;
        // The enum must name DeliveriesPadStandalone; otherwise Find returns null and GetComponent
        // throws.
        am.deliveriesPadGo = Array.Find(prefabs, go => go.name == "DeliveriesPadStandalone").GetComponent<DeliveriesPad>(); // the editor's pad: the stand-alone one
        foreach (var go in prefabs)
            if (go.GetComponent<Person>() != null) // a person model: an animated skeleton
            {
                var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
                animator.runtimeAnimatorController = new RuntimeAnimatorController(); // with the layers the game names
                foreach (var layer in new[] { "Head Layer", "One-Off Animations Layer" }) animator.runtimeAnimatorController.AddLayer(layer);
                // the one-off clips a trigger starts, as the game names them (a mechanic's repair and inspection)
                animator.runtimeAnimatorController.AddState("One-Off Animations Layer.RepairingAttraction", null, 2f, false);
                animator.runtimeAnimatorController.AddTransition("TriggerRepairAttraction", "One-Off Animations Layer.RepairingAttraction");
                animator.runtimeAnimatorController.AddState("One-Off Animations Layer.MaintainingAttraction", "MaintainingAttraction", 15f, false);
                animator.runtimeAnimatorController.AddTransition("TriggerMaintainAttraction", "One-Off Animations Layer.MaintainingAttraction");
                // Named as the body parts' root bone (BodyPart).
                new GameObject("HeadJ").transform.SetParent(go.transform, false);
                var body = Child(go, "MouseCollider", false); // the box a click picks, moving with the person (taller than a path's box)
                // The unit box scaled gives a collider 0.5 wide and 1.5 tall; the head's 1.1 peak
                // becomes 1.65.
                body.transform.localScale = new Vector3(0.5f, 1.5f, 0.5f);
                body.AddComponent<MouseCollider>().setMesh(head);
            }
            else if (go.GetComponent<FlatRide>() is FlatRide ride && ride.xSize == 0) FlatRideModel(ride);
            else if (go.GetComponent<ConnectedBlock>() != null) // a path's (queue's...) build volume: its tile's box, as ConnectedBlock.setSlope sets it back
            {
                var volume = go.AddComponent<BoundingBox>();
                volume.layers = BoundingVolume.Layers.Buildvolume;
                // Centre (0, 0.5, 0), size 1: the tile from ground to 1, the same span as the unit
                // box mesh.
                volume.setBounds(new Bounds(new Vector3(0, 0.5f, 0), Vector3.one));
                if (go.GetComponent<BoxCollider>() is BoxCollider surface) surface.size = new Vector3(1f, 0.1f, 1f); // its collider the flat tile the mouse points at (a spawn is placed where it hits)
            }
            else if (go.GetComponent<UtilityBuilding>() is UtilityBuilding ub && !(ub is ParkEntrance) && ub.xSize == 0)
            { // a 3x5 footprint, the entrance in the middle of the front row, a transport connector behind the back row's first tile
                // Indices from 0: entranceX 1 is the middle of three columns, entranceZ 4 the last
                // of five rows.
                ub.xSize = 3; ub.zSize = 5; ub.entranceX = 1; ub.entranceZ = 4;
                ub.GetType().GetField("transportSystemConnectorLocalPosition")?.SetValue(ub, new Vector3(-1f, 0f, -3f));
            }
        var scriptables = ((ScriptableObjectContainer)typeof(AssetManager).GetField("scriptableObjectPrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(am)).scriptableObjects;
        Products(prefabs, scriptables);
        TrackedRides(prefabs, scriptables);
        Details(am, prefabs, scriptables);
        TrackBuilderButtons(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO.GetComponent<TrackBuilder>());
        // Run again after TrackBuilderButtons: the curve and slope toggles exist only now.
        // Controls wired before keep their single listener, since Listen skips one already
        // present.
        Listeners(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO.gameObject);
        KeyBindings(ScriptableSingleton<InputManager>.Instance);
        PipetteButton((ObjectPipetteButton)Prefab(typeof(ObjectPipetteButton)));
        ParkSizeWindow(ScriptableSingleton<UIAssetManager>.Instance.parkSizeSettingsWindowGO);
        CatalogEntries(); // before the windows take copies of the catalog tabs
        Widgets(ScriptableSingleton<UIAssetManager>.Instance, prefabs); // also before the windows take copies (the settings' game tab, the tools)
        ((UnityEngine.UI.Dropdown)typeof(Parkitect.UI.GameSettingsTab).GetField("unitSystemDropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Prefab(typeof(Parkitect.UI.GameSettingsTab))))
            .AddOptions(new List<string>(Enum.GetNames(typeof(Settings.UnitSystem)))); // the units dropdown: the unit systems in their order, as the settings tab reads its index
        // The windows copy the tab prefabs here, so changes to tab prefabs after this reach no
        // window.
        WindowTabs(ScriptableSingleton<UIAssetManager>.Instance);
        ScriptableSingleton<UIAssetManager>.Instance.scenarioEditorWindowGO = TabbedWindow("ScenarioEditorWindow", // the editor's settings: goals, research, money, guests, climate
            typeof(Parkitect.UI.GoalsEditorTab), typeof(Parkitect.UI.ResearchEditorTab), typeof(Parkitect.UI.FinanceTabPanel), typeof(Parkitect.UI.ParkSettingsPanel), typeof(Parkitect.UI.ClimateTabPanel));
        TerrainTypeEntryToggle(am);
    }

    // the park size window's editor controller is the scenario editor scene's, which sets itself there: the prefab holds none
    static void ParkSizeWindow(Parkitect.UI.ParkSizeSettingsWindow window)
    {
        // The field is set to null afterwards because Fill compares a field's value as object,
        // where a destroyed reference still counts as set.
        if (window.scenarioEditorController != null) Object.DestroyImmediate(window.scenarioEditorController.gameObject);
        window.scenarioEditorController = null;
    }

    // the pipette's button: off (its image hidden) until a click turns it on; no builders of its own (its code never reads the fields)
    static void PipetteButton(ObjectPipetteButton pipette)
    {
        pipette.enabled = false;
        pipette.GetComponent<UnityEngine.UI.Image>().enabled = false;
        foreach (var builder in new Builder[] { pipette.decoBuilder, pipette.pathAttachmentBuilder }) if (builder != null) Object.DestroyImmediate(builder.gameObject);
        // Cleared for the same reason: a destroyed reference would still count as set.
        pipette.decoBuilder = null; pipette.pathAttachmentBuilder = null;
    }

    // the tabs of the park's, the settings, the staff and the utility buildings' windows (its transport builder too), which no code names (the first one shown first)
    static readonly Dictionary<string, string[]> menuWindowTabs = new Dictionary<string, string[]>
    {
        ["ParkInfoWindow"] = new[] { "ParkStateTab", "ParkGoalsTab", "AverageGuestStatsTab", "GuestsOverviewTab", "AttractionsOverviewTab", "ShopsOverviewTab", "EmployeeOverviewTab" },
        ["ParkFinanceWindow"] = new[] { "FinancesOverviewTab", "FinanceGraphsTab", "LoanTab", "CampaignTab", "MarketResearchTab", "ResearchTab", "ParkStatsTab" },
        ["SettingsWindow"] = new[] { "GameSettingsTab", "GraphicsSettingsTab", "ControlSettingsTab", "ModsSettingsTab" },
        ["StaffManagementWindow"] = new[] { "JanitorManagementTab", "HandymanManagementTab", "MechanicManagementTab", "SecurityManagementTab", "EntertainerManagementTab", "StaffManagementTab", "JobsTab" },
        ["UtilityBuildingBuilderWindow"] = new[] { "UtilityBuildingBuilderTab", "TransportSystemBuilder" },
    };

    // a window of the UIAssetManager holds the tabs its code looks up among its children (GetComponentsInChildren<ObjectInfoTab<T>>):
    // each concrete tab of that type but the panels the UIAssetManager holds (an attraction's or a shop's panels, which
    // the tabs place), each a page of the window's tab group: a button in "Tabs", a page in "Content"
    static void WindowTabs(UIAssetManager ui)
    {
        ui.trackedRideColorsSettingsPanelGO = (RectTransform)Prefab(typeof(Parkitect.UI.TrackedRideColorsPanel)).transform; // panels not named after their script
        ui.flatRideColorSettingsPanelGO = (RectTransform)Prefab(typeof(Parkitect.UI.FlatRideColorsPanel)).transform;
        var toggle = Prefab(typeof(UnityEngine.UI.Toggle)).gameObject; // a toggle prefab has its label, as Unity's UI toggle (the graph tabs' line toggles name their line)
        if (toggle.GetComponentInChildren<UnityEngine.UI.Text>(true) == null) Child(toggle, "Label", true).AddComponent<UnityEngine.UI.Text>();
        var panels = new List<Type>();
        foreach (var f in typeof(UIAssetManager).GetFields())
            if (f.GetValue(ui) is RectTransform panel) foreach (var c in panel.GetComponents<MonoBehaviour>()) panels.Add(c.GetType());
        var windows = new List<UnityEngine.EventSystems.UIBehaviour>();
        foreach (var f in typeof(UIAssetManager).GetFields()) if (f.GetValue(ui) is UnityEngine.EventSystems.UIBehaviour w) windows.Add(w);
        foreach (var name in menuWindowTabs.Keys) // the menu's windows, which the UIAssetManager does not hold
            if (!windows.Exists(w => w.GetType().Name == name)) windows.Add((UnityEngine.EventSystems.UIBehaviour)Prefab(types[name]));
        foreach (var window in windows)
        {
            var tabs = new List<Type>();
            if (menuWindowTabs.TryGetValue(window.GetType().Name, out var named)) tabs.AddRange(Array.ConvertAll(named, n => types[n]));
            foreach (var looked in TabsLookedUp(window.GetType()))
                foreach (var t in game.GetTypes()) if (!t.IsAbstract && looked.IsAssignableFrom(t) && !panels.Contains(t) && !tabs.Contains(t)) tabs.Add(t);
            // A window already holding "Content" is left as it is, so running this again changes
            // nothing.
            if (tabs.Count == 0 || window.transform.Find("Content") != null) continue;
            // Info and State tabs move to the front in their order: [X, YInfoTab, ZStateTab]
            // becomes [YInfoTab, ZStateTab, X].
            var first = tabs.FindAll(t => Regex.IsMatch(t.Name, "(Info|State)Tab$")); // the object's info or state shown first
            tabs.RemoveAll(first.Contains);
            tabs.InsertRange(0, first);
            // The buttons go into the window's "Tabs" child, which must exist by then; Find
            // returns null otherwise.
            if (window.GetComponent<Parkitect.UI.UITabGroup>() == null) Fill(window.gameObject.AddComponent<Parkitect.UI.UITabGroup>(), window.gameObject, 2);
            var content = Child(window.gameObject, "Content", true);
            foreach (var t in tabs)
            {
                // Button i and page i are both tab i, named after it. TabButtonFields finds a
                // button by that index, which holds only while Tabs starts empty.
                Child(window.transform.Find("Tabs").gameObject, t.Name, true).AddComponent<UnityEngine.UI.Button>();
                // A copy: changes to the tab prefab made later do not reach the window.
                Object.Instantiate(Prefab(t).gameObject, content.transform).name = t.Name;
            }
            TabButtonFields(window, tabs);
        }
    }

    // a window's field naming a tab's button (campaignButton: CampaignTab's, graphsTabButton: ShopSalesGraphsTab's), which
    // its code hides for objects the tab is not written for: the button in "Tabs"
    static void TabButtonFields(Component window, List<Type> tabs)
    {
        foreach (var f in window.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            // "campaignButton" gives "campaign"; "graphsTabButton" gives "graphs", the lazy match
            // leaving "Tab" to the optional group.
            var m = Regex.Match(f.Name, "^(.+?)(Tab)?Button$");
            if (!m.Success || !(f.GetValue(window) is Object old)) continue;
            string stem = char.ToUpper(m.Groups[1].Value[0]) + m.Groups[1].Value.Substring(1);
            // A prefix match is preferred. "Graphs" then falls back to a name containing it:
            // ShopSalesGraphsTab.
            var tab = tabs.Find(t => t.Name.StartsWith(stem)) ?? tabs.Find(t => t.Name.Contains(stem));
            if (tab == null) continue;
            var button = window.transform.Find("Tabs").GetChild(tabs.IndexOf(tab));
            // A GameObject field gets the button's object; any other field gets the button's
            // component of its type, or null.
            f.SetValue(window, f.FieldType == typeof(GameObject) ? button.gameObject : (object)button.GetComponent(f.FieldType));
            Object.DestroyImmediate(old is GameObject go ? go : ((Component)old).gameObject);
        }
    }

    // the ObjectInfoTab<T> types a window's code looks up with GetComponentsInChildren<T>()
    static List<Type> TabsLookedUp(Type window)
    {
        var found = new List<Type>();
        for (var t = window; t != null && t.Assembly == game; t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var il = m.GetMethodBody()?.GetILAsByteArray();
                // i + 4 < Length keeps the four token bytes after the call opcode inside the body.
                for (int i = 0; il != null && i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x28 && il[i] != 0x6F) continue;
                    MethodBase called;
                    try { called = t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), t.IsGenericType ? t.GetGenericArguments() : null, null); } catch (Exception) { continue; }
                    // Only closed ObjectInfoTab<T> arguments are kept, each once. The type
                    // arguments passed to ResolveMethod let tokens inside a generic window class
                    // resolve.
                    if (called is MethodInfo mi && mi.IsGenericMethod && mi.Name == "GetComponentsInChildren" && mi.GetGenericArguments()[0] is var c
                        && c.IsGenericType && c.GetGenericTypeDefinition() == typeof(Parkitect.UI.ObjectInfoTab<>) && !found.Contains(c)) found.Add(c);
                }
            }
        return found;
    }

    // a catalog tab's entries: the entry named after it (ShopBuilderTab: ShopBuilderEntry), the scenery entry (colours and
    // size) in the themed tabs, the flat ride entry in the attractions' tab, the plain shop entry elsewhere
    static void CatalogEntries()
    {
        foreach (var t in game.GetTypes())
        {
            if (!Usable(t, typeof(Parkitect.UI.BuilderTab))) continue;
            var tab = (Parkitect.UI.BuilderTab)Prefab(t);
            if (tab.builderItemEntryGO != null) continue;
            // ShopBuilderTab gives "ShopBuilderEntry"; Replace changes every "Tab" in the name.
            var entry = types.TryGetValue(t.Name.Replace("Tab", "Entry"), out var e) && Usable(e, typeof(Parkitect.UI.UIItemEntry)) ? e
                : typeof(Parkitect.UI.ThemedBuilderTab).IsAssignableFrom(t) ? typeof(Parkitect.UI.DecoBuilderEntry)
                : t == typeof(Parkitect.UI.AttractionBuilderTab) ? typeof(Parkitect.UI.FlatRideBuilderEntry) : typeof(Parkitect.UI.ShopBuilderEntry);
            tab.builderItemEntryGO = (Parkitect.UI.UIItemEntry)Prefab(entry);
        }
    }

    // the hints a tool window shows while it is open (its code's controls: the right mouse button removes)
    static readonly (Type tool, string hint)[] toolHints = { (typeof(WaterTools), "Right click on water to remove it."), (typeof(ZoningTools), "Drag with the right mouse button to remove tiles from their zone.") };

    // the widgets no code names: a filter box over a catalog tab's entries, the text sign window's symbols beside its text
    // field (a button each), the save windows' name fields that drop what no file name may hold, the language dropdown of
    // the settings' game tab, the colour palette button's slots that pass on a right click, the tool windows' hints; and
    // the floating scenery's model, which rides on the water of its tile
    static void Widgets(UIAssetManager ui, GameObject[] prefabs)
    {
        foreach (var t in game.GetTypes())
        {
            if (!Usable(t, typeof(Parkitect.UI.BuilderTab))) continue;
            var tab = Prefab(t);
            var box = Child(tab.gameObject, "UIFilterBox", true).AddComponent<Parkitect.UI.UIFilterBox>();
            var input = Child(box.gameObject, "filterTextInput", true).AddComponent<UnityEngine.UI.InputField>();
            Set(box, "root", tab.transform);
            Set(box, "filterTextInput", input);
            // The filter's handler takes a string and ends in Changed, so it follows each
            // keystroke.
            Listen(input, box, "onFilterStringChanged");
        }
        var symbols = ((GameObject)typeof(Parkitect.UI.PathTextSignInfoWindow).GetField("symbolPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui.pathTextSignInfoWindowGO)).AddComponent<Parkitect.UI.TextSymbolsPanel>();
        Set(symbols, "textInput", ui.pathTextSignInfoWindowGO.transform.Find("textInput").GetComponent<UnityEngine.UI.InputField>());
        foreach (var symbol in new[] { "←", "↑", "→", "↓", "✕" })
        {
            var button = Child(symbols.gameObject, symbol, true);
            button.AddComponent<UnityEngine.UI.Button>();
            Child(button, "Text", true).AddComponent<UnityEngine.UI.Text>().text = symbol;
        }
        foreach (var window in new Component[] { ui.saveGameWindowGO, ui.saveBlueprintWindowGO })
            window.transform.Find("filenameInput").gameObject.AddComponent<Parkitect.UI.UIFileNameInputField>();
        var language = Child(Prefab(typeof(Parkitect.UI.GameSettingsTab)).gameObject, "LanguageSelection", true);
        Listen(language.AddComponent<UnityEngine.UI.Dropdown>(), language.AddComponent<Parkitect.UI.LanguageSelection>(), "onChangeLanguage");
        ui.uiColorPaletteButton.colorEntryGO = EngineHost.CreatePrefab("colorSlotGO", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(Parkitect.UI.UIColorPaletteButtonSlot));
        foreach (var (tool, hint) in toolHints) Prefab(tool).gameObject.AddComponent<ShowTutorialMessage>().messageIdentifier = hint;
        // Model must already have added the "Model" child; Find returns null otherwise.
        foreach (var go in prefabs) if (Regex.IsMatch(go.name, "^(WaterLily|Raft01)$")) go.transform.Find("Model").gameObject.AddComponent<WaterFloater>();
    }

    // a unit field's spinner: up and down arrows that raise or lower its value while the mouse holds them (an event trigger
    // calling the spinner on the pointer's press and release)
    static void Spinner(Parkitect.UI.UIUnitInputField field)
    {
        var spinner = Child(field.gameObject, "Spinner", true).AddComponent<Parkitect.UI.UIUnitInputFieldSpinner>();
        foreach (var arrow in new[] { "Up", "Down" })
        {
            var trigger = Child(spinner.gameObject, arrow, true).AddComponent<UnityEngine.EventSystems.EventTrigger>();
            foreach (var when in new[] { UnityEngine.EventSystems.EventTriggerType.PointerDown, UnityEngine.EventSystems.EventTriggerType.PointerUp })
            {
                var entry = new UnityEngine.EventSystems.EventTrigger.Entry { eventID = when };
                // Handler names like onUpButtonPointerDown and onDownButtonPointerUp must exist on
                // the spinner as parameterless methods, or CreateDelegate throws.
                UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(entry.callback, (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), spinner, "on" + arrow + "Button" + when));
                trigger.triggers.Add(entry);
            }
        }
    }

    // the attractions' catalog's tabs, each listing the category its code filters by: flat rides, and tracked rides with the
    // entry written for them (blueprint count, a preview with a train)
    static readonly (string tag, Type entry)[] attractionTabs = { ("Attractions/Flat Ride", typeof(Parkitect.UI.FlatRideBuilderEntry)), ("Attractions/Tracked Rides", typeof(Parkitect.UI.TrackedRideBuilderEntry)) };

    // a window of no class of the game's (a build catalog, the scenario editor's window) holding its tabs as WindowTabs lays tabs out
    public static Parkitect.UI.UIWindow TabbedWindow(string name, params Type[] tabs)
    {
        var go = EngineHost.CreatePrefab(name, typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Image));
        var window = go.AddComponent<Parkitect.UI.UIWindow>();
        Fill(go.AddComponent<Parkitect.UI.UITabGroup>(), go, 2);
        var content = Child(go, "Content", true);
        foreach (var t in tabs)
            foreach (var kind in t == typeof(Parkitect.UI.AttractionBuilderTab) ? attractionTabs : new (string tag, Type entry)[] { (null, null) })
            {
                Child(go.transform.Find("Tabs").gameObject, t.Name, true).AddComponent<UnityEngine.UI.Button>();
                // The category and entry are set on the copy, leaving the shared tab prefab as
                // CatalogEntries set it.
                var page = Object.Instantiate(Prefab(t).gameObject, content.transform);
                page.name = t.Name;
                if (kind.entry == null) continue;
                var tab = page.GetComponent<Parkitect.UI.BuilderTab>();
                tab.categoryTag = kind.tag;
                tab.builderItemEntryGO = (Parkitect.UI.UIItemEntry)Prefab(kind.entry);
            }
        return window;
    }

    // the terrain type tool's entry is its toggle (the tool finds the entry on the group's active toggle)
    static void TerrainTypeEntryToggle(AssetManager am)
    {
        var entry = (TerrainTypeEntry)Prefab(typeof(TerrainTypeEntry));
        // A toggle on another GameObject is removed; the toggle kept is the one on the entry
        // itself.
        if (entry.toggle != null && entry.toggle.gameObject != entry.gameObject) Object.DestroyImmediate(entry.toggle.gameObject);
        entry.toggle = entry.GetComponent<UnityEngine.UI.Toggle>() ?? entry.gameObject.AddComponent<UnityEngine.UI.Toggle>();
    }

    // the input asset's default key bindings, by group: identifier, default key, fixed key (as the game's code names them)
    static void KeyBindings(InputManager im)
    {
        var groups = new Dictionary<string, string>
        {
            ["General"] = "GeneralCancelAction Escape; Quicksave F5; NextTab Tab; PreviousTab None; HotkeyToggleUI F1; HotkeyToggleUnderground U; HotkeyToggleScenery F2; HotkeyTogglePaths F3; HotkeyToggleAttractions F4",
            ["Speed"] = "RunSpeedPause Space; RunSpeed1 Alpha1; RunSpeed2 Alpha2; RunSpeed3 Alpha3",
            ["Camera"] = "CameraMoveUp W UpArrow; CameraMoveDown S DownArrow; CameraMoveLeft A LeftArrow; CameraMoveRight D RightArrow; CameraRotateLeft Q; CameraRotateRight E; CameraRotate Mouse2; CameraPanDrag Mouse1; CameraMapView M",
            ["Building"] = "BuildingChangeHeight LeftShift; BuildingSnapToGrid LeftControl; BuildingRotateObject R",
        };
        var mappings = new List<KeyMapping>();
        foreach (var g in groups)
            foreach (var entry in g.Value.Split("; "))
            {
                var k = entry.Split(' ');
                // "CameraMoveUp W UpArrow" gives key W and fixed key UpArrow; "Quicksave F5" gives
                // fixed key None. Enum.Parse throws on a name KeyCode lacks.
                mappings.Add(new KeyMapping(k[0], Enum.Parse<KeyCode>(k[1]), k.Length > 2 ? Enum.Parse<KeyCode>(k[2]) : KeyCode.None) { keyName = k[0], keyGroupIdentifier = g.Key });
            }
        Set(im, "defaultKeyMappings", mappings);
        Set(im, "defaultKeyGroups", new List<string>(groups.Keys).ConvertAll(id => new KeyGroup(id) { keyGroupName = id }));
        // OnEnable runs again now that the default mappings and groups are set; NewAsset ran it
        // before they existed.
        im.OnEnable();
    }

    // the recipes of the products whose name holds no resource's
    static readonly Dictionary<string, string> recipes = new Dictionary<string, string>
    {
        ["ChineseFood"] = "Noodles Vegetables Meat", ["ChipBag"] = "Potato Salt", ["Fries"] = "Potato Salt Condiments", ["Hamburger"] = "Bun Meat Cheese Vegetables",
        ["HotDog"] = "Bun Meat Condiments", ["Pizza"] = "Cheese Vegetables", ["PopCan"] = "SoftDrink", ["Snowcone"] = "Ice Sugar Cup",
    };

    // the products of the shops whose name starts with none of them (a pattern of the products' names; the souvenirs: what is worn)
    static readonly Dictionary<string, Predicate<GameObject>> sold = new Dictionary<string, Predicate<GameObject>>
    {
        ["BurgerStall"] = p => Regex.IsMatch(p.name, "^(Hamburger|Fries)$"), ["HotDrinksStall"] = p => Regex.IsMatch(p.name, "^(Coffee|Tea)$"),
        ["VendingMachine"] = p => Regex.IsMatch(p.name, "^(PopCan|ChipBag)$"), ["InfoKiosk"] = p => p.name == "ParkMap",
        ["SouvenirShop"] = p => p.GetComponent<WearableProduct>() != null,
    };

    // recipes: a resource costs 0.1 a portion and sates hunger; a product (price 2) takes a portion of each resource its name
    // holds (or its recipe names), its trash the prefab named after it (coffee: a hot drink's), if any; a shop sells the
    // products its name starts with (or its row of `sold` names)
    static void Products(GameObject[] prefabs, ScriptableObject[] scriptables)
    {
        var resources = new List<Resource>();
        foreach (var so in scriptables)
            if (so is Resource r)
            {
                r.costs = 0.1f;
                // CoffeeResource quenches thirst; PizzaResource, matching no drink, sates hunger.
                bool drink = Regex.IsMatch(r.name, "^(SoftDrink|Coffee|Tea)Resource$"); // drinks quench thirst
                r.effects = new[] { new ConsumableEffect { affectedStat = drink ? ConsumableEffect.AffectedStat.THIRST : ConsumableEffect.AffectedStat.HUNGER, amount = -0.5f } };
                resources.Add(r);
            }
        var products = new List<GameObject>();
        foreach (var go in prefabs)
        {
            var p = go.GetComponent<Product>();
            if (p == null) continue;
            products.Add(go);
            p.defaultPrice = 2f;
            var recipe = recipes.TryGetValue(go.name, out var named) ? named.Split(' ') : null;
            // With a recipe the resource names must match exactly. Without one, every resource
            // whose name less "Resource" the product's name holds, case aside, counts: CottonCandy
            // takes a CandyResource.
            p.ingredients = resources.FindAll(r => recipe != null ? Array.IndexOf(recipe, r.name.Replace("Resource", "")) >= 0
                : go.name.IndexOf(r.name.Replace("Resource", ""), StringComparison.OrdinalIgnoreCase) >= 0)
                .ConvertAll(r => new Ingredient { resource = r, defaultAmount = 1f }).ToArray();
            // Coffee's trash is HotDrinkTrash, any other product's is its own name + "Trash", and
            // null when no prefab has that name.
            if (p is ConsumableProduct c) c.trash = Array.Find(prefabs, t => t.name == (go.name == "Coffee" ? "HotDrink" : go.name) + "Trash");
        }
        foreach (var go in prefabs)
        {
            var shop = go.GetComponent<ProductShop>();
            // "PizzaStall" gives "Pizza", and "XsShop" gives "X"; the StartsWith below is ordinal,
            // so case matters.
            string stem = Regex.Replace(go.name, "s?(Stall|Shop)$", "");
            if (shop != null) shop.productGOs = products.FindAll(p => sold.TryGetValue(go.name, out var sells) ? sells(p) : p.name.StartsWith(stem, StringComparison.Ordinal)).ToArray();
        }
    }

    // the rides with no mesh generator of their own, on the track of another kind
    static readonly Dictionary<string, string> trackOf = new Dictionary<string, string> { { "GigaCoaster", "SteelCoaster" }, { "GhostMansionRide", "CarRide" } };

    // the rides whose trains drive by themselves (powered), with the speed they keep (m/s: go-karts 25 km/h, the log flume's stream 10 km/h)
    static readonly Dictionary<string, float> poweredAt = new Dictionary<string, float> { { "GoKarts", 6.94f }, { "LogFlume", 2.78f } };

    // a tracked ride: the mesh generator of its kind (MiniCoaster: MiniCoasterMeshGenerator), the car types named after it
    // (MiniCoasterCars; SteelCoaster: SteelCars), its own train if it has one; a car type's cars are the car prefabs named
    // after it (MiniCoasterCar, MiniCoasterLeadCar); a car: two seats, its back axis behind the front one; supports: steel;
    // a ride of no class of its kind (a coaster, a transport ride): a category in the tracked rides tab
    static void TrackedRides(GameObject[] prefabs, ScriptableObject[] scriptables)
    {
        var cars = Array.FindAll(prefabs, go => go.GetComponent<Car>() != null);
        foreach (var car in cars)
        {
            var c = car.GetComponent<Car>();
            c.offsetFront = c.offsetBack = 0.05f;
            // Fill makes a Transform field's child under the field's name, so backAxis is found
            // here.
            car.transform.Find("backAxis").localPosition = new Vector3(0, 0, -0.5f);
            // Seats at x -0.15 and 0.15, 0.2 up, 0.25 back.
            for (int i = 0; i < 2; i++) Child(car, "Seat" + i, false).transform.localPosition = new Vector3(i * 0.3f - 0.15f, 0.2f, -0.25f);
            if (c is LogFlumeCar log && log.splashParticlesGO.GetComponent<ParticleSystem>() == null) log.splashParticlesGO.AddComponent<ParticleSystem>(); // its splash: particles
        }
        foreach (var so in scriptables)
            if (so is CoasterCarInstantiator type)
            {
                // "MiniCoasterCars" gives "MiniCoaster"; the cars are then MiniCoasterCar (carGO)
                // and MiniCoasterLeadCar (frontCarGO), with Rear cars left out.
                string stem = Regex.Replace(so.name, "Cars.*$", "");
                var own = Array.FindAll(cars, go => go.name.StartsWith(stem) && !go.name.Contains("Rear"));
                // With no plain car, carGO keeps what it had; frontCarGO is null without a Lead
                // car.
                type.carGO = Array.Find(own, go => !go.name.Contains("Lead")) ?? type.carGO;
                type.frontCarGO = Array.Find(own, go => go.name.Contains("Lead"));
            }
        foreach (var go in prefabs)
        {
            var ride = go.GetComponent<TrackedRide>();
            if (ride == null) continue;
            // GigaCoaster gets a new SteelCoasterMeshGenerator asset, not a shared one.
            if (types.TryGetValue((trackOf.TryGetValue(go.name, out var kind) ? kind : go.name) + "MeshGenerator", out var mg)) ride.meshGenerator = (MeshGenerator)NewAsset(mg, mg.Name, 1);
            // The ride accelerates at half its speed: 6.94 gives 3.47.
            if (poweredAt.TryGetValue(go.name, out var speed)) { ride.isPowered = true; ride.targetVelocity = speed; ride.accelerationVelocity = speed / 2f; }
            if (go.name == "GoKarts") { ride.laneOffsets = new[] { -0.2f, 0.2f }; ride.isRace = true; } // karts racing side by side on its road
            if (go.name == "WingCoaster") ride.min90CurveSize = 2; // its wings (build volume 1.75 wide) overlap the segment before a curve of radius 0.5
            // Fill leaves an unset tag as "", which is what this tests.
            if (ride.categoryTag == "") ride.categoryTag = "Attractions/Tracked Rides/" + (go.name == "LogFlume" ? "Water Ride" : "Family Ride");
            var own = Array.FindAll(scriptables, s => s is CoasterCarInstantiator && s.name.StartsWith(go.name));
            // With no asset starting with the ride's name: SteelCoaster drops "Coaster" and finds
            // SteelCars.
            if (own.Length == 0) own = Array.FindAll(scriptables, s => s is CoasterCarInstantiator && s.name.StartsWith(Regex.Replace(go.name, "(Coaster|Ride)$", "") + "Cars"));
            ride.carTypes = Array.ConvertAll(own, s => (CoasterCarInstantiator)s);
            // A prefab named "Train" must exist for rides without their own; otherwise this
            // throws.
            ride.trainGO = Array.Find(prefabs, p => p.name == go.name + "Train")?.GetComponent<Train>() ?? Array.Find(prefabs, p => p.name == "Train").GetComponent<Train>();
            if (ride.supportConfiguration != null && ride.supportConfiguration.supportSettings.Length == 0) // steel pillars at any height with angled braces
            {
                var steel = (SupportSteel)Prefab(typeof(SupportSteel));
                // This changes the one shared SupportSteel prefab, which every such ride uses.
                steel.supportAngledGO = Prefab(typeof(SupportAngledSteel)).gameObject;
                ride.supportConfiguration.supportSettings = new[] { new SupportSettings { supportGO = steel } };
            }
        }
    }

    // what the asset files name, price and fill: display names from the prefab names, a price per catalog prefab, a bad (red)
    // to good (green) overlay palette, named sound events and ambient switches, an icon per thought emotion, the carousel's
    // horses and the other flat rides' parts their code finds, the support towers' supports, coaster excitement curves, the
    // model's box as build volume, a bench's two seats and the guest's behaviour that sits down on one, a crate's sticker model
    static void Details(AssetManager am, GameObject[] prefabs, ScriptableObject[] scriptables)
    {
        var named = new List<Object>(scriptables);
        named.AddRange(Array.ConvertAll(prefabs, go => go.GetComponent<SerializedMonoBehaviour>()));
        foreach (var o in named)
            for (var t = o?.GetType(); t != null && t.Assembly == game; t = t.BaseType)
                if (t.GetField("displayName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f && f.FieldType == typeof(string) && (string)f.GetValue(o) == "")
                    f.SetValue(o, Regex.Replace(Regex.Replace(o.name, "Resource$", ""), "(?<=[a-z])(?=[A-Z0-9])", " "));
        foreach (var go in prefabs)
        {
            var b = go.GetComponent<BuildableObject>();
            // ParkEntrance is excluded by the && binding tighter than ||. A flat or tracked ride
            // costs 2000, a shop or utility building 500, a path attachment 50, anything else 20.
            if (b is Attraction || b is Shop || b is Deco || b is Structure || b is PathAttachment || b is UtilityBuilding && !(b is ParkEntrance))
                b.price = b is FlatRide || b is TrackedRide ? 2000f : b is Shop || b is UtilityBuilding ? 500f : b is PathAttachment ? 50f : 20f;
            if (b is Deco && !(b is Wall) || b is Structure || b is Shop || b is FlatRide) // the model's box is what it occupies (a wall or fence stands on a tile edge)
            {
                var volume = go.AddComponent<BoundingBox>();
                volume.layers = BoundingVolume.Layers.Buildvolume;
                volume.setBounds(box.bounds);
            }
            if (go.GetComponent<Guest>() != null && go.GetComponent<RestingBehaviour>() == null) Fill(go.AddComponent<RestingBehaviour>(), go, 2); // a guest looks for a seat on each path it reaches
            if (b is Seating) for (int i = 0; i < 2; i++) Child(go, "Seat" + i, false).transform.localPosition = new Vector3(i * 0.4f - 0.2f, 0.3f, 0f);
            if (b is Carousel carousel) // four horses on the turning axis, every other one even
            {
                var horses = Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Child(carousel.mainAxis.gameObject, "Horse" + i, false).transform);
                // Radius 1 and 0.5 up, at 0°, 90°, 180° and 270°: horse 0 at (1, 0.5, 0), horse 1
                // at (0, 0.5, -1), so even and odd horses are opposite pairs.
                for (int i = 0; i < 4; i++) horses[i].localPosition = Quaternion.Euler(0, i * 90, 0) * new Vector3(1f, 0.5f, 0f);
                carousel.evenHorses = new[] { horses[0], horses[2] };
                carousel.oddHorses = new[] { horses[1], horses[3] };
            }
            if (b is BumperCars) // one car, the floor it drives on, a car's run-loop sound
            {
                Set(b, "bumperCarGOs", new[] { (BumperCar)Prefab(typeof(BumperCar)) });
                Set(b, "floorCollider", Child(go, "Floor", false).AddComponent<BoxCollider>());
                Set(b, "runLoopSounds", new[] { new FabricEvent { name = "WorldSfx/FlatRides/BumperCars/Runloop" } });
            }
            if (b is Cinema4D cinema) cinema.movies = new[] { new Cinema4D.Movie { name = "Movie" } }; // a movie of a minute
            if (b is MotionSimulator simulator) simulator.movies = new[] { new MotionSimulator.Movie { name = "Movie" } }; // a minute, the cabin level
            if (b is Enterprise enterprise) foreach (var part in new[] { "door1", "door2", "Car_Chassis" }) Child(enterprise.wheelAxis.gameObject, part, false); // the gondola's doors, a gondola
            if (b is DoubleFerrisWheel ferris) // two wheels on the main axis, a gondola on each (of two seats: the model's four)
            {
                ferris.wheels = Array.ConvertAll(new[] { 0, 1 }, i => Child(ferris.mainAxis.gameObject, "Wheel" + i, false).transform);
                ferris.gondolas = Array.ConvertAll(ferris.wheels, w => Child(w.gameObject, "Gondola", false).transform);
            }
            if (b is SupportSteelTowerDeco || b is WoodenSupportsDeco) // the support of its kind, a blank segment for each of its pieces (full, half, quarter)
            {
                var support = Prefab(b is WoodenSupportsDeco ? typeof(SupportWooden) : typeof(SupportSteelTower));
                var segment = EngineHost.CreatePrefab("SupportSegment");
                // Every GameObject[] field of the support holds the one blank segment three times.
                foreach (var f in support.GetType().GetFields()) if (f.FieldType == typeof(GameObject[])) f.SetValue(support, new[] { segment, segment, segment });
                Set(b, "supportGO", support.gameObject);
            }
            if (b is TrackedRide ride) // excitement: a base and each stat's part rising to 0.1 at a middling value
            {
                ride.baseExcitement = 0.2f;
                // Keyframes with flat tangents ease the rise: 30 s of ride time gives 0.05 and 60
                // s gives 0.1. Each curve is a public field named stat + "ContributionExcitement".
                foreach (var (curve, middling) in new[] { ("rideLengthTime", 60f), ("directionChangesPerMinute", 10f), ("drops", 3f), ("inversions", 2f),
                    ("airtime", 2f), ("velocity", 20f), ("maxPositiveVertG", 4f), ("acceleration", 2f), ("averageLatG", 1f) })
                    typeof(TrackedRide).GetField(curve + "ContributionExcitement").SetValue(ride, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(middling, 0.1f)));
            }
        }
        am.negativeToPositiveColorPalette.gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.yellow, 0.5f), new GradientColorKey(Color.green, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        var sounds = ScriptableSingleton<SoundAssetManager>.Instance;
        foreach (var f in typeof(SoundAssetManager).GetFields())
            if (f.GetValue(sounds) is FabricEvent e) e.name = "SFX/" + char.ToUpper(f.Name[0]) + f.Name.Substring(1);
        sounds.ambientRain = "Rain"; sounds.ambientSun = "Sun";
        var sticker = ((ResourceDelivery)Prefab(typeof(ResourceDelivery))).sticker; // a crate's sticker: a model showing its resource's texture
        sticker.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        sticker.AddComponent<MeshRenderer>().sharedMaterial = (Material)Placeholder(typeof(Material), "sticker");
        // One icon per emotion in the enum's order, named after it.
        ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons = Array.ConvertAll(Enum.GetNames(typeof(Thought.Emotion)), n => (Sprite)Placeholder(typeof(Sprite), n));
    }

    // the track builder window's curve and slope buttons: a toggle of the curve group per angle and of the slope group per height
    static void TrackBuilderButtons(TrackBuilder tb)
    {
        Parkitect.UI.TrackBuilderToggle Toggle(Parkitect.UI.TrackBuilderToggleGroup group, string name)
        {
            var t = Child(tb.gameObject, name, true).AddComponent<Parkitect.UI.TrackBuilderToggle>();
            t.group = group;
            return t;
        }
        tb.curveButtons = Array.ConvertAll(new[] { -90, -45, 0, 45, 90 }, a => new CurveButton { angle = a, toggle = Toggle(tb.curveToggleGroup, "Curve" + a) });
        tb.slopeButtons = Array.ConvertAll(new[] { -1f, -0.5f, 0f, 0.5f, 1f }, h => new SlopeButton { deltaHeight = h, toggle = Toggle(tb.slopeToggleGroup, "Slope" + h) });
        // Index 2 is angle 0 and height 0: the straight and flat pieces.
        tb.straightToggle = tb.curveButtons[2].toggle;
        tb.flatToggle = tb.slopeButtons[2].toggle;
        tb.stationToggle.group = tb.specialSegmentToggleGroup; // a station is a special piece: choosing a curve or slope leaves it
    }

    // the controls' persistent listeners, as a prefab stores them: a control a script holds calls the script's handler its
    // name gives (stationToggle: changeUseStation, sortDropdown: onSortChanged, startButton: onStart, priceInput: onPriceChanged),
    // else the one the table names (one a control of an array; no control: a control of its own named after the handler, a
    // button passing the int "(n)" gives)
    static readonly (string script, string control, string handler)[] handlers =
    {
        ("TrackBuilder", "curveButtons", "onSelectedCurveChanged"), ("TrackBuilder", "slopeButtons", "onSelectedSlopeChanged"),
        ("ScenarioLandTools", "noneToggle", "onOwnershipNone"), ("ScenarioLandTools", "forSaleToggle", "onOwnershipForSale"),
        ("ScenarioLandTools", "ownedToggle", "onOwnershipOwned"), ("PathBuilder", "pathTypeToggles", "togglePath toggleEmployeePath toggleQueue"),
        ("ParkStateTab", "entranceFeeInput", "onParkEntranceFeeChanged"), ("CampaignTab", "mediaDropdown", "onMediumSelected"),
        ("CampaignTab", "shopSelectButton", "onStartSelectingShop"), ("CampaignTab", "attractionSelectButton", "onStartSelectingAttraction"),
        ("ResearchTab", "hireButton", "addTeam"), ("BlueprintCreationPanel", "createButton", "createBlueprint"),
        ("EmployeeInfoTab", "zoneSelectionDropdown", "setAssignedZone"), ("EmployeeEntry", "zoneSelectionDropdown", "setAssignedZone"),
        ("ZoneSelectionDropdown", "dropdown", "onValueChanged"), ("UIMenuButton", "toggle", "onChanged"),
        ("ParkVisualizersWindow", "undergroundToggle", "toggleShowUnderground"), ("ParkVisualizersWindow", "terrainGridToggle", "toggleShowGrid"),
        ("ParkVisualizersWindow", "seeThoughObjectsAlphaSlider", "onChangeSeeThroughObjectsAlpha"),
        ("ControlSettingsTab", "lockCursorToggle", "onCursorLockChanged"), ("ControlSettingsTab", "cameraSnapDefaultToggle", "onCameraSnapAngleDefaultChanged"),
        ("ControlSettingsTab", "cameraSnapIsoToggle", "onCameraSnapAngleIsoChanged"), ("ControlSettingsTab", "cameraRotationSpeedSlider", "onRotationSpeedValueChanged"),
        ("KeyRebindEntry", "rebindButton", "toggleIsListening"), ("KeyRebindEntry", "resetButton", "resetKey"),
        ("FinanceTabPanel", "moneyText", "setMoney"), ("FinanceTabPanel", "landTilePriceText", "setLandTilePrice"),
        ("ParkSettingsPanel", "maxGuestModifierSlider", "setSpawnRate"), ("ParkSettingsPanel", "intensitySlider", "setIntensityMean"),
        ("ParkSizeSettingsWindow", "widthText", "onParkSizeChanged"), ("ParkSizeSettingsWindow", "lengthText", "onParkSizeChanged"),
        ("ParkSizeSettingsWindow", "heightText", "onParkSizeChanged"), ("ParkSizeSettingsWindow", "landHeightText", "onParkSizeChanged"),
        ("RenameWindow", null, "confirm"), ("PersonRenameWindow", null, "confirm"), ("LoadGameWindow", null, "onLoadClicked"), ("NewGameWindow", null, "onStartClicked"),
        ("ParkVisualizersWindow", null, "toggleShowTrash"), ("ParkVisualizersWindow", null, "toggleShowVandalism"), ("GoalsEditorTab", null, "addGoal"),
        ("OptionsMenu", null, "openSettings"), ("OptionsMenu", null, "onLoad"), ("OptionsMenu", null, "onOpenContentManager"),
        ("ConfirmationBubble", null, "confirm"), ("NotificationBarEntry", null, "onClick"), ("ObjectPipetteButton", null, "objectPipetteButtonClick"),
        ("SideMenuHiderButton", null, "onClick"), ("JobEntry", "jobEntryButton", "onClickJobState"),
        ("TrackBuilder", null, "startBuildingEntrance"), ("EmployeeInfoTab", null, "fire"), ("PersonInfoTab`1", null, "pickUp"), ("PersonEntry`1", null, "pickUp"),
        ("AlphaSplash", null, "clickStart"), ("AlphaSplash", null, "clickNewScenario"), ("AlphaSplash", "continueButton", "clickContinue"),
        ("ResearchRuleEntry", "lockedToggle", "setLocked"), ("ResearchRuleEntry", "unlockableToggle", "setUnlockable"),
        ("Terraformer", null, "onChangeToolSize"), ("Terraformer", null, "setToolType(0)"), ("Terraformer", null, "setToolType(1)"), ("Terraformer", null, "changeSmoothen"),
        ("ResearchTeamEntry", "researchAimDropdown", "changeAim"), ("TrackedRideGraphsPanel", "graphDropdown", "onSelectGraph"),
        ("GoalTerrainEditorPanel", "toggle", "setEditing"), ("GoalOptionsEditorPanel", "dropdown", "onValueChanged"), ("ParkSettingsPanel", "moneyRangeSlider", "setMoneyRange"),
        ("AlphaSplash", null, "clickSettings"), ("EmployeeEntry", null, "fire"), ("PersonEntry`1", null, "onClicked"), ("PersonEntry`1", null, "onFocusCameraClicked"),
        ("PersonInfoTab`1", null, "follow"), ("AttractionListEntry", null, "onClicked"), ("AttractionListEntry", null, "onFocusCameraClicked"),
        ("ShopListEntry", null, "onClicked"), ("ShopListEntry", null, "onFocusCameraClicked"), ("AttractionStateTab", null, "follow"), ("ShopInfoTab", null, "focusCamera"),
        ("StaffRoomInfoTab", null, "focusCamera"), ("ZoneInfoTab", null, "focusCamera"), ("GoalEditorPanel", null, "delete"), ("RewardEditorPanel", null, "delete"),
        ("GoalPercentageEditorPanel", "slider", "onValueChanged"), ("ProductIngredientEntry", "amountSlider", "onPercentageChanged"),
        ("TrackedRideTrainSettingsPanel", "carTypesDropdown", "onCarTypeChanged"), ("TrackedRideVisualizerSelectionDropdown", "dropdown", "onSelectedVisualizerChanged"),
        ("ResolutionEntry", "toggle", "onSelectionChanged"), ("ShopInfoTab", "syncedPriceToggle", "onSyncPrice"), ("ConnectedShopEntry", null, "onDelete"), ("ConnectedShopEntry", null, "onFocus"),
        ("ConnectedShopsPanel", null, "onStartSelectingShop"), ("AttractionSettingsPanel", null, "onAddSynchronizedStation"), ("SynchronizedStationEntry", null, "onDelete"),
        ("SynchronizedStationEntry", "otherStationSelectButton", "onStartSelectingOtherStation"), ("ErrorWindow", null, "close"), ("LoadBlueprintWindow", null, "onLoadClicked"),
        ("ParkGoalRewardTerrain", null, "goToTerrain"), ("PathTextSignInfoWindow", null, "onToggleSymbolPanel"), ("UIItemEntrySettingsWindowSingleton`1", null, "close"),
        ("StaffManagementWindow", null, "hireJanitor"), ("StaffManagementWindow", null, "hireHandyman"), ("StaffManagementWindow", null, "hireMechanic"),
        ("StaffManagementWindow", null, "hireSecurity"), ("StaffManagementWindow", null, "hireEntertainer"), ("ConnectedBlockBuilder", null, "buildUp"),
        ("ConnectedBlockBuilder", null, "buildFlat"), ("ConnectedBlockBuilder", null, "buildDown"), ("ConnectedBlockBuilder", null, "remove"),
        ("TrackBuilder", null, "changeSegmentSize(-1)"), ("TrackBuilder", null, "changeSegmentSize(1)"),
    };

    // a wired slider's range where the code doesn't set it: the UI scale in tenths, the climate's temperatures (°C, the presets' span)
    static readonly (string script, string slider, float min, float max)[] sliderRanges = { ("GameSettingsTab", "uiScaleSlider", 5f, 20f), ("ClimateTabPanel", "temperatureSlider", -20f, 50f) };

    // toggles of which one is on, as a toggle group of the prefab holds them
    static readonly (string script, string toggles)[] toggleGroups =
    {
        ("AttractionStatusToggles", "openedToggle testingToggle closedToggle"), ("ParkStateTab", "openedToggle closedToggle closedSendGuestsHomeToggle"),
        ("ScenarioLandTools", "noneToggle forSaleToggle ownedToggle"),
    };

    static HashSet<MethodBase> delegated; // the methods the game's code makes delegates of (its own listeners)

    public static void Listeners(GameObject prefab)
    {
        foreach (var script in prefab.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (script.GetType().Assembly != game) continue;
            if (script is PathBuilder paths && paths.pathTypeToggles.Length == 0) // path, staff path, queue: one of a group on
            {
                var group = Child(paths.gameObject, "PathTypes", true).AddComponent<UnityEngine.UI.ToggleGroup>();
                paths.pathTypeToggles = Array.ConvertAll(new[] { "Path", "EmployeePath", "Queue" }, n => Child(group.gameObject, n, true).AddComponent<UnityEngine.UI.Toggle>());
                foreach (var t in paths.pathTypeToggles) t.group = group;
                paths.pathTypeToggles[0].isOn = true;
            }
            if (script is Terraformer && script.transform.Find("changeSmoothen") == null) // its brush size slider (0: a corner, to 10x10) at the tool's 1x1; smoothen on, as the tool starts, its sprite following
            {
                // The children are named after their handlers, so the handler loop below finds
                // these controls by name instead of adding a second pair. The check above makes
                // this run once per Terraformer.
                var size = Child(script.gameObject, "onChangeToolSize", true).AddComponent<UnityEngine.UI.Slider>();
                // minValue stays at its default 0, so the slider runs 0 to 10 in whole steps and
                // starts at 1.
                size.maxValue = 10f; size.wholeNumbers = true; size.value = 1f;
                var smoothen = Child(script.gameObject, "changeSmoothen", true).AddComponent<UnityEngine.UI.Toggle>();
                smoothen.isOn = true;
                smoothen.targetGraphic = smoothen.gameObject.AddComponent<UnityEngine.UI.Image>();
                var sprite = smoothen.gameObject.AddComponent<Parkitect.UI.SmoothenToggle>();
                Fill(sprite, smoothen.gameObject, 2);
                Listen(smoothen, sprite, "updateToggleSprite");
            }
            var names = new List<string>();
            // The script's type and its bases in the game, so a table row naming a base class
            // applies to its subclasses. A generic base is named with its arity:
            // "PersonInfoTab`1".
            for (var t = script.GetType(); t != null && t.Assembly == game; t = t.BaseType) names.Add(t.Name);
            foreach (var g in toggleGroups)
                if (names.Contains(g.script) && script.GetComponent<UnityEngine.UI.ToggleGroup>() == null)
                {
                    var group = script.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
                    foreach (var name in g.toggles.Split(' ')) ((UnityEngine.UI.Toggle)script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script)).group = group;
                }
            foreach (var r in sliderRanges)
            {
                var control = names.Contains(r.script) ? script.GetType().GetField(r.slider, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(script) : null;
                if (control is UnityEngine.UI.Slider slider) { slider.minValue = r.min; slider.maxValue = r.max; }
                else if (control is RangeSlider range) range.setRange(r.min, r.max);
            }
            foreach (var h in handlers)
                if (h.control == null && names.Contains(h.script)) // the prefab's control, else a toggle for a handler taking a bool, a button for others
                {
                    // A handler may carry an int in brackets: "setToolType(1)" gives method
                    // setToolType with 1, and "changeSegmentSize(-1)" gives -1. A control already
                    // there is found by the full string as its child's name.
                    var call = Regex.Match(h.handler, @"^(\w+)(\((-?\d+)\))?$");
                    // GetMethod takes public methods by name only. The table's handler must exist
                    // once on the script, or this throws.
                    var ps = script.GetType().GetMethod(call.Groups[1].Value).GetParameters();
                    Listen(script.transform.Find(h.handler)?.GetComponent<UnityEngine.UI.Selectable>() ?? Child(script.gameObject, h.handler, true).AddComponent(Array.Exists(ps, p => p.ParameterType == typeof(bool))
                        ? typeof(UnityEngine.UI.Toggle) : typeof(UnityEngine.UI.Button)), script, call.Groups[1].Value, call.Groups[3].Success ? int.Parse(call.Groups[3].Value) : (int?)null);
                }
            for (var t = script.GetType(); t != null && t.Assembly == game; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var entry = Array.Find(handlers, h => h.control == f.Name && names.Contains(h.script));
                    // A field left null but named by the table is served by a component of its
                    // type on the script's own object.
                    var value = f.GetValue(script) ?? (entry.handler != null && typeof(Component).IsAssignableFrom(f.FieldType) ? script.GetComponent(f.FieldType) : null);
                    var controls = new List<Component>();
                    foreach (var e in value is Array many ? many : new[] { value })
                        if (e is UnityEngine.UI.Selectable || e is Parkitect.UI.UIUnitInputField || e is Component && entry.handler != null) controls.Add((Component)e);
                        else if (e != null && e.GetType().IsClass && !(e is Object)) foreach (var g in e.GetType().GetFields()) if (g.GetValue(e) is UnityEngine.UI.Selectable s) { controls.Add(s); break; }
                    controls.RemoveAll(c => c.transform.root != script.transform.root); // another prefab's control is no part of this one
                    // The table's handlers go to the controls by index, with the last repeating.
                    // pathTypeToggles get togglePath, toggleEmployeePath and toggleQueue, and all
                    // five curveButtons get onSelectedCurveChanged.
                    var chosen = entry.handler?.Split(' ');
                    for (int i = 0; i < controls.Count; i++)
                        Listen(controls[i], script, chosen != null ? chosen[Math.Min(i, chosen.Length - 1)]
                            : Regex.Replace("^((on|change|changeUse|onChange|toggle)?STEM(Changed|ValueChanged|Selected)?|setSTEMMultiplicator)$", "STEM",
                                Regex.Replace(Regex.Replace(f.Name, "(Toggle|Button|Slider|Dropdown|InputField|Input)$", ""), "Selection$", "(Selection)?")));
                }
        }
    }

    // the control's event (a number field's: its validator's, 0 to 1000000) calls the script's handler of that name (or pattern,
    // the longest name first) that takes the event's value(s), nothing, (a button's) a part of the button or the int given, unless it does
    // already or the game's code makes it a listener
    static void Listen(Component control, MonoBehaviour script, string handler, int? value = null)
    {
        // The set is built once, on the first Listen call, over every method of the game. A
        // handler in it never gets a persistent listener.
        if (delegated == null)
        {
            delegated = new HashSet<MethodBase>();
            foreach (var t in game.GetTypes())
                foreach (var mb in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var il = mb.GetMethodBody()?.GetILAsByteArray();
                    // Delegates are made with ldftn (FE 06) or ldvirtftn (FE 07), followed by a
                    // four-byte method token at i + 2. The bound i + 5 < Length keeps that token
                    // inside the body. A token that does not resolve throws and is skipped.
                    for (int i = 0; il != null && i + 5 < il.Length; i++)
                        if (il[i] == 0xFE && (il[i + 1] == 0x06 || il[i + 1] == 0x07))
                            try { delegated.Add(t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 2))); } catch (Exception) { }
                }
        }
        object Event(MethodInfo m)
        {
            if (control is UnityEngine.UI.Button b) return b.onClick;
            var field = control as UnityEngine.UI.InputField ?? (control is Parkitect.UI.UIUnitInputField ? control.GetComponent<UnityEngine.UI.InputField>() : null);
            var number = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
            if (field != null && (number == typeof(int) || number == typeof(float)))
            {
                var vt = number == typeof(int) ? typeof(Parkitect.UI.InputFieldValidatorInteger) : typeof(Parkitect.UI.InputFieldValidatorFloat);
                var v = field.GetComponent(vt);
                // A number handler hears the validator's onValueSet rather than the field's text.
                // A validator added here allows up to 1000000, converted to the handler's int or
                // float.
                if (v == null) { v = field.gameObject.AddComponent(vt); vt.GetField("maxValue").SetValue(v, Convert.ChangeType(1000000, number)); Fill(v, field.gameObject, 2); }
                return vt.GetField("onValueSet").GetValue(v);
            }
            // A string handler named ...Changed follows each keystroke (the filter box's
            // onFilterStringChanged). Any other string handler fires once editing ends.
            if (field != null) return number == typeof(string) && m.Name.EndsWith("Changed") ? field.onValueChanged : field.onEndEdit; // a text as typed, else once typed
            foreach (var f in control.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType)) return f.GetValue(control);
            return null;
        }
        var methods = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);
        // Longest name first, so when a pattern matches both a longer and a shorter handler, the
        // longer one is wired. Array.Sort is not stable, so names of equal length come in no set
        // order.
        Array.Sort(methods, (a, b) => b.Name.Length.CompareTo(a.Name.Length));
        foreach (var m in methods)
        {
            // The name must be the handler exactly. Or, for a pattern built by Listeners (it
            // starts with "^"), it must match case-insensitively: the stem "sort" still matches
            // onSortChanged.
            if (m.ReturnType != typeof(void) || m.GetParameters().Length > 2 || !(m.Name == handler || Regex.IsMatch(m.Name, handler, RegexOptions.IgnoreCase) && handler.StartsWith("^"))) continue;
            // MethodInfo equality includes the type it was reflected from. An inherited handler
            // taken from the script's type therefore never equals the method resolved from a
            // token, so its declaring type's own method is tested too. A delegated match ends the
            // search: no other method is tried.
            if (delegated.Contains(m) || m.DeclaringType != m.ReflectedType && delegated.Contains(m.DeclaringType.GetMethod(m.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, null, Array.ConvertAll(m.GetParameters(), p => p.ParameterType), null))) return;
            var ev = (UnityEngine.Events.UnityEventBase)Event(m);
            Type[] args = null;
            // The walk keeps the generic arguments of the last generic type up the event's chain.
            // Toggle's event gives [bool], and a Button's onClick gives none, which leaves args
            // null.
            for (var t = ev?.GetType(); t != null; t = t.BaseType) if (t.IsGenericType) args = t.GetGenericArguments();
            var arg = args?[0];
            var ps = m.GetParameters();
            // An event with no argument can still pass a fixed part of the control:
            // fire(RectTransform) gets the button's own RectTransform.
            var own = arg == null && ps.Length == 1 && typeof(Object).IsAssignableFrom(ps[0].ParameterType) ? control.GetComponent(ps[0].ParameterType) : null; // a button passing its own part (fire(RectTransform))
            bool number = value != null && ps.Length == 1 && ps[0].ParameterType == typeof(int); // a button passing its int (setToolType(1))
            // A method whose parameters fit neither the event's arguments, a fixed part nor the
            // given int is passed over, and the next, shorter match is tried.
            if (ev == null || ps.Length == 1 && ps[0].ParameterType != arg && own == null && !number || ps.Length == 2 && (args?.Length != 2 || ps[0].ParameterType != args[0] || ps[1].ParameterType != args[1])) continue;
            // The same script and method already on the event counts as wired. This is what makes
            // calling Listeners twice on one prefab add nothing.
            for (int i = 0; i < ev.GetPersistentEventCount(); i++) if (ev.GetPersistentTarget(i) == script && ev.GetPersistentMethodName(i) == m.Name) return;
            if (ps.Length == 0) UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(ev, (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), script, m));
            else if (number) UnityEditor.Events.UnityEventTools.AddIntPersistentListener(ev, (UnityEngine.Events.UnityAction<int>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<int>), script, m), value.Value);
            else if (own != null) typeof(UnityEditor.Events.UnityEventTools).GetMethod("AddObjectPersistentListener").MakeGenericMethod(ps[0].ParameterType)
                .Invoke(null, new object[] { ev, Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<>).MakeGenericType(ps[0].ParameterType), script, m), own });
            else
            {
                var values = ps.Length == 2 ? args : new[] { arg };
                // AddPersistentListener is chosen by its count of generic arguments: one for
                // UnityEvent<T>, two for UnityEvent<T0, T1>.
                Array.Find(typeof(UnityEditor.Events.UnityEventTools).GetMethods(), a => a.IsGenericMethod && a.Name == "AddPersistentListener" && a.GetGenericArguments().Length == ps.Length).MakeGenericMethod(values)
                    .Invoke(null, new object[] { ev, Delegate.CreateDelegate((ps.Length == 2 ? typeof(UnityEngine.Events.UnityAction<,>) : typeof(UnityEngine.Events.UnityAction<>)).MakeGenericType(values), script, m) });
            }
            return;
        }
    }

    // a flat ride model: a 3x3 tile footprint, middling ratings, four seats and a grid of connected waypoints over the tiles (the outer ring outer)
    static void FlatRideModel(FlatRide ride)
    {
        ride.xSize = ride.zSize = 3;
        ride.excitementRating = ride.intensityRating = 0.5f;
        ride.nauseaRating = 0.3f;
        for (int i = 0; i < 4; i++)
        {
            var seat = new GameObject("Seat" + i).transform;
            seat.SetParent(ride.transform, false);
            // Integer division gives the four corners: x ±0.5 from i % 2, z ±0.5 from i / 2.
            seat.localPosition = new Vector3(i % 2 - 0.5f, 0.3f, i / 2 - 0.5f);
        }
        var waypoints = (ride.GetComponent<Waypoints>() ?? ride.gameObject.AddComponent<Waypoints>()).waypoints;
        for (int x = 0; x < 3; x++)
            for (int z = 0; z < 3; z++)
            {
                // Waypoint n = x * 3 + z at (x - 1, 0, z - 1); all but the centre (1, 1) are
                // outer.
                var wp = new Waypoint { localPosition = new Vector3(x - 1, 0, z - 1), isOuter = x != 1 || z != 1 };
                foreach (var n in new[] { (x - 1) * 3 + z, (x + 1) * 3 + z, x * 3 + z - 1, x * 3 + z + 1 })
                    if (n >= 0 && n < 9 && Mathf.Abs(n / 3 - x) + Mathf.Abs(n % 3 - z) == 1) wp.connectedTo.Add(n);
                waypoints.Add(wp);
            }
    }

    // a placed object's or a car's model: a unit box where it stands; scenery, flat rides and cars are recoloured (their
    // material a custom-colours one, three colour slots), trees resized
    static void Model(GameObject go)
    {
        var script = go.GetComponent<SerializedMonoBehaviour>();
        // Only placed objects and cars get a model.
        if (!(script is BuildableObject || script is Car)) return;
        var model = Child(go, "Model", false);
        model.AddComponent<MeshFilter>().sharedMesh = box;
        bool colored = script is Deco || script is FlatRide || script is Car;
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(colored ? "CustomColorsDiffuse" : "Standard"));
        // Three white colours, one per colour slot.
        if (colored && go.GetComponent<CustomColors>() == null) Set(go.AddComponent<CustomColors>(), "customColors", new[] { Color.white, Color.white, Color.white });
        if (script is ParkEntrance) model.transform.localScale = new Vector3(3f, 2f, 1f); // a gate over its three paths, above their boxes
        if (script is PathTextSign) model.transform.localScale = new Vector3(1f, 1.7f, 0.15f); // a board at its path's edge, over the path's box and people's heads
        if (script is TrashBin) model.transform.localScale = new Vector3(0.4f, 1.2f, 0.4f); // a bin at its path's edge, its top over the path's box
        // Only prefabs whose name starts with "Tree".
        if (go.name.StartsWith("Tree")) { var size = go.AddComponent<CustomSize>(); size.minSize = 0.5f; size.maxSize = 2f; }
    }

    static readonly Mesh box = Box();

    /// <summary>
    /// Vertex i takes x from bit 0, y from bit 1 and z from bit 2: v3 is (0.5, 1, -0.5). The box
    /// spans x and z -0.5 to 0.5 and y 0 to 1, so it stands on its origin. Triangles 18 to 23
    /// (corners 2, 3, 6, 7) form its top.
    /// </summary>
    static Mesh Box()
    {
        var mesh = new Mesh { name = "Box" };
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1) & 1, (i >> 2) - 0.5f);
        mesh.vertices = v;
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        mesh.RecalculateBounds();
        return mesh;
    }

    static readonly Mesh head = Head();

    // a person's box roofed up to a small three-cornered top round its middle: its highest point is the person's own, as a
    // model's head is (people side by side have no flat top in common where a click on one finds another)
    static Mesh Head()
    {
        var mesh = Box();
        var triangles = new List<int>(mesh.triangles);
        triangles.RemoveRange(18, 6); // the flat top, its corners 2, 3, 7, 6 roofed up to the top's 8 (north), 9 and 10 (south)
        triangles.AddRange(new[] { 8, 9, 10, 2, 3, 10, 2, 10, 9, 3, 7, 8, 3, 8, 10, 7, 6, 8, 6, 2, 9, 6, 9, 8 });
        mesh.vertices = new List<Vector3>(mesh.vertices) { new Vector3(0f, 1.1f, 0.1f), new Vector3(-0.09f, 1.1f, -0.05f), new Vector3(0.09f, 1.1f, -0.05f) }.ToArray();
        // Triangles are set after the vertices: indices 8 to 10 must already exist, or Unity
        // rejects them as out of bounds.
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Order: the exact name, then name + "4", then the families in table order. A family whose
    /// types are all missing or unusable falls through to the next. The last family matches any
    /// name, giving FlatRide or Deco where either fits the base type.
    /// </summary>
    static Type ScriptFor(string name, Type baseType)
    {
        if (types.TryGetValue(name, out var exact) && Usable(exact, baseType)) return exact;
        if (types.TryGetValue(name + "4", out exact) && Usable(exact, baseType)) return exact; // the v4 track classes: Track4, Straight4, Curve4...
        foreach (var f in families)
            if (Regex.IsMatch(name, f[0]))
                for (int i = 1; i < f.Length; i++)
                    if (types.TryGetValue(f[i], out var t) && Usable(t, baseType)) return t;
        return null;
    }

    static bool Usable(Type t, Type baseType) { return !t.IsAbstract && !t.IsGenericTypeDefinition && baseType.IsAssignableFrom(t); }

    /// <summary>
    /// GetField on the runtime type does not see a private field declared in a base class. A field
    /// that is not found throws.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    // a ScriptableObject asset as Unity loads one: fields set first, then Awake and OnEnable
    static Object NewAsset(Type t, string name, int depth, Action<Object> setup = null)
    {
        // A null type gives a null asset; callers pass the result on as is.
        if (t == null) return null;
        var so = (ScriptableObject)Activator.CreateInstance(t, true);
        so.name = name;
        setup?.Invoke(so);
        if (so is BodyPartsContainer)
            foreach (var part in new[] { "hairstyles", "heads", "torsos", "legs" }) Set(so, part, new[] { BodyPart(part) });
        Fill(so, null, depth);
        // For each of Awake and OnEnable, only the most derived parameterless declaration is
        // called, once.
        foreach (var m in new[] { "Awake", "OnEnable" })
            for (var bt = t; bt != null && bt != typeof(ScriptableObject); bt = bt.BaseType)
            {
                var mi = bt.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null) { mi.Invoke(so, null); break; }
            }
        return so;
    }

    // a prefab holding one script, shared by every field that names that script's prefab
    public static Component Prefab(Type t, string name = null)
    {
        // Cached per type: name is used only on the first call for a type.
        if (shared.TryGetValue(t, out var o)) return (Component)o;
        var go = EngineHost.CreatePrefab(name ?? t.Name);
        if (t.Namespace == "Parkitect.UI" || Regex.IsMatch(t.Name, "^UI|Window$|Entry$|Panel$"))
            foreach (var ui in new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Image) }) go.AddComponent(ui);
        // Registered before Fill, so a field of the script naming its own type gets this same
        // component back instead of recursing into another prefab.
        var c = t == typeof(Transform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
        shared[t] = c;
        Fill(c, go, 1);
        SetLayers(go);
        Listeners(go);
        return c;
    }

    // the layers the prefabs sit on (the game's LayerMasks), so that its raycasts find terrain, water and paths
    static readonly (string script, int layer)[] layers = { ("LandChunk", 12), ("WaterChunk", 4), ("Path", 9) };

    static void SetLayers(GameObject prefab)
    {
        foreach (var c in prefab.GetComponentsInChildren<MonoBehaviour>(true))
            for (var t = c.GetType(); t != null; t = t.BaseType)
                foreach (var l in layers) if (t.Name == l.script) c.gameObject.layer = l.layer;
    }

    // Unity's serialized defaults for a script's fields the prefab leaves unset: empty strings, arrays and lists, serializable
    // classes, placeholder art; object references as the prefab would hold them (prefabs for *GO fields and assets, children otherwise)
    public static void Fill(object target, GameObject owner, int depth)
    {
        if (target is MonoBehaviour script)
        {
            // Components the script fetches are added first, so Reset finds them and a field of
            // their type reuses them below instead of making a child.
            AddLookedUp(script.gameObject, script.GetType());
            // Only a non-public parameterless Reset is called; a public one is not.
            script.GetType().GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(script, null); // its defaults, as the editor sets them when the script is added
        }
        // A component given to one field is not handed to another field of the same target, so two
        // Image fields get two images.
        var taken = new List<object>(); // each field of a script names its own part
        // Fields declared in UnityEngine's own base classes are never touched; the walk stops
        // there.
        for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Unity's serialization rule: a public field unless [NonSerialized], a private one
                // only with [SerializeField]. Readonly fields are skipped.
                if (f.IsInitOnly || (f.IsPublic ? f.IsNotSerialized : !f.IsDefined(typeof(SerializeField), false))) continue;
                var current = f.GetValue(target); // the engine leaves serialized arrays empty, not null
                // Value types and fields already holding a value are kept. An empty array counts
                // as unset and is refilled, so a "State" array still gets its one state.
                if (f.FieldType.IsValueType || current != null && !(current is Array a && a.Length == 0)) continue;
                object v = Value(f.FieldType, f.Name, owner, depth, taken);
                if (v != null) { f.SetValue(target, v); taken.Add(v); }
                if (v is Component part && fetchedByField.TryGetValue(f, out var more))
                    foreach (var c in more) if (part.GetComponent(c) == null) Fill(part.gameObject.AddComponent(c), part.gameObject, depth + 1);
            }
        if (target is Parkitect.UI.UIUnitInputField unit && unit.GetComponentInChildren<Parkitect.UI.UIUnitInputFieldSpinner>(true) == null) Spinner(unit);
    }

    static object Value(Type ft, string field, GameObject owner, int depth, List<object> taken = null)
    {
        if (ft == typeof(string)) return "";
        // A rank-1 array whose field name holds "State" gets one element, built by these same
        // rules for its element type under the same field name.
        if (ft.IsArray && ft.GetArrayRank() == 1 && field.Contains("State")) // a model's visual states (dropped, fill state): one blank state
        {
            var states = Array.CreateInstance(ft.GetElementType(), 1);
            states.SetValue(Value(ft.GetElementType(), field, owner, depth, taken), 0);
            return states;
        }
        // The singular name drops the trailing s: "crossBeamGOs" gives "crossBeamGO".
        if (ft == typeof(GameObject[]) && (field == "overhangFlatGOs" || field == "crossBeamGOs")) // the models the game picks one of (the park's flat overhangs, the mine train's cross beams): the one blank model of the singular name
            return new[] { (GameObject)Value(typeof(GameObject), field.Substring(0, field.Length - 1), owner, depth, taken) };
        if (ft == typeof(Color[]) && owner != null && owner.GetComponent<RectTransform>() != null) return new[] { Color.white, Color.grey }; // a UI script's colours (stripes, graph lines)
        if (ft == typeof(UnityEngine.UI.Image[]) && owner != null) // a UI script's images it fades between (the weather display's two)
            return Array.ConvertAll(new[] { 0, 1 }, i => Child(owner, field + i, true).AddComponent<UnityEngine.UI.Image>());
        if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
        if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
        // A field of an asset (no owner), or one whose name ends in GO, Go, Prefab or prefab,
        // refers to a prefab: carGO names the Car prefab. Any other field refers to a part of the
        // owner.
        bool prefabRef = owner == null || Regex.IsMatch(field, "(GO|Go|Prefab|prefab)$");
        if (typeof(Component).IsAssignableFrom(ft))
        {
            if (ft.IsAbstract || depth > MaxDepth) return null;
            // trackBuilderWindowGO holding a UIWindow names the TrackBuilder prefab. The window
            // component is added to that prefab rather than to one of its own.
            if (prefabRef && Regex.Match(field, "^(.+)WindowGO$") is var w && w.Success // a window named after the script it holds (trackBuilderWindowGO: TrackBuilder)
                && types.TryGetValue(char.ToUpper(field[0]) + w.Groups[1].Value.Substring(1), out var held) && Usable(held, typeof(MonoBehaviour)) && !ft.IsAssignableFrom(held))
            {
                var content = Prefab(held).gameObject;
                if (content.GetComponent(ft) == null) Fill(content.AddComponent(ft), content, depth + 1);
                return content.GetComponent(ft);
            }
            // A transform field named after a panel's script takes that panel prefab's transform.
            // GetComponent gives a RectTransform only where Prefab added the UI components.
            if (prefabRef && typeof(Transform).IsAssignableFrom(ft) && Regex.Match(field, "^(.+)GO$") is var g && g.Success // a panel's transform named after its script
                && types.TryGetValue(char.ToUpper(field[0]) + g.Groups[1].Value.Substring(1), out var script) && Usable(script, typeof(MonoBehaviour)))
                return Prefab(script).GetComponent(ft);
            if (prefabRef) return Prefab(ft);
            // A game script reached through a field that is no prefab reference stays null; only
            // prefab fields get such scripts.
            if (typeof(SerializedMonoBehaviour).IsAssignableFrom(ft)) return null;
            var root = owner.transform.root.gameObject;
            // Any object under the owner's root is searched, inactive ones too, skipping parts
            // already given to another field.
            var have = Array.FindAll(root.GetComponentsInChildren(ft, true), h => taken == null || !taken.Contains(h));
            // A Transform or RectTransform field never reuses a part: it always gets its own
            // child.
            if (have.Length > 0 && ft != typeof(Transform) && ft != typeof(RectTransform) && !(ft == typeof(UnityEngine.UI.Image) && field.EndsWith("Icon"))) return have[0]; // a transform field names a child of its own, an icon a child image
            var child = Child(owner, field, typeof(RectTransform).IsAssignableFrom(ft) || ft.Namespace == "UnityEngine.UI");
            if (ft == typeof(Transform) || ft == typeof(RectTransform)) return child.transform;
            var c = child.AddComponent(ft);
            Fill(c, child, depth + 1);
            if (c is UnityEngine.UI.Slider slider) // a slider's fill graphic
                slider.fillRect = (RectTransform)Child(child, "Fill", true).AddComponent<UnityEngine.UI.Image>().transform;
            return c;
        }
        if (ft == typeof(GameObject))
        {
            if (depth > MaxDepth) return null;
            // A GameObject field named after a spawnable class gets that class's prefab: "trash"
            // gives the Trash prefab.
            if (!prefabRef && types.TryGetValue(char.ToUpper(field[0]) + field.Substring(1), out var spawned) && Usable(spawned, typeof(SerializedMonoBehaviour)))
                return Prefab(spawned).gameObject; // an object the script spawns, named after its class (a product's trash)
            if (!prefabRef) return Child(owner, field, false);
            // The suffix is dropped to find a script: "carGO" gives Car, whose shared prefab is
            // returned.
            var script = Regex.Replace(field, "(GO|Go|Prefab|prefab)$", "");
            if (script.Length > 0 && types.TryGetValue(char.ToUpper(script[0]) + script.Substring(1), out var st) && Usable(st, typeof(Component)))
                return Prefab(st).gameObject;
            // One blank per field name: every field of that name, on any script, shares it.
            if (!blanks.TryGetValue(field, out var blank))
            {
                if (field.EndsWith("EntryGO")) // a UI list entry: a button, its image and a line of text
                    blanks[field] = blank = EngineHost.CreatePrefab(field, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Text));
                else
                {
                    blanks[field] = blank = EngineHost.CreatePrefab(field, typeof(MeshFilter), typeof(MeshRenderer)); // a model: blank mesh
                    blank.GetComponent<MeshFilter>().sharedMesh = new Mesh();
                }
            }
            return blank;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(ft))
        {
            if (ft.IsAbstract || depth > MaxDepth) return null;
            // One asset per ScriptableObject type, shared by every field of that type. It is built
            // one level deeper.
            if (!shared.TryGetValue(ft, out var so)) shared[ft] = so = NewAsset(ft, ft.Name, depth + 1);
            return so;
        }
        if (typeof(Object).IsAssignableFrom(ft)) return Placeholder(ft, field);
        // Plain serializable classes with a parameterless constructor are built and filled.
        // Delegates and collections are left null, as are classes past MaxDepth.
        if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && depth <= MaxDepth
            && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(IEnumerable).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
        {
            var o = Activator.CreateInstance(ft);
            Fill(o, owner, depth + 1);
            return o;
        }
        return null;
    }

    // the components a script fetches from its own GameObject with GetComponent<T>(), which its prefab holds beside it;
    // also those other scripts fetch from an instance of it they hold in a local
    static void AddLookedUp(GameObject go, Type script)
    {
        List<Type> list2 = null;
        // The scan runs once per script type. Each later GameObject holding that script reuses the
        // cached list, but the components are still added to it further down.
        if (!lookedUp.TryGetValue(script, out var list))
        {
            lookedUp[script] = list = new List<Type>();
            for (var t = script; t != null && t.Assembly == game; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var il = m.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 0; il != null && i + 4 < il.Length; i++)
                    {
                        // Only call (0x28) and callvirt (0x6F) carry a method token in the four
                        // bytes after them. Every byte is tried, and a token that does not resolve
                        // throws and is skipped.
                        if (il[i] != 0x28 && il[i] != 0x6F) continue;
                        MethodBase called;
                        try { called = t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1)); } catch (Exception) { continue; }
                        // The call counts as on the script's own object when this (ldarg.0, 0x02)
                        // comes right before it, or comes just before a five-byte call
                        // (this.gameObject) that precedes it; either way the fetched components go
                        // on the script's GameObject.
                        bool onOwn = i >= 1 && il[i - 1] == 0x02 || i >= 6 && il[i - 6] == 0x02 && il[i - 5] == 0x28; // this.GetComponent, this.gameObject.GetComponent
                        // The local the call is made on: ldloc.0 to ldloc.3 (0x06 to 0x09) name
                        // locals 0 to 3 in one byte, and ldloc.s (0x11) names one in the next
                        // byte; 0x08 gives local 2. Otherwise -1.
                        int local = i >= 1 && il[i - 1] >= 0x06 && il[i - 1] <= 0x09 ? il[i - 1] - 0x06 : i >= 2 && il[i - 2] == 0x11 ? il[i - 1] : -1; // local.GetComponent
                        var locals = m.GetMethodBody().LocalVariables;
                        FieldInfo field = null; // field.GetComponent
                        // this.field.GetComponent: ldarg.0 then ldfld with its four-byte field
                        // token just before the call. What is fetched goes to fetchedByField, so
                        // Fill adds it to whatever it places in that field.
                        if (i >= 6 && il[i - 6] == 0x02 && il[i - 5] == 0x7B) try { field = t.Module.ResolveField(BitConverter.ToInt32(il, i - 4)); } catch (Exception) { }
                        if (field != null && typeof(Transform).IsAssignableFrom(field.FieldType) && called.Name == "GetComponentInChildren") continue; // a container's children hold it
                        var owner = onOwn || field != null ? script : local >= 0 && local < locals.Count && locals[local].LocalType.Assembly == game ? locals[local].LocalType : null;
                        if (owner != null && called is MethodInfo mi && mi.IsGenericMethod && (mi.Name == "GetComponent" || mi.Name == "GetComponentInChildren") && mi.DeclaringType.Assembly == typeof(Object).Assembly)
                        {
                            var c = mi.GetGenericArguments()[0];
                            // An abstract Renderer or Collider cannot be added, so the concrete
                            // kind this file gives models takes its place.
                            if (c == typeof(Renderer)) c = typeof(MeshRenderer); else if (c == typeof(Collider)) c = typeof(BoxCollider);
                            if (field != null && !fetchedByField.TryGetValue(field, out list2)) fetchedByField[field] = list2 = new List<Type>();
                            else if (owner != script && !fetchedFrom.TryGetValue(owner, out list2)) fetchedFrom[owner] = list2 = new List<Type>();
                            var into = owner == script && field == null ? list : list2;
                            // Engine components are always kept. A game component is kept only
                            // when fetched through a field, or when a GetComponentInChildren
                            // result goes straight into a field (stfld, 0x7D, right after the
                            // five-byte call). Abstract types are skipped because AddComponent
                            // cannot make them.
                            if (typeof(Component).IsAssignableFrom(c) && (c.Assembly == typeof(Object).Assembly || field != null && c.Assembly == game || c.Assembly == game && mi.Name == "GetComponentInChildren" && il[i + 5] == 0x7D) && !c.IsAbstract && !into.Contains(c)) into.Add(c);
                            if (into == list && mi.Name == "GetComponentInChildren") inChildren.Add((script, c));
                        }
                        if (onOwn && called is MethodInfo pm && pm.IsGenericMethod && pm.Name == "GetComponentInParent" && typeof(Parkitect.UI.UIWindow).IsAssignableFrom(script))
                        {
                            if (!inParent.TryGetValue(script, out var up)) inParent[script] = up = new List<Type>();
                            if (!up.Contains(pm.GetGenericArguments()[0])) up.Add(pm.GetGenericArguments()[0]);
                        }
                    }
                }
        }
        // A game component missing from the whole hierarchy gets a child of its own, named after
        // its type and filled. An engine component goes on the object itself, unless it is fetched
        // from children and a child has one.
        foreach (var c in list) // a script's part it keeps in a field, found in its children: a child holding it
            if (c.Assembly == game) { if (go.GetComponentsInChildren(c, true).Length == 0) { var child = Child(go, c.Name, false); Fill(child.AddComponent(c), child, 2); } }
            else if (go.GetComponent(c) == null && !(inChildren.Contains((script, c)) && go.GetComponentsInChildren(c, true).Length > 0))
            {
                go.AddComponent(c);
                if (c == typeof(MeshFilter)) go.AddComponent<MeshRenderer>(); // a mesh shows through a renderer beside it
                // The material is named after the GameObject.
                if (go.GetComponent<Renderer>() is Renderer r && r.sharedMaterial == null) r.sharedMaterial = (Material)Placeholder(typeof(Material), go.name); // with a material
            }
        // Added without Fill, as their other scripts only fetch them.
        if (fetchedFrom.TryGetValue(script, out list)) foreach (var c in list) if (go.GetComponent(c) == null) go.AddComponent(c);
        if (inParent.TryGetValue(script, out list)) foreach (var c in list) if (go.GetComponent(c) == null) Fill(go.AddComponent(c), go, 2);
        if (typeof(Parkitect.UI.UITabbedButtons).IsAssignableFrom(script) && go.transform.Find("Tabs") == null) Child(go, "Tabs", true); // its tab buttons' bar
    }

    static GameObject BodyPart(string name)
    {
        var go = EngineHost.CreatePrefab(name);
        var bone = new GameObject("HeadJ");
        bone.transform.SetParent(go.transform, false);
        var skin = go.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = new Mesh();
        skin.rootBone = bone.transform;
        skin.bones = new[] { bone.transform };
        skin.sharedMaterial = new Material(Shader.Find("Standard"));
        return go;
    }

    static GameObject Child(GameObject owner, string name, bool rect)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Not keeping world position leaves the child at the owner's origin.
        go.transform.SetParent(owner.transform, false);
        return go;
    }

    // blank art: an empty mesh, a 2x2 white texture, a silent clip, a material of a named shader
    static Object Placeholder(Type t, string name)
    {
        Object o = null;
        if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
        else if (t == typeof(Texture2D) || t == typeof(Texture)) o = new Texture2D(2, 2);
        else if (t == typeof(Sprite)) o = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        else if (t == typeof(AudioClip)) o = AudioClip.Create(name, 1, 1, 44100, false);
        else if (t == typeof(Shader)) o = Shader.Find(name);
        else if (!t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            o = (Object)Activator.CreateInstance(t, true);
        // Shader.Find or an unknown type can give null, and then no name is set.
        if (o != null) o.name = name;
        return o;
    }
}
