// Stand-in for the Unity engine (UnityEngine): Application paths, Debug logging, PlayerPrefs, SystemInfo, QualitySettings, Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "UnityStandIn");
        static string _dataPath, _streamingAssetsPath, _persistentDataPath, _temporaryCachePath;
        public static string dataPath { get { return _dataPath ?? Path.Combine(root, "Data"); } set { _dataPath = value; } }
        public static string streamingAssetsPath { get { return _streamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets"); } set { _streamingAssetsPath = value; } }
        public static string persistentDataPath { get { return _persistentDataPath ?? Path.Combine(root, "Persistent"); } set { _persistentDataPath = value; } }
        public static string temporaryCachePath { get { return _temporaryCachePath ?? Path.Combine(root, "Cache"); } set { _temporaryCachePath = value; } }
        public static bool isEditor { get { return false; } }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Does nothing in this stub. Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void Log(LogType type, string message, string stackTrace)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            LogCallback main = logMessageReceived, threaded = logMessageReceivedThreaded;
            if (main == null && threaded == null) return;
            if (stackTrace == null) stackTrace = new System.Diagnostics.StackTrace(2, true).ToString();
            main?.Invoke(message, stackTrace, type);
            threaded?.Invoke(message, stackTrace, type);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(LogType.Log, Text(message), null); }
        public static void LogWarning(object message) { Application.Log(LogType.Warning, Text(message), null); }
        public static void LogError(object message) { Application.Log(LogType.Error, Text(message), null); }
        public static void LogException(Exception exception) { Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
        public static void Assert(bool condition) { if (!condition) Application.Log(LogType.Assert, "Assertion failed", null); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, int> Ints()
        {
            if (ints != null) return ints;
            ints = new Dictionary<string, int>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.LastIndexOf('\t'), v;
                    if (tab > 0 && int.TryParse(line.Substring(tab + 1), out v)) ints[line.Substring(0, tab)] = v;
                }
            return ints;
        }

        public static int GetInt(string key, int defaultValue = 0) { int v; return Ints().TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Writes the file on every call. Unity keeps changes in memory until Save is called or the
        /// application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Ints()[key] = value; Save(); }
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Ints()) lines.Add(kv.Key + "\t" + kv.Value);
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
    }

    public static class QualitySettings
    {
        static int level = 5;
        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static float shadowDistance { get; set; } = 150f;
        public static int antiAliasing { get; set; }
        public static float lodBias { get; set; } = 2f;
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>
        /// A host hook with no Unity counterpart. Load finds only assets given here, where Unity
        /// loads from Resources folders in the build.
        /// </summary>
        public static void Register(string path, Object asset) { assets[path] = asset; }
        public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); var op = new AsyncOperation(); op.Complete(); return op; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
