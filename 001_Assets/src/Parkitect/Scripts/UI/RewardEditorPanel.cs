/*
 * Shows a reward's name and embeds the reward's own editor panel in the container. The owning goal
 * must be set before delete, which removes this reward from that goal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class RewardEditorPanel : UIListPanelEntry<IScenarioGoalReward> {
		[SerializeField] private Text nameLabel;
		[SerializeField] private RectTransform editorContainer;

		public IScenarioGoal goal;
		
		public override void setObject(IScenarioGoalReward reward) {
			base.setObject(reward);

			nameLabel.text = reward.editorName;
			var instantiatedEditorPanel = Instantiate(reward.getEditorGO());
			instantiatedEditorPanel.setObject((IEditable)reward);
			instantiatedEditorPanel.transform.SetParent(editorContainer, false);
		}

		public void delete() {
			goal.removeReward(getObject());
		}
	} 
}
