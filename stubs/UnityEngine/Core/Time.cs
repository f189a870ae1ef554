// Stand-in for the Unity engine (UnityEngine): Time, advanced by EngineHost.Step (simulated clock).
namespace UnityEngine
{
    public static class Time
    {
        internal static float scaledTime, delta, maxDelta = 1f / 3f;
        internal static bool inFixed;
        public static float time { get { return inFixed ? fixedTime : scaledTime; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Returns the simulated unscaled clock in this stub, unlike Unity, where it reads real
        /// wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            delta = System.Math.Min(dt, maxDelta) * timeScale;
            scaledTime += delta;
        }
    }
}
