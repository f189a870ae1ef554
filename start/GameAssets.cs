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
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
    static readonly Dictionary<Type, Object> shared = new Dictionary<Type, Object>();
    static readonly Dictionary<string, GameObject> blanks = new Dictionary<string, GameObject>();
    static readonly Dictionary<Type, List<Type>> lookedUp = new Dictionary<Type, List<Type>>();
    const int MaxDepth = 4;

    // the prefabs the Prefabs enum names whose script has another name than the prefab (first existing type wins)
    static readonly string[][] families =
    {
        new[] { "^DeliveriesPad", "DeliveriesPad" }, new[] { "^TrashDump", "TrashDump" },
        new[] { "Car$|Car0\\d$|Leadcar$|Rearcar$|^DragonTrain|^GoKart$|^CarTest|^matterhorn", "Car" },
        new[] { "Train$", "Train" },
        new[] { "Coaster$|Railway$|^Monorail$|^CarRide$|Ride$|^SuspendedTrain$|^WildMouse$|^GoKarts$|^LogFlume$", "TrackedRide" },
        new[] { "Curve$|^Straight$|^Corkscrew$|^ChangeHeight$|^Turntable$|^Track$", "TrackSegment4" },
        new[] { "^AttractionEntrance$", "Entrance" }, new[] { "^AttractionExit$", "Exit" },
        new[] { "StationPlatform", "StationPlatform" },
        new[] { "Stall$|Shop$|^VendingMachine$|^InfoKiosk$", "ProductShop" }, new[] { "^Toilets$", "Toilet" },
        new[] { "^Fence", "Fence" }, new[] { "^Bench", "Seating", "Bench" }, new[] { "^TrashBin|^Bin", "TrashBin" },
        new[] { "^Lamp", "Lamp", "PathAttachment" }, new[] { "^TV", "TV", "PathAttachment" }, new[] { "^PathTextSign|^SignScifi", "PathTextSign" },
        new[] { "Trash$", "Trash" }, new[] { "^Vomit", "Vomit" }, new[] { "^Balloon", "Balloon" }, new[] { "^Backpack", "Backpack" },
        new[] { "Broom$|Wrench$|^Cellphone$", "Item" }, new[] { "^HappyBot$", "Entertainer" },
        new[] { "Hat$|cap|Sombrero|Tricorn|Sunvisor|AsherDocker|Glasses|CyberHeadset", "Wearable", "Product" },
        new[] { "^(BubbleTea|Candy|ChineseFood|ChipBag|Coffee|CottonCandy|Fries|Hamburger|HotDog|IceCream|MiniDonuts|Pizza|PopCan|Popcorn|Pretzel|Snowcone|SoftDrink|Tea)$", "ConsumableProduct", "Product" },
        new[] { "Cars$", "CoasterCarInstantiator" }, new[] { "Costume", "EmployeeCostume" }, new[] { "Resource$", "Resource" },
        new[] { ".", "FlatRide", "Deco" },
    };

    public static void Load()
    {
        foreach (var t in game.GetTypes()) types[t.Name] = t;
        var names = Enum.GetNames(typeof(Prefabs));
        var prefabs = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            var t = ScriptFor(names[i], typeof(SerializedMonoBehaviour));
            prefabs[i] = EngineHost.CreatePrefab(names[i]);
            if (t != null) shared.TryAdd(t, prefabs[i].AddComponent(t));
        }
        foreach (var go in prefabs) foreach (var c in go.GetComponents<MonoBehaviour>()) Fill(c, go, 1);
        var soNames = Enum.GetNames(typeof(ScriptableObjectPrefab));
        var scriptables = new ScriptableObject[soNames.Length];
        for (int i = 0; i < soNames.Length; i++)
            scriptables[i] = (ScriptableObject)NewAsset(ScriptFor(soNames[i], typeof(ScriptableObject)), soNames[i], 1);

        foreach (var t in game.GetTypes())
        {
            if (t.IsAbstract || t.BaseType == null || !t.BaseType.IsGenericType || t.BaseType.GetGenericTypeDefinition() != typeof(ScriptableSingleton<>)) continue;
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

    // what the asset files hold beyond art: a terrain type, a path style per path kind, a few names, a bird for the flocks
    static void Content(AssetManager am)
    {
        var terrain = (TerrainType)Value(typeof(TerrainType), "terrainType", null, 1);
        am.terrainTypes = new[] { terrain };
        foreach (var styles in new[] { am.pathStyles, am.employeePathStyles, am.queueStyles })
        {
            var style = (PathStyle)Value(typeof(PathStyle), "pathStyle", null, 1);
            style.identifier = styles == am.queueStyles ? "queue" : styles == am.employeePathStyles ? "employee" : "sidewalk";
            styles.pathStyles.Add(style);
        }
        am.forenamesMale.setValues(new[] { "Alan", "Ben", "Carl" }, new[] { 0f, 1f, 2f });
        am.forenamesFemale.setValues(new[] { "Ada", "Beth", "Cleo" }, new[] { 0f, 1f, 2f });
        am.surnames.setValues(new[] { "Miller", "Smith", "Young" }, new[] { 0f, 1f, 2f });
        var birds = new[] { new BirdFlockSpawner.BirdType { birdGO = (Bird)Prefab(typeof(Bird)), spawnProbability = 1f } };
        am.birdSpawnerGO.summerBirds = am.birdSpawnerGO.winterBirds = birds;
        birds[0].birdGO.flyingStateObject.AddComponent<MeshRenderer>();
        foreach (var go in ((GameObjectContainer)typeof(AssetManager).GetField("serializablePrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(am)).gameObjects)
            if (go.GetComponent<Person>() != null) // a person model: an animated skeleton
            {
                if (go.GetComponent<Animator>() == null) go.AddComponent<Animator>();
                new GameObject("HeadJ").transform.SetParent(go.transform, false);
            }
    }

    static Type ScriptFor(string name, Type baseType)
    {
        if (types.TryGetValue(name, out var exact) && Usable(exact, baseType)) return exact;
        foreach (var f in families)
            if (Regex.IsMatch(name, f[0]))
                for (int i = 1; i < f.Length; i++)
                    if (types.TryGetValue(f[i], out var t) && Usable(t, baseType)) return t;
        return null;
    }

    static bool Usable(Type t, Type baseType) { return !t.IsAbstract && !t.IsGenericTypeDefinition && baseType.IsAssignableFrom(t); }

    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    // a ScriptableObject asset as Unity loads one: fields set first, then Awake and OnEnable
    static Object NewAsset(Type t, string name, int depth, Action<Object> setup = null)
    {
        if (t == null) return null;
        var so = (ScriptableObject)Activator.CreateInstance(t, true);
        so.name = name;
        setup?.Invoke(so);
        if (so is BodyPartsContainer)
            foreach (var part in new[] { "hairstyles", "heads", "torsos", "legs" }) Set(so, part, new[] { BodyPart(part) });
        Fill(so, null, depth);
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
        if (shared.TryGetValue(t, out var o)) return (Component)o;
        var go = EngineHost.CreatePrefab(name ?? t.Name);
        if (t.Namespace == "Parkitect.UI" || Regex.IsMatch(t.Name, "^UI|Window$|Entry$|Panel$"))
            foreach (var ui in new[] { typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Image) }) go.AddComponent(ui);
        var c = t == typeof(Transform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
        shared[t] = c;
        Fill(c, go, 1);
        return c;
    }

    // Unity's serialized defaults for a script's fields the prefab leaves unset: empty strings, arrays and lists, serializable
    // classes, placeholder art; object references as the prefab would hold them (prefabs for *GO fields and assets, children otherwise)
    public static void Fill(object target, GameObject owner, int depth)
    {
        if (target is MonoBehaviour script) AddLookedUp(script.gameObject, script.GetType());
        for (var t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || (f.IsPublic ? f.IsNotSerialized : !f.IsDefined(typeof(SerializeField), false))) continue;
                if (f.FieldType.IsValueType || f.GetValue(target) != null) continue;
                object v = Value(f.FieldType, f.Name, owner, depth);
                if (v != null) f.SetValue(target, v);
            }
    }

    static object Value(Type ft, string field, GameObject owner, int depth)
    {
        if (ft == typeof(string)) return "";
        if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
        if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
        bool prefabRef = owner == null || Regex.IsMatch(field, "(GO|Go|Prefab|prefab)$");
        if (typeof(Component).IsAssignableFrom(ft))
        {
            if (ft.IsAbstract || depth > MaxDepth) return null;
            if (prefabRef) return Prefab(ft);
            if (typeof(SerializedMonoBehaviour).IsAssignableFrom(ft)) return null;
            var root = owner.transform.root.gameObject;
            var have = root.GetComponentsInChildren(ft, true);
            if (have.Length > 0) return have[0];
            var child = Child(owner, field, typeof(RectTransform).IsAssignableFrom(ft) || ft.Namespace == "UnityEngine.UI");
            if (ft == typeof(Transform) || ft == typeof(RectTransform)) return child.transform;
            var c = child.AddComponent(ft);
            Fill(c, child, depth + 1);
            return c;
        }
        if (ft == typeof(GameObject))
        {
            if (depth > MaxDepth) return null;
            if (!prefabRef) return Child(owner, field, false);
            var script = Regex.Replace(field, "(GO|Go|Prefab|prefab)$", "");
            if (script.Length > 0 && types.TryGetValue(char.ToUpper(script[0]) + script.Substring(1), out var st) && Usable(st, typeof(Component)))
                return Prefab(st).gameObject;
            if (!blanks.TryGetValue(field, out var blank))
            {
                blanks[field] = blank = EngineHost.CreatePrefab(field, typeof(MeshFilter), typeof(MeshRenderer)); // a model: blank mesh
                blank.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            }
            return blank;
        }
        if (typeof(ScriptableObject).IsAssignableFrom(ft))
        {
            if (ft.IsAbstract || depth > MaxDepth) return null;
            if (!shared.TryGetValue(ft, out var so)) shared[ft] = so = NewAsset(ft, ft.Name, depth + 1);
            return so;
        }
        if (typeof(Object).IsAssignableFrom(ft)) return Placeholder(ft, field);
        if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && depth <= MaxDepth
            && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(IEnumerable).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
        {
            var o = Activator.CreateInstance(ft);
            Fill(o, owner, depth + 1);
            return o;
        }
        return null;
    }

    // the components a script fetches from its own GameObject with GetComponent<T>(), which its prefab holds beside it
    static void AddLookedUp(GameObject go, Type script)
    {
        if (!lookedUp.TryGetValue(script, out var list))
        {
            lookedUp[script] = list = new List<Type>();
            for (var t = script; t != null && t.Assembly == game; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var il = m.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 0; il != null && i + 4 < il.Length; i++)
                    {
                        if (il[i] != 0x28 && il[i] != 0x6F) continue;
                        MethodBase called;
                        try { called = t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1)); } catch (Exception) { continue; }
                        bool onOwn = i >= 1 && il[i - 1] == 0x02 || i >= 6 && il[i - 6] == 0x02 && il[i - 5] == 0x28; // this.GetComponent, this.gameObject.GetComponent
                        if (onOwn && called is MethodInfo mi && mi.IsGenericMethod && mi.Name == "GetComponent" && mi.DeclaringType.Assembly == typeof(Object).Assembly)
                        {
                            var c = mi.GetGenericArguments()[0];
                            if (c == typeof(Renderer)) c = typeof(MeshRenderer); else if (c == typeof(Collider)) c = typeof(BoxCollider);
                            if (typeof(Component).IsAssignableFrom(c) && c.Assembly == typeof(Object).Assembly && !c.IsAbstract && !list.Contains(c)) list.Add(c);
                        }
                    }
                }
        }
        foreach (var c in list) if (go.GetComponent(c) == null) go.AddComponent(c);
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
        if (o != null) o.name = name;
        return o;
    }
}
