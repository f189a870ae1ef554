/*
 * Shows the campaign button only in a scenario outside the scenario editor. The research button
 * also needs a park that is not sandbox.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ParkFinanceWindow : UIWindow
    {
        [SerializeField] private RectTransform campaignButton;
        [SerializeField] private RectTransform researchButton;

        protected override void Awake()
        {
            base.Awake();

            setTransportSystemBuilderEnabledState();
        }

        public void setTransportSystemBuilderEnabledState()
        {
            campaignButton.gameObject.SetActive(GameController.Instance.park.scenario != null && !GameController.Instance.isInScenarioEditor);
            researchButton.gameObject.SetActive(GameController.Instance.park.scenario != null && !GameController.Instance.isInScenarioEditor && !GameController.Instance.park.isSandbox);
        }
    }
}
