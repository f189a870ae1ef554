/*
 * Sets the park entrance fee and the open or closed state. It keeps three state toggles, a status
 * label and a coloured background in step with Park.state. The fee is loaded into the input once
 * in Start and written straight back when it changes. The state display is refreshed at start and
 * on every OnStateChanged event while the tab is enabled.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkStateTab : MonoBehaviour
    {
        [SerializeField] private UIUnitInputField entranceFeeInput;
        [SerializeField] private Toggle openedToggle;
        [SerializeField] private Toggle closedToggle;
        [SerializeField] private Toggle closedSendGuestsHomeToggle;
        [SerializeField] private Text statusText;
        [SerializeField] private Image statusBackground;

        void Start ()
        {
            // The fee is loaded only in Start, so changes made to it elsewhere are not shown.
            entranceFeeInput.setValue(GameController.Instance.park.parkInfo.parkEntranceFee);
            updateStateUI();
        }

        void OnEnable()
        {
            // OnEnable and OnDisable come as a pair, so only an enabled tab listens for park state
            // changes.
            GameController.Instance.park.OnStateChanged += onStateChanged;
        }

        void OnDisable()
        {
            GameController.Instance.park.OnStateChanged -= onStateChanged;
        }

        public void onParkEntranceFeeChanged(float parkEntranceFee)
        {
            GameController.Instance.park.parkInfo.parkEntranceFee = parkEntranceFee;
        }

        private void onStateChanged(Park.State previousState)
        {
            updateStateUI();
        }

        private void updateStateUI()
        {
            // Any state outside these three leaves the toggles and label unchanged.
            switch (GameController.Instance.park.state)
            {
                case Park.State.OPENED:
                    // Only the toggle for the current state is set to on here; the other two are
                    // not touched.
                    openedToggle.isOn = true;
                    statusText.text = I18N.GetString("Opened");
                    statusBackground.color = UIAssetManager.Instance.colorStatusGood;
                    break;
                case Park.State.CLOSED:
                    closedToggle.isOn = true;
                    statusText.text = I18N.GetString("Closed for new guests");
                    statusBackground.color = UIAssetManager.Instance.colorStatusAttention;
                    break;
                case Park.State.CLOSED_SEND_GUESTS_HOME:
                    closedSendGuestsHomeToggle.isOn = true;
                    statusText.text = I18N.GetString("Closed and send guests home");
                    statusBackground.color = UIAssetManager.Instance.colorStatusBad;
                    break;
            }
        }

        /// <summary>
        /// Only a toggle turning on changes the state. A toggle turning off sends false, which does
        /// nothing.
        /// </summary>
        public void onChangeOpened(bool opened)
        {
            if (opened)
                GameController.Instance.park.setState(Park.State.OPENED);
        }

        public void onChangeClosed(bool closed)
        {
            if (closed)
                GameController.Instance.park.setState(Park.State.CLOSED);
        }

        public void onChangeClosedSendGuestsHome(bool closedSendGuestsHome)
        {
            if (closedSendGuestsHome)
                GameController.Instance.park.setState(Park.State.CLOSED_SEND_GUESTS_HOME);
        }
    }
}
