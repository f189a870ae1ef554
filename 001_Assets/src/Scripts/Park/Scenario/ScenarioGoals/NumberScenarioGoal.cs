/// <summary>
/// Base for goals with a whole-number target that is edited in the number panel. Only value is
/// serialized; the min, max and step come from the subclass constructor every time a goal is
/// created.
/// </summary>
public abstract class NumberScenarioGoal : ScenarioGoal, IEditableNumber
{
	protected NumberScenarioGoal( string editorName, int value, int minValue, int maxValue, int changeAmount ) : base(editorName)
	{
		this.value = value;
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.changeAmount = changeAmount;
	}

	[Serialized]
	public virtual int value { get; set; }

	public virtual int minValue { get; private set; }

	public virtual int maxValue { get; private set; }

	public virtual int changeAmount { get; private set; }
	
	public override UIListPanelEntry<IEditable> getEditorGO()
	{
		return UIAssetManager.Instance.numberEditorPanelGO;
	}
}
