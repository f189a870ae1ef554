/*
 * Moves window frames off a rectangle given by this object's RectTransform. Each colliding-edge
 * flag names a side of the rectangle that frames are pushed past: above Top, below Bottom, right
 * of Right, left of Left. A frame moves only if it crosses every flagged side, and then only along
 * the axis needing the smaller move. resolveCollision tests the title bar, with margins scaled by
 * lossyScale.x. pushOut tests the whole frame without margins and also refuses moves that would
 * leave the screen.
 */
namespace Parkitect.UI
{
    using System;
    using UnityEngine;
    
    public class WindowCollisionResolverRect : WindowCollisionResolver
    {

        [Flags]
        public enum CollidingEdges
        {
            Top = 1,
            Left = 1 << 1,
            Bottom = 1 << 2,
            Right = 1 << 3
        }
        [EnumFlags]
        public CollidingEdges collidingEdges;

        public override void resolveCollision(UIWindowFrame windowFrame)
        {
            if (windowFrame.windowTitlebar == null)
                return;

            // Cleared by any flagged side that the frame does not cross. With no flags set it
            // stays true and the offset stays zero.
            bool IntersectsX = true;
            
            var moveOffset = Vector2.zero;
            var windowTitlebarCorners = new Vector3[4];
            windowFrame.windowTitlebar.rectTransform.GetWorldCorners(windowTitlebarCorners);

            var rectCorners = new Vector3[4];
            rectTransform.GetWorldCorners(rectCorners);

            // top
            if ((this.collidingEdges & CollidingEdges.Top) != 0)
            {
                // Compares the title bar's bottom with the rectangle's top; crossing it gives a
                // positive offset that lifts the bar onto that edge.
                if (windowTitlebarCorners[0].y < rectCorners[1].y)
                {
                    moveOffset.y = rectCorners[1].y - (windowTitlebarCorners[0].y);
                }
                else
                {
                    IntersectsX = false;
                }
            }

            //bottom
            if ((collidingEdges & CollidingEdges.Bottom) != 0)
            {
                // Compares the title bar's top with the rectangle's bottom; crossing it gives a
                // negative offset that drops the bar below that edge.
                if (windowTitlebarCorners[1].y > rectCorners[0].y)
                {
                    moveOffset.y = rectCorners[0].y - (windowTitlebarCorners[1].y);
                }
                else
                {
                    IntersectsX = false;
                }
            }

            // right
            if ((collidingEdges & CollidingEdges.Right) != 0)
            {
                // The right edge adds a 30-unit margin: the title bar's right side is pushed to 30
                // scaled units beyond the rectangle's right.
                if (windowTitlebarCorners[2].x < rectCorners[2].x + 30*transform.lossyScale.x)
                {
                    moveOffset.x = rectCorners[2].x - (windowTitlebarCorners[2].x) + 30*transform.lossyScale.x;
                }
                else
                {
                    IntersectsX = false;
                }
            }

            //left
            if ((collidingEdges & CollidingEdges.Left) != 0)
            {
                // The left edge uses a 15-unit margin: the title bar's left side is pushed to 15
                // scaled units before the rectangle's left.
                if (windowTitlebarCorners[0].x > rectCorners[0].x - 15*transform.lossyScale.x)
                {
                    moveOffset.x = rectCorners[0].x - (windowTitlebarCorners[0].x) - 15*transform.lossyScale.x;
                }
                else
                {
                    IntersectsX = false;
                }
            }

            if (!IntersectsX) return;

            // Keeps only the smaller move, and ties keep y. Example: Top|Right, with the
            // rectangle's top at 100 and right at 200, scale 1, and the bar's bottom at 90 and
            // right at 150. Then y is 10 and x is 80, so the bar moves up 10.
            if (Mathf.Abs(moveOffset.x) < Mathf.Abs(moveOffset.y))
            {
                moveOffset.y = 0f;
            }
            else
            {
                moveOffset.x = 0f;
            }

            windowFrame.transform.position += new Vector3(moveOffset.x,moveOffset.y);
        }


        public override void pushOut(UIWindowFrame windowFrame)
        {
            bool IntersectsX = true;

            var moveOffset = Vector2.zero;
            var windowCorners = new Vector3[4];
            // The whole frame's corners are used here, and this method does not check for a title
            // bar.
            windowFrame.rectTransform.GetWorldCorners(windowCorners);

            var rectCorners = new Vector3[4];
            rectTransform.GetWorldCorners(rectCorners);

            // top
            if ((this.collidingEdges & CollidingEdges.Top) != 0)
            {
                if (windowCorners[0].y < rectCorners[1].y)
                {
                    moveOffset.y = rectCorners[1].y - (windowCorners[0].y);
                }
                else
                {
                    IntersectsX = false;
                }
            }

            //bottom
            if ((collidingEdges & CollidingEdges.Bottom) != 0)
            {
                if (windowCorners[1].y > rectCorners[0].y)
                {
                    moveOffset.y = rectCorners[0].y - (windowCorners[1].y);
                }
                else
                {
                    IntersectsX = false;
                }
            }

            // right
            if ((collidingEdges & CollidingEdges.Right) != 0)
            {
                // Compares the frame's left (top-left x) with the rectangle's right, so the
                // frame's left edge lands on that side.
                if (windowCorners[1].x < rectCorners[2].x)
                {
                    moveOffset.x = rectCorners[2].x - (windowCorners[1].x);
                }
                else
                {
                    IntersectsX = false;
                }
            }

            //left
            if ((collidingEdges & CollidingEdges.Left) != 0)
            {
                // Compares the frame's right (top-right x) with the rectangle's left, so the
                // frame's right edge lands on that side.
                if (windowCorners[2].x > rectCorners[0].x)
                {
                    moveOffset.x = rectCorners[0].x - windowCorners[2].x;
                }
                else
                {
                    IntersectsX = false;
                }
            }

            if (!IntersectsX) return;

            //limit to screen borders
            if (windowCorners[1].x + moveOffset.x < 0f || windowCorners[2].x + moveOffset.x > Screen.width)
            {
                moveOffset.x = 0;
            }

            // The same check applies vertically against 0 and Screen.height.
            if (windowCorners[0].y + moveOffset.y < 0f || windowCorners[1].y + moveOffset.y > Screen.height)
            {
                moveOffset.y = 0;
            }

            // The smaller move still wins, but an axis already zero never cancels the other. If x
            // was cancelled by the screen check, the y move is kept even though it is larger.
            if (Mathf.Abs(moveOffset.x) < Mathf.Abs(moveOffset.y))
            {
                if (moveOffset.x != 0)
                {
                    moveOffset.y = 0f;
                }
            }
            else if(moveOffset.y != 0)
            {
                moveOffset.x = 0f;
            }

            windowFrame.transform.position += new Vector3(moveOffset.x,moveOffset.y);
        }
    }
}
