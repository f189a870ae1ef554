/*
 * Info window for one attraction that keeps its title bar in step with the attraction's customized
 * name. Setup writes the name into the title, adds a rename button that opens a rename window, and
 * subscribes to name changes. Closing the window removes that subscription. The tracked-ride
 * graphs button is turned off for attractions that are not tracked rides.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class AttractionInfoWindow : ObjectInfoWindow<Attraction>
    {
        [SerializeField]
        private GameObject trackedRideGraphsButton;

        public override void setObject(Attraction t)
        {
            base.setObject(t);

            if (!(t is TrackedRide))
            {
                // The button is only ever switched off here; for a tracked ride it keeps the state
                // it already had.
                trackedRideGraphsButton.SetActive(false);
            }
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle();

            var renameButton = (GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO) as Button);
            renameButton.onClick.AddListener(rename);

            windowFrame.addTitlebarButton(renameButton.gameObject);

            // Every later rename of the attraction, wherever it comes from, updates this title.
            getObject().OnCustomizedNameChanged += new EventHandlers.OnCustomizedNameChangedHandler(updateWindowTitle);
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            // A new delegate instance still removes the earlier handler, because C# delegate
            // removal compares target and method. Without this line, the closed window would keep
            // receiving name changes.
            getObject().OnCustomizedNameChanged -= new EventHandlers.OnCustomizedNameChangedHandler(updateWindowTitle);
        }

        void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().getCustomizedName());
        }

        void rename()
        {
            var renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
            renameWindow.setName(getObject().getCustomizedName());
            // A confirmed name goes to onNameChanged, which writes it to the attraction. The
            // attraction's name-changed event then refreshes the title.
            renameWindow.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject().setCustomizedName(name);
        }

    }
}
