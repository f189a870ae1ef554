using UnityEngine;

namespace Parkitect.UI
{
    /* Make sure for any RingRaycastFilter UI element that 'Raycast Target' is checked on its Image Component.
     */
    public class RingRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        public float innerCircleSize;
        public float outerCircleSize;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            RectTransform rt = (RectTransform)transform;

            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, sp, eventCamera, out localPoint);

            // Distance from the pivot in local units. Only points on the ring pass; for example,
            // inner 40 and outer 100 reject both 30 and 120.
            float mag = localPoint.magnitude;
            return mag >= innerCircleSize && mag <= outerCircleSize;
        }
    }
}
