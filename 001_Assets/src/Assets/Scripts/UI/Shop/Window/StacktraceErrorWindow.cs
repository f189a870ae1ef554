/*
 * Shows an error window whose main text is the error message and whose text field holds a longer
 * report. The report covers the stack trace, optional extra info, the message, operating system,
 * game version, scenario-editor flag and each mod with its enabled state. launch spawns the window
 * and calls initialize, which also copies the report to the system clipboard and logs it as an
 * error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class StacktraceErrorWindow : ErrorWindow
    {
        [SerializeField]
        protected InputField stacktraceInputComponent;

        /// <summary>
        /// Replaces the report field with the given text, without the details that initialize
        /// appends.
        /// </summary>
        public void setStacktraceText(string stacktraceText)
        {
            stacktraceInputComponent.text = stacktraceText;
        }

        public void initialize(string text, string stacktraceText, string additionalInfo = null)
        {
            // Null or empty extra info adds no section.
            if (!string.IsNullOrEmpty(additionalInfo))
                stacktraceText += System.Environment.NewLine + System.Environment.NewLine +
                                  "Additional Info:" +
                                  System.Environment.NewLine + additionalInfo;
            
            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Error Message: " + text;
            
            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Operating System: "
                              + SystemInfo.operatingSystem;
            stacktraceText += System.Environment.NewLine + "Game Version: Alpha 10";
            
            // The scenario-editor line is left out when no GameController instance exists.
            if (GameController.Instance != null)
                stacktraceText += System.Environment.NewLine + "Scenario Editor: " + GameController.Instance.isInScenarioEditor;

            stacktraceText += System.Environment.NewLine + System.Environment.NewLine + "Mods:";
            // Each mod adds a line with its name, its identifier in brackets, and whether it is
            // enabled or disabled; disabled mods are listed too.
            foreach (ModManager.ModEntry entry in ModManager.Instance.getModEntries())
            {
                stacktraceText += System.Environment.NewLine + 
                                  entry.mod.Name + " (" + entry.mod.Identifier + "), " +
                                  ( entry.isEnabled ? "enabled" : "disabled");
            }
            
            // The visible message tells the user about the clipboard copy made below.
            this.textComponent.text = text + System.Environment.NewLine +
                                      I18N.GetString("The error message has been copied to your clipboard.");
            
            this.stacktraceInputComponent.text = stacktraceText;

            // Copies the full report, not just the message.
            GUIUtility.systemCopyBuffer = stacktraceText;

            Debug.LogError(text + System.Environment.NewLine + stacktraceText);
        }

        public static StacktraceErrorWindow launch(string text, string stacktraceText, string additionalInfo = null)
        {
            StacktraceErrorWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<StacktraceErrorWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.stacktraceErrorWindowGO,
                null
            );
            window.initialize(text, stacktraceText, additionalInfo);

            return window;
        }
    }
}
