/*
 * Builds one list entry per scenario goal. setObject shows the goal's name and optional flag,
 * embeds the goal's own editor panel when it supplies one, fills the reward-type dropdown and
 * lists the goal's rewards. The entry subscribes to the goal's rewards-changed event, so the
 * reward list rebuilds whenever the goal raises it, and it unsubscribes on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class GoalEditorPanel : UIListPanelEntry<IScenarioGoal> {
		[SerializeField] private Text nameLabel;
		[SerializeField] private RectTransform editorContainer;
		[SerializeField] private Dropdown rewardTypesDropdown;
		[SerializeField] private RectTransform rewardsContainer;
		[SerializeField] private Button addRewardButton;

		[SerializeField] private RewardEditorPanel rewardEditorPanelGO;
		[SerializeField] private Toggle optionalToggle;

		public override void setObject(IScenarioGoal goal) {
			base.setObject(goal);

			nameLabel.text = goal.editorName;
			optionalToggle.isOn = goal.isOptional;

			var editorGO = goal.getEditorGO();
			if(editorGO != null) {
				var instantiatedEditorPanel = Instantiate(editorGO);
				instantiatedEditorPanel.setObject((IEditable)goal);
				instantiatedEditorPanel.transform.SetParent(editorContainer, false);
			}

			// Subscribed after base.setObject so that getObject returns this goal; OnDestroy
			// removes the same handler.
			getObject().OnRewardsChanged += reloadRewards;

			loadRewardTypes();
			reloadRewards();
		}

		void OnDestroy() {
			getObject().OnRewardsChanged -= reloadRewards;
		}

		private void loadRewardTypes() {
			var optionsList = new List<string>();

			foreach(var reward in GameController.Instance.park.scenario.goals.getRewardTypes()) {
				optionsList.Add(reward.editorName);
			}

			rewardTypesDropdown.ClearOptions();
			rewardTypesDropdown.AddOptions(optionsList);
		}

		private void reloadRewards() {
			foreach(RectTransform child in rewardsContainer) {
				Destroy(child.gameObject);
			}

			// Sorts a copy by editor name, ignoring case, so the goal's own reward list keeps its
			// order.
			var tmp = new List<IScenarioGoalReward>(this.getObject().rewards);
			tmp.Sort(delegate(IScenarioGoalReward l, IScenarioGoalReward r) {
				return string.Compare(l.editorName, r.editorName, StringComparison.OrdinalIgnoreCase);
			});

			foreach(var reward in tmp) {
				var instantiatedRewardPanel = Instantiate(rewardEditorPanelGO);
				instantiatedRewardPanel.goal = this.getObject();
				instantiatedRewardPanel.setObject(reward);
				instantiatedRewardPanel.transform.SetParent(rewardsContainer, false);
			}
		}

		public void delete() {
			GameController.Instance.park.scenario.goals.removeGoal(getObject());
		}

		public void optionalChanged(bool newValue) {
			getObject().isOptional = newValue;
		}

		public void addReward() {
			var rewardTypes = GameController.Instance.park.scenario.goals.getRewardTypes();
			// The dropdown index picks a reward type, and an out-of-range index adds nothing. A
			// new instance of that type's class is created and set up, rather than the listed
			// instance being added.
			if(rewardTypesDropdown.value >= 0 && rewardTypesDropdown.value < rewardTypes.Length) {
				var reward = Activator.CreateInstance(rewardTypes[rewardTypesDropdown.value].GetType()) as IScenarioGoalReward;
				reward.setup();
				getObject().addReward(reward);
			}
		}
	} 
}
