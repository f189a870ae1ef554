/*
 * Generic info window for one SerializedMonoBehaviour. setObject records the target, subscribes to
 * its OnKilled event, and passes the target to every ObjectInfoTab<T> child, inactive ones
 * included. It then places the frame near the mouse and calls the onSetupWindow hook. Closing the
 * window unsubscribes from OnKilled, and the target's death closes the window.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public abstract class ObjectInfoWindow<T> : UIWindow where T : SerializedMonoBehaviour
    {
        private T t;

        public virtual void setObject(T t)
        {
            // Passing the same target again does nothing, so handlers are not attached a second
            // time.
            if (this.t == t)
            {
                return;
            }

            this.t = t;
            t.OnKilled += onDoesntExistAnymore;

            var tabggg = GetComponentsInChildren<ObjectInfoTab<T>>(true);
            foreach (var tabgg in tabggg)
            {
                tabgg.setObject(t);
            }

            windowFrame.onClose += onWindowClose;
            windowFrame.setToScreenPosition(Input.mousePosition + new Vector3(15, -25));

            onSetupWindow();
        }

        protected T getObject()
        {
            return t;
        }

        protected virtual void onWindowClose(UIWindowFrame window)
        {
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            if (t != null)
            {
                t.OnKilled -= onDoesntExistAnymore;
            }
        }

        protected virtual void onDoesntExistAnymore()
        {
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }

            windowFrame.close();
        }

        protected virtual void onSetupWindow()
        {
        }
    }
}
