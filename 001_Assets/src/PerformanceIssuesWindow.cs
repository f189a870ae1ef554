/*
 * Error window for performance problems. launch spawns it from the UI asset manager's prefab
 * through UIWindowsController, fills in the message and stack trace, and sets a localized title.
 */
using UnityEngine;
using UnityEngine.UI;

public class PerformanceIssuesWindow : Parkitect.UI.StacktraceErrorWindow
{
    public Toggle hideErrorSessionToggle;

    public static PerformanceIssuesWindow launch(string text, string stacktraceText)
    {
        var window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<PerformanceIssuesWindow>(ScriptableSingleton<UIAssetManager>.Instance.performanceIssuesWindowGO, null);
        window.initialize(text, stacktraceText, null);
        window.windowFrame.setTitle(I18N.GetString("Performance Issues"));

        return window;
    }
}
