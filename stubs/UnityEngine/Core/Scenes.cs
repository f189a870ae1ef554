// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes built by host-registered code, loaded at frame start.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.Data data { get { SceneManager.all.TryGetValue(handle, out var d); return d; } }
        public string name { get { return data?.name; } }
        public int buildIndex { get { return data?.buildIndex ?? -1; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
        /// <summary>
        /// Root objects are listed even when the scene is not loaded, whereas Unity throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public void GetRootGameObjects(List<GameObject> roots)
        {
            roots.Clear();
            foreach (var go in GameObject.Snapshot())
                if (go && !go.asset && go.transform.parentValue == null && go.sceneHandle == handle) roots.Add(go);
            roots.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID())); // hierarchy order: as created
        }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public bool Equals(Scene o) { return handle == o.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal sealed class Data { public int handle; public string name; public int buildIndex; public bool loaded; }
        internal static readonly Dictionary<int, Data> all = new Dictionary<int, Data>();
        static readonly List<Data> loaded = new List<Data>();
        static readonly List<KeyValuePair<string, Action<Scene>>> registered = new List<KeyValuePair<string, Action<Scene>>>();
        static readonly List<AsyncOperation> queue = new List<AsyncOperation>();
        internal const int DontDestroyHandle = 1;
        static int nextHandle = 2, activeHandle, buildingHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static void RegisterScene(string name, Action<Scene> build) { registered.Add(new KeyValuePair<string, Action<Scene>>(name, build)); }

        internal static int TargetHandle
        {
            get
            {
                if (buildingHandle != 0) return buildingHandle;
                if (activeHandle == 0) { var d = NewScene("Untitled", -1); d.loaded = true; activeHandle = d.handle; }
                return activeHandle;
            }
        }
        static Data NewScene(string name, int buildIndex)
        {
            if (!all.ContainsKey(DontDestroyHandle)) all[DontDestroyHandle] = new Data { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            var d = new Data { handle = nextHandle++, name = name, buildIndex = buildIndex };
            all[d.handle] = d; loaded.Add(d);
            return d;
        }
        public static Scene GetActiveScene() { if (activeHandle == 0 && buildingHandle == 0) _ = TargetHandle; return new Scene(activeHandle); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == DontDestroyHandle) return false;
            var old = new Scene(activeHandle);
            activeHandle = scene.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) { var d = loaded.Find(s => s.name == name); return new Scene(d?.handle ?? 0); }
        public static Scene GetSceneByBuildIndex(int index) { var d = loaded.Find(s => s.buildIndex == index); return new Scene(d?.handle ?? 0); }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(registered.FindIndex(r => r.Key == sceneName), mode, sceneName); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(sceneBuildIndex, mode, "#" + sceneBuildIndex); }
        static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode, string label)
        {
            if (index < 0 || index >= registered.Count) { Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been registered."); return null; }
            var op = new AsyncOperation();
            op.run = () => Load(index, mode);
            queue.Add(op);
            return op;
        }

        /// <summary>
        /// The last loaded scene can be unloaded here, and the active handle then drops to zero,
        /// whereas Unity refuses to unload the last loaded scene.
        /// </summary>
        public static bool UnloadScene(int sceneBuildIndex) { return Unload(GetSceneByBuildIndex(sceneBuildIndex)); }

        internal static void ProcessQueue()
        {
            while (queue.Count > 0)
            {
                var op = queue[0];
                if (!op.allowSceneActivation) { op.progress = 0.9f; return; }
                queue.RemoveAt(0);
                op.run();
                op.Complete();
            }
        }

        static bool Unload(Scene scene)
        {
            var d = loaded.Find(s => s.handle == scene.handle);
            if (d == null) return false;
            foreach (var go in scene.GetRootGameObjects()) EngineHost.DestroyNow(go);
            d.loaded = false;
            loaded.Remove(d);
            if (activeHandle == d.handle)
            {
                activeHandle = loaded.Count > 0 ? loaded[0].handle : 0;
                if (activeHandle != 0) activeSceneChanged?.Invoke(scene, new Scene(activeHandle));
            }
            sceneUnloaded?.Invoke(scene);
            return true;
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var old = new Scene(activeHandle);
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) { if (activeHandle == s.handle) activeHandle = 0; Unload(new Scene(s.handle)); }
            var d = NewScene(registered[index].Key, index);
            var scene = new Scene(d.handle);
            if (activeHandle == 0) activeHandle = d.handle;
            int prevBuilding = buildingHandle;
            buildingHandle = d.handle;
            EngineHost.suppress++;
            try { registered[index].Value(scene); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineHost.suppress--; buildingHandle = prevBuilding; }
            d.loaded = true;
            foreach (var go in scene.GetRootGameObjects()) EngineHost.ActivateTree(go);
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single && old != scene) activeSceneChanged?.Invoke(old, scene);
        }
    }
}
