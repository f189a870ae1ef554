public interface IScenarioGoalReward : ISerialized
{
	string name { get; }
	string editorName { get; }

	// called once when the scenario designer adds this reward
	void setup();
	void reward();
	/// <summary>
	/// The editor entry works on IEditable values; getDisplayGO gives an entry for the reward
	/// itself.
	/// </summary>
	UIListPanelEntry<IEditable> getEditorGO();
	UIListPanelEntry<IScenarioGoalReward> getDisplayGO();
}
