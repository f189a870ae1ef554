/// <summary>
/// Behaviours implementing this get told when their person steps onto a new block, even while not active.
/// </summary>
public interface OnReachNewBlockListener
{
    bool enforceTriggerOnReachNewBlock(Person person);

    void onReachNewBlock(Person person);
}
