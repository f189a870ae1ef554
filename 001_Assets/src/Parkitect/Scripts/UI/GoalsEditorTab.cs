/*
 * Lists the scenario's goals as editor panels sorted by name and rebuilds that list whenever the
 * goals collection raises its change event. It also adds a new goal of the type picked in the
 * dropdown. The subscription made on wake is removed on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalsEditorTab : MonoBehaviour {

		[SerializeField] private RectTransform goalsContainer;
		[SerializeField] private Dropdown dropdown;

		[SerializeField] private GoalEditorPanel goalEditorPanelGO;

		void Awake() {
			loadGoalTypes();
			
			reloadGoals();
			GameController.Instance.park.scenario.goals.onGoalsChanged += reloadGoals;
		}

		void OnDestroy() {
			GameController.Instance.park.scenario.goals.onGoalsChanged -= reloadGoals;
		}

		private void loadGoalTypes() {
			var optionsList = new List<string>();

			foreach(var goal in GameController.Instance.park.scenario.goals.getGoalTypes()) {
				optionsList.Add(goal.editorName);
			}

			dropdown.ClearOptions();
			dropdown.AddOptions(optionsList);
		}

		private void reloadGoals() {
			// Clears every existing panel, then rebuilds from a name-sorted copy of the goals, so
			// the goals collection itself keeps its order.
			foreach(RectTransform child in goalsContainer) {
				Destroy(child.gameObject);
			}

			var tmp = new List<IScenarioGoal>(GameController.Instance.park.scenario.goals.getGoals());
			tmp.Sort(delegate(IScenarioGoal l, IScenarioGoal r) {
				return string.Compare(l.editorName, r.editorName, StringComparison.OrdinalIgnoreCase);
			});
			
			foreach(var goal in tmp) {
				var instantiatedGoalPanel = Instantiate(goalEditorPanelGO);
				instantiatedGoalPanel.setObject(goal);
				instantiatedGoalPanel.transform.SetParent(goalsContainer, false);
			}
		}

		public void addGoal() {
			var goalTypes = GameController.Instance.park.scenario.goals.getGoalTypes();
			
			if(dropdown.value >= 0 && dropdown.value < goalTypes.Length) {
				// An index outside the goal type list, for example with an empty list, adds
				// nothing; otherwise a new instance of the chosen type's class is added.
				var goal = Activator.CreateInstance(goalTypes[dropdown.value].GetType()) as IScenarioGoal;
				GameController.Instance.park.scenario.goals.addGoal(goal);
			}
		}
	} 
}
