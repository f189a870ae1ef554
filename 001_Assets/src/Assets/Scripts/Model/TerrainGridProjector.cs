/// <summary>
/// Grid projector that is also active while the settings switch it on, in addition to the builder
/// flag and the current-use flag.
/// </summary>
public class TerrainGridProjector : TerrainGridBuilderProjector {
    protected bool enabledFromSettings;

    public void setEnabledFromSettings(bool enabledFromSettings) {
        this.enabledFromSettings = enabledFromSettings;
        updateEnabledState();
    }

    protected override bool isEnabled() {
        return enabledFromSettings || base.isEnabled();
    }
}
