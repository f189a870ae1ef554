/// <summary>
/// Singleton of debug settings; NonSerialized keeps these fields out of Unity serialization, so
/// they are not saved with the asset.
/// </summary>
public class DebugPreferences : ScriptableSingleton<DebugPreferences>
{
    [System.NonSerialized]
    public string lastOpenedSaveLocation;
    [System.NonSerialized]
    public bool reopenLastSaveOnEnteringPlaymode;
    [System.NonSerialized]
    public bool drawDebugUI;
    [System.NonSerialized]
    public bool enableSteamIntegration = true;
    [System.NonSerialized]
    public bool scaleUI = true;
}
