/*
 * Draws the left-hand debug menu, which lists the DebugWindow children and keeps at most one open.
 * Awake gathers the windows once, OnGUI draws a button per window, and enableTool switches their
 * GameObjects so that only the chosen one draws and updates. The menu also saves the game and
 * writes PNG screenshots, and the O key toggles the pathfinding debugger. Both drawing and the O
 * key require DebugPreferences.drawDebugUI.
 */
using System;
using System.IO;
using UnityEngine;

public class DebugToolsMenu : MonoBehaviour
{
    private DebugWindow[] debugWindows;
    private GameController gameController;
    private DebugWindow enabledDebugWindow;
    private Vector2 scrollPosition;

    private void Awake()
    {
        this.gameController = GameController.Instance;
        // Passing true includes inactive children, which is needed because closed windows are kept
        // inactive.
        this.debugWindows = this.GetComponentsInChildren<DebugWindow>(true);
        UnityEngine.Object.Destroy(this.gameObject);
    }

    private void OnGUI()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
            return;
        // The column is 160 wide starting at x 10; DebugWindow panels start at x 180, to its
        // right.
        GUILayout.BeginArea(new Rect(10f, 30f, 160f, Screen.height));
        this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
        GUIStyle guiStyle = new GUIStyle(GUI.skin.label) { fontSize = 10 };
        if (GUILayout.Button("Save", new GUILayoutOption[0]))
            this.gameController.saveGame();
        foreach (DebugWindow debugWindow in this.debugWindows)
        {
            if (GUILayout.Button(debugWindow.getName(), new GUILayoutOption[0]))
                this.enableTool(debugWindow);
        }
        if (GUILayout.Button("Screenshot", new GUILayoutOption[0]))
            this.takeScreenshot();
        if (GUILayout.Button("Park Screenshot", new GUILayoutOption[0]))
            this.takeParkScreenshot();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Deactivates every window, then toggles. Pressing the button of the open window closes it and
    /// clears enabledDebugWindow; pressing any other button opens that window. For example,
    /// pressing Park Stats twice leaves all windows off and enabledDebugWindow null.
    /// </summary>
    public void enableTool(DebugWindow debugWindow)
    {
        foreach (DebugWindow window in this.debugWindows)
            window.gameObject.SetActive(false);
        if (this.enabledDebugWindow == debugWindow)
        {
            debugWindow.gameObject.SetActive(false);
            this.enabledDebugWindow = null;
        }
        else
        {
            debugWindow.gameObject.SetActive(true);
            this.enabledDebugWindow = debugWindow;
        }
    }

    private void takeScreenshot()
    {
        int width = 2000;
        int height = 2000;
        // Renders the main camera off screen at a fixed 2000×2000, whatever the screen size, with
        // a 24-bit depth buffer.
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        Camera.main.targetTexture = renderTexture;
        Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
        Camera.main.Render();
        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new Rect(0.0f, 0.0f, width, height), 0, 0);
        // Restores the camera target and the active render texture before destroying the render
        // texture, so the camera draws to the screen again.
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(renderTexture);
        byte[] pngData = texture2D.EncodeToPNG();
        string screenShotName = DebugToolsMenu.getScreenShotName(width, height);
        File.WriteAllBytes(screenShotName, pngData);
        Debug.Log(string.Format("Took screenshot to: {0}", screenShotName));
        // Opens the written file with the system's default handler for its path.
        Application.OpenURL(screenShotName);
    }

    private void takeParkScreenshot()
    {
        int width = 4096;
        int height = 4096;
        // A temporary camera instantiated from the asset manager's prefab takes the shot and is
        // destroyed as soon as the texture exists.
        ParkScreenshotCamera instance = UnityEngine.Object.Instantiate<ParkScreenshotCamera>(ScriptableSingleton<AssetManager>.Instance.parkScreenshotCameraGO);
        Texture2D screenshot = instance.takeScreenshot(width, height);
        UnityEngine.Object.Destroy(instance.gameObject);
        byte[] pngData = screenshot.EncodeToPNG();
        UnityEngine.Object.Destroy(screenshot);
        string screenShotName = DebugToolsMenu.getScreenShotName(width, height);
        File.WriteAllBytes(screenShotName, pngData);
        Debug.Log(string.Format("Took screenshot to: {0}", screenShotName));
        Application.OpenURL(screenShotName);
    }

    private static string getScreenShotName(int width, int height)
    {
        // Builds a path under Application.dataPath from the size and a timestamp to the second,
        // for example screen_4096x4096_<yyyy-MM-dd_HH-mm-ss>.png. Two shots of the same size
        // within one second share a name, and WriteAllBytes replaces the first.
        return string.Format("{0}/screen_{1}x{2}_{3}.png", Application.dataPath, width, height, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    private void Update()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI || !Input.GetKeyDown(KeyCode.O))
            return;
        foreach (DebugWindow debugWindow in this.debugWindows)
        {
            // Uses the first PathFindingDebugger found; because enableTool toggles, pressing O
            // again closes it.
            if (debugWindow is PathFindingDebugger)
            {
                this.enableTool(debugWindow);
                break;
            }
        }
    }
}
