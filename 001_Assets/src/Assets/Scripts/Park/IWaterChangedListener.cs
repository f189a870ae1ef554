// Told by Park.triggerWaterChangedListeners when the water level of a tile it stands on changed.
public interface IWaterChangedListener
{
    void onWaterChanged();
}
