// Stand-in for the Unity engine (UnityEngine): WWW (reads file:// URLs; other URLs are not fetched and report an
// error), Analytics (events are sent nowhere) and the Profiling namespace the game names.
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
        /// <summary>
        /// Nothing to release here. Unity's Dispose aborts a running download and frees its native
        /// data.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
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
