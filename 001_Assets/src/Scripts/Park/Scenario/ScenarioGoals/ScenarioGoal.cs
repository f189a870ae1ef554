/*
 * Base for every scenario goal. It holds the editor name, the optional flag, the reward list and
 * the flag that records whether the rewards were paid. Subclasses supply the description, the
 * completion test, the progress and their editor panel. GoalsController decides when reward is
 * called.
 */
using System.Collections.Generic;

/**
 * A base class for scenario goals.
 */
public abstract class ScenarioGoal : SerializedRawObject, IScenarioGoal
{
	protected ScenarioGoal( string editorName )
	{
		this.editorName = editorName;
		// Created here so that a new goal starts with an empty, non-null reward list; the list is
		// serialized with the goal.
		rewards = new List<IScenarioGoalReward>();
	}

	/// <summary>
	/// Not serialized, so it always comes from the subclass constructor.
	/// </summary>
	public string editorName { get; private set; }
	public abstract string description { get; }

	public abstract bool isCompleted { get; }

	[Serialized]
	public bool isOptional { get; set; }

	[Serialized]
	public bool hasReceivedRewards { get; private set; }

	public abstract float progress { get; }

	[Serialized]
	public List<IScenarioGoalReward> rewards { get; private set; }

	/// <summary>
	/// Sets the flag before paying, and runs the goal's rewards in list order. Nothing here stops a
	/// second call from paying again; GoalsController checks hasReceivedRewards for optional goals
	/// and hasCompletedAllParkGoals for required ones.
	/// </summary>
	public virtual void reward()
	{
		hasReceivedRewards = true;

		foreach (IScenarioGoalReward reward in rewards)
		{
			reward.reward();
		}
	}

	public virtual void initialize()
	{
		
	}

	public virtual UIListPanelEntry<IEditable> getEditorGO()
	{
		return null;
	}

	public void addReward(IScenarioGoalReward reward)
	{
		// Raises OnRewardsChanged only when it has subscribers; removeReward below raises it even
		// when the reward was not in the list.
		rewards.Add(reward);

		if (OnRewardsChanged != null)
		{
			OnRewardsChanged();
		}
	}

	public void removeReward(IScenarioGoalReward reward)
	{
		rewards.Remove(reward);

		if (OnRewardsChanged != null)
		{
			OnRewardsChanged();
		}
	}

	public event OnRewardsChangedHandler OnRewardsChanged;

	public delegate void OnRewardsChangedHandler();
}
