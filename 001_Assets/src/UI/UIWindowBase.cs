/*
 * A base for window components that caches its own RectTransform in Awake, after the base
 * UIBehaviour setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class UIWindowBase : UIBehaviour
    {
        public RectTransform rectTransform { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
        }
    }
}
