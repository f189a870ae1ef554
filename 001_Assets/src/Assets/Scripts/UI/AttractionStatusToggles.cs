/*
 * Keeps three toggles for opened, testing and closed in step with an attraction's state, and turns
 * toggle clicks into state changes. setAttraction binds the attraction, hides the testing toggle
 * when the attraction has no test mode, and subscribes to state changes; OnDestroy unsubscribes.
 * Opening and testing are refused when canOpen fails. In that case the reason is shown and the
 * closed toggle is switched back on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionStatusToggles : MonoBehaviour
    {
        [SerializeField]
        private Toggle openedToggle;

        [SerializeField]
        private Toggle testingToggle;

        [SerializeField]
        private Toggle closedToggle;

        private Attraction attraction;

        public void setAttraction(Attraction attraction)
        {
            this.attraction = attraction;
            testingToggle.gameObject.SetActive(attraction.hasTestMode);
            updateStateUI();
            attraction.OnStateChanged += onStateChanged;
        }

        private void OnDestroy()
        {
            if (attraction != null)
            {
                attraction.OnStateChanged -= onStateChanged;
            }
        }

        private void onStateChanged(Attraction.State previousState)
        {
            updateStateUI();
        }

        private void updateStateUI()
        {
            // Only switches the toggle for the current state on; no toggle is switched off here.
            switch (attraction.state)
            {
                case Attraction.State.OPENED:
                    openedToggle.isOn = true;
                    break;

                case Attraction.State.TESTING:
                    testingToggle.isOn = true;
                    break;

                case Attraction.State.CLOSED:
                    closedToggle.isOn = true;
                    break;
            }
        }

        public void onChangeOpened(bool opened)
        {
            // A call with false, from a toggle being switched off, is ignored. Only the toggle
            // being switched on changes the state.
            if (opened)
            {
                string reason;
                if (!attraction.canOpen(out reason))
                {
                    ErrorMessageController.showErrorMessage(reason);
                    // Returns the UI to closed so the toggles never show a state the attraction
                    // refused.
                    closedToggle.isOn = true;
                    return;
                }

                attraction.setState(Attraction.State.OPENED);
            }
        }

        public void onChangeTesting(bool testing)
        {
            if (testing)
            {
                string reason;
                // Testing has the same precondition as opening.
                if (!attraction.canOpen(out reason))
                {
                    ErrorMessageController.showErrorMessage(reason);
                    closedToggle.isOn = true;
                    return;
                }

                attraction.setState(Attraction.State.TESTING);
            }
        }

        public void onChangeClosed(bool closed)
        {
            if (closed)
            {
                attraction.setState(Attraction.State.CLOSED);
            }
        }
    }
}
