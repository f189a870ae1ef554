/// <summary>
/// Holds one research category's type, name, duration, unlock message and stage strings. Only the
/// constructor sets them, and the stages array is kept as passed rather than copied.
/// </summary>
public class ResearchCategory
{
    public ResearchCategoryType categoryType { get; private set; }
    public string name { get; private set; }
    public int duration { get; private set; }
    public string unlockMessage { get; private set; }
    public string[] stages { get; private set; }

    public ResearchCategory(ResearchCategoryType categoryType, string name, int duration, string unlockMessage, string[] stages)
    {
        this.categoryType = categoryType;
        this.name = name;
        this.duration = duration;
        this.unlockMessage = unlockMessage;
        this.stages = stages;
    }
}
