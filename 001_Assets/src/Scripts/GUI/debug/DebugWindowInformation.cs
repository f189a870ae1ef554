/*
 * Debug window that stacks the debug panels of the game controller, batcher, scenery visibility,
 * pathfinding scheduler, park and weather controller, in that order, with 20-pixel gaps between
 * them.
 */
using UnityEngine;

public class DebugInformation : DebugWindow
{
    protected override void drawUI()
    {
        GameController.Instance.drawDebugUI();
        GUILayout.Space(20);
        RuntimeBatcher.Instance.drawDebugUI();
        GUILayout.Space(20);
        SceneryVisibility.Instance.drawDebugUI();
        GUILayout.Space(20);
        PathfindingScheduler.Instance.drawDebugUI();
        GUILayout.Space(20);
        GameController.Instance.park.drawDebugUI();
        GUILayout.Space(20);
        GameController.Instance.park.weatherController.drawDebugUI();
    }

    public override string getName()
    {
        return "Debug Information";
    }
}
