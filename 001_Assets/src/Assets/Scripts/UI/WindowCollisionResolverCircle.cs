/*
 * Moves window frames out of a circle centred on this object's RectTransform, whose radius is
 * scaled by lossyScale.x. The colliding-edge flags choose which point of the frame to test.
 * Dragging tests a title bar corner shifted horizontally, while creating or resizing tests a
 * corner of the whole frame. If that point lies inside the circle, the frame moves away from the
 * centre along the line to the point, by the overlap distance.
 */
namespace Parkitect.UI
{
    using System;
    using UnityEngine;

    public class WindowCollisionResolverCircle : WindowCollisionResolver
    {
        /// <summary>
        /// Edges can be combined, but only four two-edge pairs act, checked in this order:
        /// bottom-right, bottom-left, top-right, top-left. For example, Bottom|Right|Top is handled
        /// as bottom-right, and a single edge does nothing.
        /// </summary>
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
        /// <summary>
        /// Given in unscaled units and multiplied by lossyScale.x before use.
        /// </summary>
        public float radius;

        public override void resolveCollision(UIWindowFrame windowFrame)
        {
            if (windowFrame.windowTitlebar == null)
                return;

            var corners = new Vector3[4];
            // GetWorldCorners fills the array clockwise from bottom-left: bottom-left, top-left,
            // top-right, bottom-right.
            windowFrame.windowTitlebar.rectTransform.GetWorldCorners(corners);
            
            //figure out which corner we want to check
            var checkPoint = Vector3.zero;

            if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
            {
                // Bottom-right tests a point 30 units left of the title bar's top-right corner.
                checkPoint = corners[2] - Vector3.right * 30;
            }
            else if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Left) != 0) //bottom left
            {
                // Bottom-left tests a point 15 units right of the title bar's top-left corner.
                checkPoint = corners[1] + Vector3.right * 15;
            }
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Right) != 0) //top right
            {
                // Top-right tests a point 30 units left of the title bar's bottom-right corner.
                checkPoint = corners[3] - Vector3.right * 30;
            }
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Left) != 0) // top left
            {
                // Top-left tests a point 15 units right of the title bar's bottom-left corner.
                checkPoint = corners[0] + Vector3.right * 15;
            }
            else
            {
                return;
            }

            var distToCenter = checkPoint - rectTransform.position;
            // Example: radius 100, scale 1 and a point 80 from the centre give an overlap of 20,
            // so the frame moves 20 outward. A point exactly at the centre normalizes to zero, so
            // the frame does not move.
            var overlap = radius * transform.lossyScale.x - distToCenter.magnitude;
            if (overlap > 0f)
            {
                windowFrame.transform.position += distToCenter.normalized*overlap;
            }
        }

        public override void pushOut(UIWindowFrame windowFrame)
        {
            if (windowFrame.windowTitlebar == null)
                return;

            var corners = new Vector3[4];
            // Uses the whole frame's corners, not the title bar's, and applies no horizontal
            // shift.
            windowFrame.rectTransform.GetWorldCorners(corners);

            //figure out which corner we want to check
            var checkPoint = Vector3.zero;

            if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Right) != 0)
            {
                // Bottom-right tests the frame's top-left corner.
                checkPoint = corners[1];
            }
            else if ((collidingEdges & CollidingEdges.Bottom) != 0 && (collidingEdges & CollidingEdges.Left) != 0) //bottom left
            {
                // Bottom-left tests the frame's top-right corner.
                checkPoint = corners[2];
            }
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Right) != 0) //top right
            {
                // Top-right tests the frame's bottom-left corner.
                checkPoint = corners[0];
            }
            else if ((collidingEdges & CollidingEdges.Top) != 0 && (collidingEdges & CollidingEdges.Left) != 0) // top left
            {
                // Top-left tests the frame's bottom-right corner.
                checkPoint = corners[3];
            }
            else
            {
                return;
            }

            var distToCenter = checkPoint - rectTransform.position;
            // Uses the same overlap rule as resolveCollision: a positive overlap pushes the frame
            // outward from the centre.
            var overlap = radius * transform.lossyScale.x - distToCenter.magnitude;
            if (overlap > 0f)
            {
                windowFrame.transform.position += distToCenter.normalized*overlap;
            }
        }
    }
}
