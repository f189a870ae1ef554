// A tool that takes over the mouse (builders, pickers, terrain tools). GameController keeps a stack of them; only the
// top one is enabled, and its disallowed features tell the rest of the game what the mouse may not do meanwhile.
public interface IMouseTool
{
    void onMouseToolEnable();

    void onMouseToolDisable();

    void onMouseToolRemove();

    GameController.GameFeature getDisallowedFeatures();
}
