// Stand-in for the Unity engine (UnityEngine): Screen, Resolution, Display and Cursor with host-set values.
namespace UnityEngine
{
    public static class Screen
    {
        static Resolution[] _resolutions;
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static float dpi { get; set; } = 96f;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return _resolutions ?? new[] { currentResolution }; } set { _resolutions = value; } }
        /// <summary>
        /// Width and height change at once here. Unity applies the new resolution only after the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public class Display
    {
        public static Display[] displays = { new Display(1920, 1080) };
        public Display(int systemWidth, int systemHeight) { this.systemWidth = systemWidth; this.systemHeight = systemHeight; }
        public int systemWidth { get; }
        public int systemHeight { get; }
    }

    public static class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; Cursor.hotspot = hotspot; }
        public static CursorLockMode lockState { get; set; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public enum CursorMode { Auto, ForceSoftware }
}
