/// <summary>
/// Base for goals whose target is a fraction edited in the percentage panel, such as 0.5 for 50%.
/// Only value is serialized, and no bounds are declared here.
/// </summary>
public abstract class PercentageScenarioGoal : ScenarioGoal, IEditablePercentage
{
	protected PercentageScenarioGoal( string editorName, float value ) : base(editorName)
	{
		this.value = value;
	}

	[Serialized]
	public virtual float value { get; set; }

	public override UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.percentageEditorPanelGO;
	}
}
