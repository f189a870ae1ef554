/// <summary>
/// Draws a debug window whose Load button reloads a fixed savegame: savegame.scenario in
/// scenario-editor mode while the editor is active, otherwise savegame.txt in normal mode.
/// </summary>
public class LoadMenu : DebugWindow
{
    protected override void drawUI()
    {
        if (!UnityEngine.GUILayout.Button("Load!", new UnityEngine.GUILayoutOption[0]))
            return;
        GameController.GameMode loadGameMode = this.gameController.isInScenarioEditor ? GameController.GameMode.SCENARIO_EDITOR : GameController.GameMode.NORMAL;
        Loader.Instance.loadSavegame(this.gameController.isInScenarioEditor ? "savegame.scenario" : "savegame.txt", loadGameMode, true);
    }

    public override string getName()
    {
        return "Load";
    }
}
