/*
 * Lays out children horizontally and scrolls any child wider than the rect like a marquee.
 * SetLayoutHorizontal sizes each child on axis 0 through the first branch of SetChildrenAlongAxis,
 * and a child that does not fit is shifted by scrollPos. While any child overflows, Update lowers
 * scrollPos by 20 units per unscaled second and requests a layout rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

namespace  Parkitect.UI
{
	public class HorizontalContentScroller : VerticalLayoutGroup
	{
		const float scrollSpeed = 20;
		/// <summary>
		/// A single scroll position is shared by all children. It wraps back to the rect width once
		/// it passes minus a child's width.
		/// </summary>
		private float scrollPos;

		private bool requiresScrolling;

		private void Update()
		{
			if (requiresScrolling)
			{
				scrollPos -= Time.unscaledDeltaTime * scrollSpeed;
				LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
			}

		}

		public override void SetLayoutHorizontal()
		{
			SetChildrenAlongAxis(0, true);
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
			float size = rectTransform.rect.size[axis];
			// With axis 0 and isVertical true this is true, so horizontal layout always takes the
			// first branch.
			bool alongOtherAxis = isVertical ^ (axis == 1);
			if (alongOtherAxis)
			{
				float innerSize = size - (axis == 0 ? base.padding.horizontal : base.padding.vertical);
				// This local shadows the field and collects the result for this pass. The field is
				// updated after the loop.
				bool requiresScrolling = false;
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float minSize = LayoutUtility.GetMinSize(child, axis);
					float preferredSize = LayoutUtility.GetPreferredSize(child, axis);
					float flexibleSize = LayoutUtility.GetFlexibleSize(child, axis);
					if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
					{
						flexibleSize = Mathf.Max(flexibleSize, 1f);
					}

					// A flexible child takes the full rect width, not the padded inner size, but
					// never less than its minimum width.
					float requiredSize = Mathf.Max(minSize, (flexibleSize > 0f) ? size : preferredSize);

					float clampedSize = Mathf.Clamp(innerSize, minSize, requiredSize);
					float startOffset = GetStartOffset(axis, clampedSize);
					float offset = 0;

					if (requiredSize > size)
					{
						// Wraps a fully scrolled-out child back to the right edge. For example,
						// with width 100 and a child 150 wide, scrollPos runs from 0 to -150 over
						// 7.5 seconds and then jumps to 100.
						if (scrollPos < -requiredSize)
							scrollPos = size;

						requiresScrolling = true;
						offset = scrollPos;
					}
						
					
					SetChildAlongAxis(child, axis, startOffset + offset, requiredSize);
				}

				if (requiresScrolling != this.requiresScrolling)
				{
					// When nothing overflows any more, the position resets so a later overflow
					// starts unscrolled.
					if (!requiresScrolling)
						scrollPos = 0;
					
					this.requiresScrolling = requiresScrolling;
				}
			}
			else
			{
				float pos = (axis == 0 ? base.padding.left : base.padding.top);
				// Stacks children one after another along the axis. With no flexible children and
				// spare room, the stack start moves according to the alignment.
				if (base.GetTotalFlexibleSize(axis) == 0f && base.GetTotalPreferredSize(axis) < size)
				{
					pos = base.GetStartOffset(axis, base.GetTotalPreferredSize(axis) - (float)((axis == 0) ? base.padding.horizontal : base.padding.vertical));
				}
				float t = 0f;
				if (base.GetTotalMinSize(axis) != base.GetTotalPreferredSize(axis))
				{
					// Interpolates between the minimum and preferred sizes. For example, total min
					// 50, preferred 100 and size 75 give t = 0.5.
					t = Mathf.Clamp01((size - base.GetTotalMinSize(axis)) / (base.GetTotalPreferredSize(axis) - base.GetTotalMinSize(axis)));
				}
				float t2 = 0f;
				if (size > base.GetTotalPreferredSize(axis) && base.GetTotalFlexibleSize(axis) > 0f)
				{
					// Space beyond the preferred total is shared out in proportion to each child's
					// flexible size.
					t2 = (size - base.GetTotalPreferredSize(axis)) / base.GetTotalFlexibleSize(axis);
				}
				for (int i = 0; i < rectChildren.Count; i++)
				{
					RectTransform child = rectChildren[i];
					float minSize = LayoutUtility.GetMinSize(child, axis);
					float preferredSize = LayoutUtility.GetPreferredSize(child, axis);
					float flexibleSize = LayoutUtility.GetFlexibleSize(child, axis);
					if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
					{
						flexibleSize = Mathf.Max(flexibleSize, 1f);
					}
					float childSize = Mathf.Lerp(minSize, preferredSize, t);
					childSize += flexibleSize * t2;
					SetChildAlongAxis(child, axis, pos, childSize);
					pos += childSize + base.spacing;
				}
			}
		}
	}
}
