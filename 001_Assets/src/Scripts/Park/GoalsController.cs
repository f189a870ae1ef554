/*
 * Keeps the list of goals that a scenario sets and checks them once a week. It gives out rewards
 * for optional goals one at a time, and rewards all required goals together once every one of them
 * is complete. It also holds one prototype of each goal type and reward type for the scenario
 * editor, and initialize sorts these by their localized editor names. List edits raise
 * onGoalsChanged so that listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;

/**
 * A controller class which manages all scenario goals and their rewards.
 */
public class GoalsController : SerializedRawObject
{
	/// <summary>
	/// Serialized, so once the all-goals reward has been paid it is not paid again after the save
	/// is loaded.
	/// </summary>
	[Serialized]
	public bool hasCompletedAllParkGoals { get; private set; }

	public bool hasGoals { get { return goalCount > 0; } }

	public int goalCount { get { return goals.Count; } }

	[Serialized]
	private readonly List<IScenarioGoal> goals = new List<IScenarioGoal>();

	/// <summary>
	/// One prototype instance of each goal type. Editor code reads them through getGoalTypes, and
	/// they are not part of the scenario's own goals.
	/// </summary>
	private IScenarioGoal[] goalTypes =
		{new GuestsInParkGoal(), new MoneyGoal(), new NoLoanDebtsGoal(), new ParkCleanlinessGoal(), new ParkHappinessGoal(),
			new ParkExperiencesGoal(), new ParkPricesGoal(), new ParkTicketsGoal()  };

	private IScenarioGoalReward[] goalRewardTypes = {new MoneyGoalReward(), new UnlockResearchReward(), new TerrainGoalReward()};

	public event OnGoalsChangedHandler onGoalsChanged;

	public void initialize()
	{
		List<IScenarioGoal> goalTypes = new List<IScenarioGoal>(this.goalTypes);
		// Sorted with the current culture, so the order follows the player's language. initialize
		// must run before getGoalTypes or getRewardTypes if a sorted order is wanted.
		goalTypes.Sort(delegate(IScenarioGoal l, IScenarioGoal r) { return String.Compare(l.editorName, r.editorName, StringComparison.CurrentCulture); });
		this.goalTypes = goalTypes.ToArray();

		List<IScenarioGoalReward> rewardTypes = new List<IScenarioGoalReward>(this.goalRewardTypes);
		rewardTypes.Sort(delegate(IScenarioGoalReward l, IScenarioGoalReward r) { return String.Compare(l.editorName, r.editorName, StringComparison.CurrentCulture); });
		this.goalRewardTypes = rewardTypes.ToArray();

		// In the scenario editor the goals are only edited, so there is no weekly check and the
		// goals are not initialized.
		if (GameController.Instance.isInScenarioEditor)
		{
			return;
		}

		if (hasGoals)
		{
			EventManager.Instance.OnWeekChanged += OnWeekChanged;

			foreach (IScenarioGoal goal in goals)
			{
				goal.initialize();
			}
		}
		else
		{
			// A scenario with no goals counts as already completed, and because of the early
			// subscription skip it never gets the weekly check.
			hasCompletedAllParkGoals = true;
		}
	}

	public void addGoal(IScenarioGoal goal)
	{
		goals.Add(goal);

		if (onGoalsChanged != null)
		{
			onGoalsChanged();
		}
	}

	public void removeGoal(IScenarioGoal goal)
	{
		goals.Remove(goal);

		if (onGoalsChanged != null)
		{
			onGoalsChanged();
		}
	}

	/// <summary>
	/// A read-only wrapper over the live list, so later addGoal and removeGoal calls show through
	/// it.
	/// </summary>
	public ReadOnlyCollection<IScenarioGoal> getGoals()
	{
		return goals.AsReadOnly();
	}

	/// <summary>
	/// Returns the prototype array itself, not a copy.
	/// </summary>
	public IScenarioGoal[] getGoalTypes()
	{
		return goalTypes;
	}

	public IScenarioGoalReward[] getRewardTypes()
	{
		return goalRewardTypes;
	}

	public int getCompletedParkGoalCount()
	{
		int completedGoals = 0;
		// Counts only required goals; optional goals never count toward these totals or toward
		// getProgress.
		for (int i = 0; i < goalCount; i++)
		{
			if(!goals[i].isOptional && goals[i].isCompleted) completedGoals++;
		}

		return completedGoals;
	}

	public int getParkGoalCount()
	{
		int goalCount = 0;
		for (int i = 0; i < this.goalCount; i++)
		{
			if(!goals[i].isOptional) goalCount++;
		}

		return goalCount;
	}

	/// <summary>
	/// Averages the progress of the required goals only. For example, required goals at 1 and 0.5
	/// plus any optional goals give (1 + 0.5) / 2 = 0.75.
	/// </summary>
	public float getProgress()
	{
		float progress = 0;
		int goalCount = 0;
		for (int i = 0; i < this.goalCount; i++)
		{
			if (goals[i].isOptional)
				continue;

			goalCount++;

			progress += goals[i].progress;
		}

		return progress / goalCount;
	}

	private void OnWeekChanged(int newWeek)
	{
		checkGoals();
	}

	/// <summary>
	/// Runs on every week change. Each optional goal is rewarded on its own, while
	/// hasReceivedRewards is still false, so it is rewarded once. Required goals are only counted
	/// in this loop.
	/// </summary>
	public void checkGoals()
	{
		int completedGoals = 0;
		int parkGoalsCount = 0;

		foreach (IScenarioGoal goal in goals)
		{
			if (goal.isOptional)
			{
				if (!goal.hasReceivedRewards && goal.isCompleted)
				{
					NotificationBar.Instance.addNotification(new Notification(
						I18N.GetString("You have completed goal \"{0}\"!", goal.description), Notification.Type.GOAL),
						false);

					goal.reward();
				}

				continue;
			}

			parkGoalsCount++;

			if (goal.isCompleted)
			{
				completedGoals++;
			}
		}

		// The hasCompletedAllParkGoals flag makes this branch run once. If only optional goals
		// exist, both counts are 0 and the branch runs on the first check.
		if (completedGoals == parkGoalsCount && !hasCompletedAllParkGoals)
		{
			hasCompletedAllParkGoals = true;

			// Each required goal's reward sets its hasReceivedRewards and then runs its own reward
			// list.
			foreach (IScenarioGoal goal in goals)
			{
				if (!goal.isOptional)
				{
					goal.reward();
				}
			}

			NotificationBar.Instance.addNotification(new Notification(
				I18N.GetString("You have completed all park goals!"), Notification.Type.GOAL),
				false);
		}
	}

	public delegate void OnGoalsChangedHandler();
}
