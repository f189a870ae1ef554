/*
 * Sets up a shop's info window. The title tracks the shop's custom name, and a titlebar button
 * opens a rename dialog. The inventory and graphs tabs are hidden for shops that are not a
 * ProductShop. The name-change subscription made in onSetupWindow is removed in onWindowClose.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopInfoWindow : ObjectInfoWindow<Shop>
    {
        public Button inventoryTabButton;
        public Button graphsTabButton;

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle();
            
            var titlebarButton = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            titlebarButton.onClick.AddListener(rename);
            windowFrame.addTitlebarButton(titlebarButton.gameObject);
            
            // Those two tabs are kept only for product shops.
            if (!(getObject() is ProductShop))
            {
                GetComponentInParent<UITabGroup>().hideTab(inventoryTabButton);
                GetComponentInParent<UITabGroup>().hideTab(graphsTabButton);
            }

            getObject().OnCustomizedNameChanged += updateWindowTitle;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            getObject().OnCustomizedNameChanged -= updateWindowTitle;
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().getCustomizedName());
        }

        public void rename()
        {
            var cameraInfo = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO,
                null
            );
            cameraInfo.setName(getObject().getCustomizedName());
            // The confirmed name goes to setCustomizedName. The title then changes through the
            // OnCustomizedNameChanged subscription whenever the shop raises that event.
            cameraInfo.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            getObject().setCustomizedName(name);
        }
    }
}
