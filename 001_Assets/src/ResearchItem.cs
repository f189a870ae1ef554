/// <summary>
/// Immutable record pairing a research category with a display name and the reference name used as
/// its lookup key.
/// </summary>
public class ResearchItem
{
    public ResearchCategoryType category { get; private set; }
    public string name { get; private set; }
    public string referenceName { get; private set; }

    public ResearchItem(ResearchCategoryType category, string name, string referenceName)
    {
        this.category = category;
        this.name = name;
        this.referenceName = referenceName;
    }
}
