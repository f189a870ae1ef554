/*
 * Park window bound to the current park, with a rename button in the title bar and a goals button.
 * The goals button is shown only when the scenario has goals and the scenario editor is not open.
 * A rename goes through a separate RenameWindow, which reports back through onNameChanged.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkInfoWindow : ObjectInfoWindow<Park>
    {
        [SerializeField] private RectTransform goalsButton;

        protected override void Awake ()
        {
            base.Awake();

            setGoalsButtonEnabledState();
        }

        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);
            // The park is bound as soon as the window joins a frame, before any later setup reads
            // it through getObject.
            setObject(GameController.Instance.park);
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle();

            Button button = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
            button.onClick.AddListener(rename);
            windowFrame.addTitlebarButton(button.gameObject);
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle (getObject ().parkName);
        }

        private void rename ()
        {
            // The rename window starts with the current name, and onNameChanged runs only when
            // that window confirms.
            RenameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab (UIAssetManager.Instance.renameWindowGO) as RenameWindow;
            window.setName (getObject ().parkName);
            window.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject ().setParkName (name);
            // The title is set again by hand, because nothing here updates it when the park's name
            // changes.
            updateWindowTitle ();
        }

        public void setGoalsButtonEnabledState()
        {
            // The && checks stop at the first false one, so a missing scenario or goals object
            // hides the button without being read.
            goalsButton.gameObject.SetActive(!GameController.Instance.isInScenarioEditor && GameController.Instance.park.scenario != null && GameController.Instance.park.scenario.goals != null && GameController.Instance.park.scenario.goals.hasGoals);
        }
    }
}
