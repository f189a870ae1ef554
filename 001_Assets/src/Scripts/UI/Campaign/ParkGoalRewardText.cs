/*
 * Shows a goal reward as a dash followed by the reward's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkGoalRewardText : UIListPanelEntry<IScenarioGoalReward>
    {
        [SerializeField] private Text label;

        public override void setObject(IScenarioGoalReward listObject)
        {
            base.setObject(listObject);
            label.text = "- " + listObject.name;
        }
    }
}
