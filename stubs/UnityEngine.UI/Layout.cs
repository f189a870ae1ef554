// Stand-in for the Unity engine (UnityEngine.UI): layout components. Nothing is laid out on its own; the groups keep
// their children in order and offer the sizing helpers their subclasses call.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1f, minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f, flexibleWidth = -1f, flexibleHeight = -1f;
    }

    /// <summary>
    /// Unity's ContentSizeFitter has horizontalFit and verticalFit settings and resizes its rect to
    /// the content's preferred size, but this one has neither and changes nothing.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Unity runs the layout calculation and placement of every layout component under the
        /// given root. Both methods here do nothing, so sizes and positions change only where code
        /// sets them.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    // Sizes come from an enabled LayoutElement; the preferred size falls back to the rect's own size.
    public static class LayoutUtility
    {
        static float Element(RectTransform rect, int axis, int kind)
        {
            LayoutElement e = rect.GetComponent<LayoutElement>();
            if (e == null || !e.enabled) return -1f;
            if (kind == 0) return axis == 0 ? e.minWidth : e.minHeight;
            if (kind == 1) return axis == 0 ? e.preferredWidth : e.preferredHeight;
            return axis == 0 ? e.flexibleWidth : e.flexibleHeight;
        }

        public static float GetMinSize(RectTransform rect, int axis) { return Mathf.Max(0f, Element(rect, axis, 0)); }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float p = Element(rect, axis, 1);
            // Unity reads every enabled ILayoutElement on the rect, including Image, Text and
            // layout groups, and uses the one with the highest layoutPriority. It gives 0 when
            // none sets a value. Here only a LayoutElement counts.
            return Mathf.Max(GetMinSize(rect, axis), p >= 0f ? p : rect.rect.size[axis]);
        }

        public static float GetFlexibleSize(RectTransform rect, int axis) { return Mathf.Max(0f, Element(rect, axis, 2)); }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        // The active children taking part in the layout, in hierarchy order.
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    RectTransform r = t as RectTransform;
                    if (r == null || !r.gameObject.activeInHierarchy) continue;
                    LayoutElement e = r.GetComponent<LayoutElement>();
                    if (e == null || !e.enabled || !e.ignoreLayout) list.Add(r);
                }
                return list;
            }
        }

        public virtual void SetLayoutHorizontal() { }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float surplus = rectTransform.rect.size[axis] - required;
            float align = (axis == 0 ? (int)childAlignment % 3 : (int)childAlignment / 3) * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + surplus * align;
        }

        // Places a child from the group's top-left corner: pos and size along the axis.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchored = rect.anchoredPosition;
            anchored[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = anchored;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true;
        internal bool vertical;

        protected float GetTotalMinSize(int axis) { return Total(axis, 0); }
        protected float GetTotalPreferredSize(int axis) { return Total(axis, 1); }
        protected float GetTotalFlexibleSize(int axis) { return Total(axis, 2); }

        // kind 0 min, 1 preferred, 2 flexible: summed with spacing along the stacking axis, the largest across it.
        float Total(int axis, int kind)
        {
            bool along = (axis == 1) == vertical;
            List<RectTransform> children = rectChildren;
            float total = 0f;
            foreach (RectTransform c in children)
            {
                float s = kind == 0 ? LayoutUtility.GetMinSize(c, axis) : kind == 1 ? LayoutUtility.GetPreferredSize(c, axis) : LayoutUtility.GetFlexibleSize(c, axis);
                if (kind == 2 && (axis == 0 ? childForceExpandWidth : childForceExpandHeight)) s = Mathf.Max(s, 1f);
                total = along ? total + s : Mathf.Max(total, s);
            }
            if (kind == 2) return total;
            if (along && children.Count > 1) total += spacing * (children.Count - 1);
            return total + (axis == 0 ? padding.horizontal : padding.vertical);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public VerticalLayoutGroup() { vertical = true; }
    }
}
