/// <summary>
/// Adapts a statistic to IResearchable so getItems can list it. The reference name and display name
/// come from the constructor, and the category is always STATISTICS.
/// </summary>
public class ResearchableStatistic : IResearchable
{
    private readonly string referenceName;
    private readonly string name;

    public ResearchableStatistic(string referenceName, string name)
    {
        this.referenceName = referenceName;
        this.name = name;
    }

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.STATISTICS;
    }

    public string getResearchReferenceName()
    {
        return this.referenceName;
    }

    public string getResearchName()
    {
        return this.name;
    }
}
