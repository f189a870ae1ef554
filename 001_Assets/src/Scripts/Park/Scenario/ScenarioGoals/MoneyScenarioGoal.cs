/// <summary>
/// Base for goals with a money target that is edited in the money panel. Only value is serialized.
/// The min, max and step are set again by each subclass constructor, so they always come from code
/// rather than from a save.
/// </summary>
public abstract class MoneyScenarioGoal : ScenarioGoal, IEditableMoney
{
	protected MoneyScenarioGoal( string editorName, float value, float minValue, float maxValue, float changeAmount ) : base(editorName)
	{
		this.value = value;
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.changeAmount = changeAmount;
	}

	[Serialized]
	public virtual float value { get; set; }

	public virtual float minValue { get; private set; }

	public virtual float maxValue { get; private set; }

	public virtual float changeAmount { get; private set; }

	public override UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.moneyEditorPanelGO;
	}
}
