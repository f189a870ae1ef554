/**
 * The goals and the research rules of a park. Saved with the savegame header.
 */
public class Scenario : SerializedRawObject
{
	[Serialized]
	public readonly GoalsController goals = new GoalsController();

	[Serialized]
	public readonly ResearchController research = new ResearchController();

	public void initialize()
	{
		research.initialize();
		goals.initialize();
	}

	public void update()
	{
		research.update();
	}
}
