/*
 * Runs the game headless from the command line in one of three modes and turns the outcome into an
 * exit code. Main picks the mode and one free argument, prepares GameHost (paths, assets, scenes)
 * and hooks Application.logMessageReceived to count errors, exceptions and failed asserts and to
 * print each exception's stack trace. RunGame and MakeScenario drive GameHost.Run with a per-frame
 * callback that clicks through the title screen once and then watches GameHost.LoadedPark. Both
 * settle their result from the error count before EngineHost.Quit and return 0 only on a clean
 * success.
 */
using System;
using System.IO;
using IOPath = System.IO.Path;
using UnityEngine;

// The start: `start [game] [FRAMES] [--user DIR]` runs the game from the GameLoader to the loaded park for FRAMES frames;
// `start make-scenario [PATH] [--user DIR]` makes the small park in the scenario editor and saves it; `start tat` runs the Tat example.
public static class Program
{
    public static int Main(string[] args)
    {
        // A first argument counts as the mode only if it is neither a flag nor an integer, so
        // `start 600` and `start --user d` both run the game.
        string mode = args.Length > 0 && !args[0].StartsWith("-") && !int.TryParse(args[0], out _) ? args[0] : "game";
        if (mode == "tat") { TatExample.Run(Console.WriteLine); return 0; }
        string user = null, arg = null;
        // The loop skips args[0] only when it named the mode: `start game 600` starts at 1 and
        // takes 600, while `start 600` starts at 0 and takes the same 600.
        for (int i = mode == "game" && (args.Length == 0 || args[0] != "game") ? 0 : 1; i < args.Length; i++)
            if (args[i] == "--user" && i + 1 < args.Length) user = args[++i]; else arg = args[i];
        if (mode != "game" && mode != "make-scenario")
        {
            Console.WriteLine("usage: start [game] [FRAMES] [--user DIR] | make-scenario [PATH] [--user DIR] | tat");
            return 1;
        }
        GameHost.SetPaths(user);
        GameHost.LoadAssets();
        GameHost.RegisterScenes();
        int errors = 0;
        // The handler captures Main's local, and the run methods take it by ref, so their final
        // read sees every error counted during the run.
        Application.logMessageReceived += (m, s, t) =>
        {
            if (t == LogType.Exception || t == LogType.Error || t == LogType.Assert) errors++;
            if (t == LogType.Exception) Console.WriteLine(s);
        };
        return mode == "game" ? RunGame(arg == null ? 3600 : int.Parse(arg), ref errors) : MakeScenario(arg, ref errors);
    }

    static int RunGame(int frames, ref int errors)
    {
        bool clicked = false;
        int ran = GameHost.Run(frames, frame =>
        {
            // The clicked flag makes the load request happen once, on the first frame the title
            // screen is shown.
            if (!clicked && GameHost.TitleShown) { clicked = true; Loader.Instance.load(GameController.GameMode.NORMAL); }
            var park = GameHost.LoadedPark;
            if (frame % 600 == 0)
                Console.WriteLine("[start] frame " + frame + (park == null ? ": no park yet" : ": park '" + park.parkName + "', " + park.getGuestCount() + " guests, " + park.getPeople().Count + " people"));
            return true;
        });
        var loaded = GameHost.LoadedPark;
        Console.WriteLine("[start] ran " + ran + " frames; " + (loaded == null ? "no park loaded" : "park '" + loaded.parkName + "' with " + loaded.getGuestCount() + " guests") + "; " + errors + " errors");
        int result = loaded != null && errors == 0 ? 0 : 1; // decided before quitting: a destroyed park compares equal to null
        EngineHost.Quit();
        return result;
    }

    static int MakeScenario(string path, ref int errors)
    {
        path = IOPath.GetFullPath(path ?? IOPath.Combine(Application.streamingAssetsPath, "Scenarios", "Sandbox small.scenario"));
        Directory.CreateDirectory(IOPath.GetDirectoryName(path));
        bool clicked = false, saved = false;
        int builtAt = -1;
        GameHost.Run(3000, frame =>
        {
            if (!clicked && GameHost.TitleShown) { clicked = true; UnityEngine.Object.FindObjectOfType<AlphaSplash>().clickNewScenario(); }
            var park = GameHost.LoadedPark;
            if (park == null || !GameController.Instance.isInScenarioEditor) return true;
            if (builtAt < 0) { if (ScenarioMaker.Resize()) { ScenarioMaker.Build(park); builtAt = frame; } }
            else if (frame > builtAt + 30) { GameController.Instance.saveGame(path); saved = true; return false; }
            return true;
        });
        Console.WriteLine("[start] " + (saved ? "saved " + path : "no scenario saved") + "; " + errors + " errors");
        int result = saved && errors == 0 ? 0 : 1;
        EngineHost.Quit();
        return result;
    }
}
