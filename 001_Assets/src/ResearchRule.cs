/// <summary>
/// Saved per-name flags: whether research may unlock it, and whether it is unlocked.
/// </summary>
public class ResearchRule: SerializedRawObject
{
    [Serialized]
    public bool canUnlock;
    [Serialized]
    public bool isUnlocked;

    [Serialized]
    public string name;
}
