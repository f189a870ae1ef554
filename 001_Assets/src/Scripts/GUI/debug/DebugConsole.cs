/*
 * Captures Unity log messages while the component is enabled and shows the newest ones in a
 * scrollable text area on the left third of the screen. The lazily created singleton lives on its
 * own persistent GameObject. toggleVisibility enables or disables the component, which subscribes
 * or unsubscribes the log handler, so messages logged while it is hidden are not captured.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class DebugConsole : MonoBehaviour
{
    private static DebugConsole __instance;

    /// <summary>
    /// Cap on queued entries; a stack trace counts as one entry however many lines it spans.
    /// </summary>
    const int maxLines = 100;

    /// <summary>
    /// Singleton access
    /// </summary>
    public static DebugConsole Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject gameObject = new GameObject("DebugConsole");
                __instance = gameObject.AddComponent<DebugConsole>();
                DontDestroyOnLoad(__instance);
            }
            return __instance;
        }
    }

    private bool isVisible;
    private Queue<string> logQueue = new Queue<string>();
    private Vector2 scrollPosition;
    private string logText = string.Empty;

    public void toggleVisibility()
    {
        isVisible = !isVisible;
        enabled = isVisible;
    }

    void OnEnable()
    {
        Application.logMessageReceivedThreaded += handleLogMessage;
    }

    void OnDisable()
    {
        Application.logMessageReceivedThreaded -= handleLogMessage;
    }

    void handleLogMessage(string logString, string stackTrace, LogType type)
    {
        // Example: a warning adds two entries, the tagged message and then its stack trace.
        logQueue.Enqueue("[" + type + "]: " + logString);

        if (type != LogType.Log)
        {
            logQueue.Enqueue(stackTrace);
        }

        while (logQueue.Count > maxLines)
        {
            logQueue.Dequeue();
        }

        // The joined text is rebuilt once per message, so OnGUI only reads a ready string.
        StringBuilder builder = new StringBuilder();
        foreach (string line in logQueue)
        {
            builder.AppendLine(line);
        }
        logText = builder.ToString();
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width / 3, Screen.height));
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        GUILayout.TextArea(logText);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
