using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    /// <summary>
    /// UITooltip provides a way of displaying a text when the user hovers over a UI element.
    /// It is compatible with different components of the Unity UI Framework as it uses the Pointer Handler Interfaces.
    /// See the Unity documentation for more information about them.
    /// </summary>

    public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString
    {
        [Multiline]
        public string text;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Shows this element's text through the single controller. Null or empty text shows
            // nothing.
            UITooltipController.Instance.showTooltip(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Hides whichever tooltip is showing, not only this element's.
            UITooltipController.Instance.hideTooltip();
        }

        public IEnumerable<string> extractString()
        {
            yield return text;
        }
    }
}
