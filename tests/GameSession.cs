using System;
using UnityEngine;

// The game as the start runs it (GameHost: paths, assets, scenes), started once for all tests: GameLoader, title
// screen, then the park of "Sandbox small.scenario". The engine is global, so the tests run one after another.
public static class GameSession
{
    static bool started;

    // the park of the running game (a loaded savegame replaces it)
    public static Park Park
    {
        get
        {
            if (started) return GameController.Instance.park;
            started = true;
            UnityEngine.Random.InitState(1); // the same game every run: guests' choices follow the engine's random numbers
            GameHost.SetPaths(null);
            GameHost.LoadAssets();
            GameHost.RegisterScenes();
            bool clicked = false;
            GameHost.Run(3000, frame =>
            {
                if (!clicked && GameHost.TitleShown) { clicked = true; Loader.Instance.load(GameController.GameMode.NORMAL); }
                return GameHost.LoadedPark == null;
            });
            return GameHost.LoadedPark ?? throw new InvalidOperationException("the park did not load");
        }
    }

    // runs frames as the host does; `until` stops early once it holds
    public static int Frames(int count, Func<bool> until = null)
    {
        for (int i = 0; i < count; i++)
        {
            if (until != null && until()) return i;
            EngineHost.Step(GameHost.FrameTime);
        }
        return count;
    }
}
