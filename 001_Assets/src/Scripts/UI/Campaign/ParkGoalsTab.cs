/*
 * Builds one ParkGoalPanel per scenario goal and shows overall goal progress. Once a second it
 * refreshes each panel and the summary text and bar. While goals remain open, it also asks the
 * goals controller to check them again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkGoalsTab : MonoBehaviour
    {
        [SerializeField] private RectTransform content;
        [SerializeField] private ParkGoalPanel goalPanelGO;
        [SerializeField] private Text statusText;
        [SerializeField] private Slider statusSlider;
        [SerializeField] private PaletteGradient sliderColorPaletteGradient;

        private GoalsController goalsController;

        private float timeSinceUpdate;

        void Awake()
        {
            goalsController = GameController.Instance.park.scenario.goals;

            foreach (IScenarioGoal goal in goalsController.getGoals())
            {
                ParkGoalPanel entry = Instantiate(goalPanelGO);
                entry.setObject(goal);
                entry.transform.SetParent(content, false);
            }

            updateStatus();
        }

        void Update()
        {
            // Subtracting 1 keeps the overflow, so the average refresh rate stays at once per
            // second. For example, at 1.03 the status updates and 0.03 carries over.
            if (timeSinceUpdate >= 1)
            {
                updateStatus();
                timeSinceUpdate -= 1;
            }

            timeSinceUpdate += Time.deltaTime;
        }

        private void updateStatus()
        {
            // Every panel is refreshed on the same tick, so the rows and the summary show the same
            // moment.
            foreach (ParkGoalPanel goalEntry in content.GetComponentsInChildren<ParkGoalPanel>())
            {
                goalEntry.updateInfo();
            }

            if (goalsController.hasCompletedAllParkGoals)
            {
                statusText.text = I18N.GetString("You have completed all park goals!");
                statusSlider.value = 1;
                statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(1f);
            }
            else
            {
                statusText.text = I18N.GetPluralString("Completed {0} out of {1} park goal.", "Completed {0} out of {1} park goals.", goalsController.goalCount, goalsController.getCompletedParkGoalCount(), goalsController.getParkGoalCount());
                statusSlider.value = goalsController.getProgress();
                statusSlider.fillRect.GetComponent<Image>().color = sliderColorPaletteGradient.gradient.Evaluate(statusSlider.value);

                //check goals just in case, goals for hiring build workers are checked from staff
                goalsController.checkGoals();
            }
        }
    }
}
