/// <summary>
/// Inventory items that keep working every frame while the person carries them.
/// </summary>
public interface ITickedWhileIdleItem
{
    void tick(Person person);
}
