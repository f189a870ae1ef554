/*
 * Base for components that keep window frames away from the area of their own RectTransform, which
 * Awake caches. Subclasses implement resolveCollision for dragged frames and pushOut for frames
 * that were created or resized.
 */
namespace Parkitect.UI
{
    using UnityEngine;

    public abstract class WindowCollisionResolver : MonoBehaviour
    {
        protected RectTransform rectTransform;

        /// <summary>
        /// Subclasses that override Awake must call this base method, or rectTransform stays null.
        /// </summary>
        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        public abstract void resolveCollision(UIWindowFrame windowFrame);
        public abstract void pushOut(UIWindowFrame windowFrame);
    }
}
