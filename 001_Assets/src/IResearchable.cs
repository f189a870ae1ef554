/// <summary>
/// Gives research code a category, a reference name and a name.
/// </summary>
public interface IResearchable
{
    ResearchCategoryType getResearchCategory();

    string getResearchReferenceName();

    string getResearchName();
}
