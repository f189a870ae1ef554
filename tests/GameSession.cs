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

    // the player's mouse: the camera looks down on a point of the land and the mouse points at it
    public static void MouseOver(float x, float z)
    {
        var world = new Vector3(x, GameSession.Park.getTerrain(new Vector3(x, 0, z)).getHighestHeight(), z);
        var cam = Camera.main.transform;
        cam.position = world + new Vector3(0, 12, -8);
        cam.LookAt(world);
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
    }

    public static void Click(float x, float z)
    {
        MouseOver(x, z); GameSession.Frames(3);
        Input.SetMouseButton(0, true); GameSession.Frames(1);
        Input.SetMouseButton(0, false); GameSession.Frames(2);
    }

    public static void Drag(int x0, int z0, int x1, int z1)
    {
        MouseOver(x0 + 0.5f, z0 + 0.5f); GameSession.Frames(2);
        Input.SetMouseButton(0, true); GameSession.Frames(1);
        MouseOver(x1 + 0.5f, z1 + 0.5f); GameSession.Frames(2);
        Input.SetMouseButton(0, false); GameSession.Frames(2);
    }
}
