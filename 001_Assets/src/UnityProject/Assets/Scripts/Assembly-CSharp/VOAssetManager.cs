/// <summary>
/// Holds arrays of voice-over containers for male and female characters in one ScriptableSingleton
/// asset.
/// </summary>
public class VOAssetManager : ScriptableSingleton<VOAssetManager> {
    public VOContainer[] maleVOs;
    public VOContainer[] femaleVOs;
}
