/*
 * Base for tab components inside an object info window. setObject stores the target and hooks the
 * enclosing UIWindowFrame's close event to onWindowClose, which subclasses override for cleanup.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
    public abstract class ObjectInfoTab<T> : MonoBehaviour
    {
        protected UIWindowFrame windowFrame;
        private T t;

        public virtual void setObject(T t)
        {
            this.t = t;
            // The frame must be an ancestor, or the subscription below throws.
            windowFrame = GetComponentInParent<UIWindowFrame>();
            windowFrame.onClose += onWindowClose;
        }

        protected T getObject()
        {
            return t;
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void onWindowClose(UIWindowFrame window)
        {
        }
    }
}
