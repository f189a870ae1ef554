/*
 * Restricts UI raycast hits to a circle of radius circleSize around the RectTransform's pivot, in
 * local units.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class CircularRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
    {
        public float circleSize;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            RectTransform rectTransform = (RectTransform)transform;
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, eventCamera, out pos);

            // Clicks in the rect's corners outside the circle are not treated as hits.
            return pos.magnitude <= circleSize;
        }
    }
}
