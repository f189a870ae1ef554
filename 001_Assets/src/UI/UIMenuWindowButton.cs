/*
 * A menu button that spawns a window from the windowContentGO prefab when selected and closes that
 * window when deselected; if the window is closed some other way, its onClose handler calls
 * setSelected(false), so the button and window stay in step.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class UIMenuWindowButton : UIMenuButton
    {
        public UIWindow windowContentGO;

        private UIWindowFrame windowInstance;

        protected override void onSelected()
        {
            if (windowContentGO != null)
            {
                windowInstance = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(windowContentGO, null).windowFrame;
                windowInstance.onClose += onWindowClose;
            }
        }

        protected override void onDeselected()
        {
            if (windowInstance != null)
            {
                windowInstance.close();
                windowInstance = null;
            }
        }

        private void onWindowClose(UIWindowFrame window)
        {
            setSelected(false);
        }
    }
}
