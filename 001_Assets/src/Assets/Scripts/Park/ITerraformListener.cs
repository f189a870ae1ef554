// Told by Park.triggerTerraformListeners when the terrain below or around it changed height.
public interface ITerraformListener
{
    void onTerraformed();
}
