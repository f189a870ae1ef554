/// <summary>
/// A Builder that turns off escaping out and adds a TabbedBuilderHelper in Awake.
/// </summary>
public abstract class TabbedBuilder : Builder
{
	protected TabbedBuilder()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		this.canEscapeOut = false;
		base.gameObject.AddComponent<TabbedBuilderHelper>();
	}
}
