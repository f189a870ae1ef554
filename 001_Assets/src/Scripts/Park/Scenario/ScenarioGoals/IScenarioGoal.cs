/*
 * Contract of a scenario goal: completion, progress and an optional flag, a reward list changed
 * through addReward and removeReward and announced by OnRewardsChanged, and an editor panel entry.
 */
using System.Collections.Generic;

public interface IScenarioGoal : ISerialized
{
	string editorName { get; }
	string description { get; }
	bool isCompleted { get; }
	bool isOptional { get; set; }
	bool hasReceivedRewards { get; }
	float progress { get; }
	List<IScenarioGoalReward> rewards { get; }

	event ScenarioGoal.OnRewardsChangedHandler OnRewardsChanged;

	void reward();
	void initialize();
	UIListPanelEntry<IEditable> getEditorGO();
	void addReward(IScenarioGoalReward reward);
	void removeReward(IScenarioGoalReward reward);
}
