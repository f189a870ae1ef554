/*
 * A shared base that holds a BlueprintPicker and forwards filtering to it, plus a load window that
 * hands the chosen entry to OnLoad subscribers and then closes.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class BlueprintWindow : UIWindow
    {
        [SerializeField]
        protected BlueprintPicker blueprintPicker;

        public void loadFilteredBy(string referenceName)
        {
            blueprintPicker.loadFilteredBy(referenceName);
        }
    }

    public class LoadBlueprintWindow : BlueprintWindow
    {
        public delegate void OnLoadHandler(BlueprintEntry selectedBlueprintEntry);
        public event OnLoadHandler OnLoad;
        
        protected override void Start()
        {
            base.Start();

            // Double-clicking an entry loads it at once, through the same method the load button
            // uses.
            blueprintPicker.OnDoubleClicked += loadBlueprint;
        }

        public void onLoadClicked()
        {
            loadBlueprint(blueprintPicker.getSelectedBlueprintEntry());
        }

        private void loadBlueprint(BlueprintEntry blueprintEntry)
        {
            // With nothing selected the load does nothing and the window stays open.
            if (blueprintEntry != null)
            {
                if (OnLoad != null)
                    OnLoad(blueprintEntry);

                windowFrame.close();
            }
        }
    }
}
