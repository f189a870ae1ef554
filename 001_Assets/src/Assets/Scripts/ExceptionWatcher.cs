/*
 * Counts logged errors and exceptions per distinct message plus stack trace, and opens a window
 * about one once it recurs more than fifty times. start hooks onError to Unity's log callback and
 * stop unhooks it. onError hashes and counts each error, stores the chosen one in the last* fields
 * and calls showErrorWindow. That method blames mods whose assembly defines the class at the top
 * of the stack trace, or launches a generic window. Closing the window clears the open flag and
 * may mark that hash hidden while this instance lives.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parkitect.UI;
using UnityEngine;

/** Displays performance issues window in case of error in log */
public class ExceptionWatcher : MonoBehaviour {

    /// <summary>
    /// Created lazily from the AssetManager prefab and kept across scene loads, so counts and
    /// hidden hashes survive scene changes.
    /// </summary>
    private static ExceptionWatcher __instance;
    /// <summary>
    /// Keyed by hex hash; reset to 0 after a window opens, so a further 51 occurrences are needed
    /// to show it again.
    /// </summary>
    private readonly Dictionary<string, int> errorCounts = new Dictionary<string, int>();
    /// <summary>
    /// Hashes the user chose to hide; only true values are ever added.
    /// </summary>
    private readonly Dictionary<string, bool> hiddenErrors = new Dictionary<string, bool>();

    /// <summary>
    /// Snapshot of the error being shown; it must be set before showErrorWindow, which reads it, as
    /// does the close handler.
    /// </summary>
    private string lastHash;
    private string lastError;
    private string lastStacktrace;
    /// <summary>
    /// While true, errors are still counted but no second window opens.
    /// </summary>
    private bool showingErrorWindow;
    private PerformanceIssuesWindow activeWindow;

    public static ExceptionWatcher Instance
    {
        get
        {
            if (__instance == null) {
                __instance = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.exceptionWatcher);
                DontDestroyOnLoad(__instance.gameObject);
            }

            return __instance;
        }
    }

    /// <summary>
    /// Nothing is counted until this runs; calling it twice adds the handler twice, so each error
    /// counts double.
    /// </summary>
    public void start()
    {
        Application.logMessageReceived += this.onError;
    }

    public void stop()
    {
        Application.logMessageReceived -= this.onError;
    }

    private void showErrorWindow()
    {
        string classname = extractFullClassnameFromStacktrace(lastStacktrace);
        // Scans every type in each mod's assembly for an exact full-name match; Distinct drops
        // repeated entries.
        List<ModManager.ModEntry> possibleCulp =
            ModManager.Instance.getModEntries()
                .Where(e => e.mod.GetType().Assembly.GetTypes().Any(t => t.FullName == classname)).Distinct().ToList();

        activeWindow = possibleCulp.Any() ? showModErrorWindow(possibleCulp) : showNonModErrorWindow();

        // This handler is the only place showingErrorWindow is reset; without it no later window
        // would open.
        activeWindow.windowFrame.onClose += onErrorWindowClose;
    }

    private PerformanceIssuesWindow showModErrorWindow(List<ModManager.ModEntry> mods)
    {
        StringBuilder modsNames = new StringBuilder();

        foreach (ModManager.ModEntry initMod in mods)
        {
            // One line per suspected mod, formatted as "Name (Identifier)".
            modsNames.AppendLine(initMod.mod.Name + " (" + initMod.mod.Identifier + ")");
        }

        return PerformanceIssuesWindow.launch(I18N.GetString("We've noticed performance issues that may be caused by mods."
                                                        + Environment.NewLine
                                    + "Please contact the <b>mod's author</b>."
                                                        + Environment.NewLine + Environment.NewLine
                                     + "These mods seem to be broken (there might be more):"
                                                        + Environment.NewLine + "{0}", modsNames), 
                                              lastError + Environment.NewLine + lastStacktrace);
    }

    private PerformanceIssuesWindow showNonModErrorWindow()
    {
        return PerformanceIssuesWindow.launch(I18N.GetString("We've noticed performance issues."
                                                             + Environment.NewLine
                            + "Please contact us at {0} with the following error message.",
                                                             "support@game-studio.example"),
                                              lastError + Environment.NewLine + lastStacktrace);
    }

    private void onErrorWindowClose(UIWindowFrame windowFrame)
    {
        showingErrorWindow = false;

        if(activeWindow.hideErrorSessionToggle.isOn)
            hiddenErrors.Add(lastHash, true);
    }

    private string extractFullClassnameFromStacktrace(string stacktrace)
    {
        // Keeps the text before the first space and drops its last dotted part, e.g. "A.B.Run (x)"
        // gives "A.B"; an empty trace gives "", which matches no mod.
        List<string> stackEntryWithoutMethodName = stacktrace.Split(' ').First().Split('.').ToList();
        stackEntryWithoutMethodName.RemoveAt(stackEntryWithoutMethodName.Count - 1);
        return String.Join(".", stackEntryWithoutMethodName.ToArray());
    }

    private string createHashOfError(string error)
    {
        MD5 md5 = MD5.Create();
        // ASCII turns non-ASCII characters into '?', so errors differing only there share a hash.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(error);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // Each byte becomes two uppercase hex digits, giving a 32-character key.
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }

    private void onError(string error, string stackTrace, LogType type)
    {
        // Warnings, asserts and plain logs are ignored.
        if(type == LogType.Exception || type == LogType.Error)
        {
            string hash = createHashOfError(error + stackTrace);

            if(!errorCounts.ContainsKey(hash))
            {
                errorCounts.Add(hash, 0);
            }

            errorCounts[hash]++;

            // The window first triggers on the 51st occurrence of the same error.
            if(errorCounts[hash] > 50)
            {
                // True only when the user hid this hash, which suppresses the window.
                bool windowVisibleForThisHash = hiddenErrors.ContainsKey(hash) && hiddenErrors[hash];

                if(!windowVisibleForThisHash)
                {
                    if(!showingErrorWindow)
                    {
                        lastHash = hash;
                        lastError = error;
                        lastStacktrace = stackTrace;

                        showErrorWindow();
                        showingErrorWindow = true;

                        errorCounts[hash] = 0;
                    }
                }
            }
        }
    }
}
