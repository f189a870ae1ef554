/*
 * Shows one scenario goal as a list row, with its description, a done or to-do icon, a coloured
 * progress bar and a list of its rewards. setObject builds the reward rows once and then fills in
 * the goal state through updateInfo. updateInfo is public so the goals tab can call it again on
 * its own timer to keep the row current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkGoalPanel : UIListPanelEntry<IScenarioGoal>
    {
        [SerializeField] private Sprite todoSprite;
        [SerializeField] private Sprite doneSprite;
        [SerializeField] private Text label;
        [SerializeField] private Image image;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private PaletteGradient sliderColorPaletteGradient;

        [SerializeField] private RectTransform rewardsPanel;
        [SerializeField] private Text rewardsHeading;

        /// <summary>
        /// Rewards are built before updateInfo runs; the base call must come first because both
        /// steps read the goal back through getObject.
        /// </summary>
        public override void setObject(IScenarioGoal goal)
        {
            base.setObject(goal);
            updateRewards();
            updateInfo();
        }

        /// <summary>
        /// Each reward supplies its own display prefab, so different reward kinds can use different
        /// row types under the same panel.
        /// </summary>
        private void updateRewards()
        {
            bool rewardsAdded = false;
            foreach (IScenarioGoalReward reward in getObject().rewards)
            {
                rewardsAdded = true;
                UIListPanelEntry<IScenarioGoalReward> prefab = reward.getDisplayGO();
                UIListPanelEntry<IScenarioGoalReward> go = Instantiate(prefab);
                go.setObject(reward);
                // Passing false keeps the prefab's local layout values instead of keeping its
                // world position under the new parent.
                go.transform.SetParent(rewardsPanel, false);
            }
            // With no rewards the heading is hidden, so it never sits above an empty panel.
            if (!rewardsAdded)
            {
                rewardsHeading.gameObject.SetActive(false);
            }
        }

        public void updateInfo()
        {
            if (getObject().isOptional)
            {
                label.text = getObject().description + " " + I18N.GetString("<i>(optional)</i>");
            }
            else
            {
                label.text = getObject().description;
            }

            // An optional goal counts as done once its rewards are paid out. A required goal
            // counts as done once every park goal is complete. Either case shows a full bar,
            // whatever the goal's own progress value is.
            if (getObject().isOptional && getObject().hasReceivedRewards ||
                !getObject().isOptional && GameController.Instance.park.scenario.goals.hasCompletedAllParkGoals)
            {
                image.sprite = doneSprite;
                progressSlider.value = 1;
                progressSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1f);
            }
            else
            {
                // The bar colour is read from the gradient at the slider value; for example, a
                // progress of 0.4 gives the gradient's colour at 0.4.
                image.sprite = getObject().isCompleted ? doneSprite : todoSprite;
                progressSlider.value = getObject().progress;
                progressSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(progressSlider.value);
            }
        }
    }
}
