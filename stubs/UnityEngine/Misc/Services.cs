// Stand-in for the Unity engine (UnityEngine): WWW (reads file:// URLs; other URLs are not fetched and report an
// error), Analytics (events are recorded here and sent nowhere) and the Profiler's sample markers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; }
        public byte[] bytes { get; } = new byte[0];
        public string error { get; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return false; } }

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { error = "Cannot connect to destination host (no network here): " + url; return; }
            try { bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7))); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) { error = e.Message; }
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        // What the game reported, in order (host-facing read-back).
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> recordedEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            recordedEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData == null ? null : new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
