/// <summary>
/// Like TabbedBuilder but based on BuilderBase: turns off escaping out and adds a
/// TabbedBuilderHelper.
/// </summary>
public abstract class TabbedBuilderBase : BuilderBase
{
	protected TabbedBuilderBase()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		this.canEscapeOut = false;
		base.gameObject.AddComponent<TabbedBuilderHelper>();
	}
}
