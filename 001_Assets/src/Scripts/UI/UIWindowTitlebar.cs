/*
 * Drag handle for a window's titlebar: a press raises the window, a left-button drag moves it and
 * snaps its edges to other windows, and release resolves overlaps and saves the position. A
 * right-button release closes the window after saving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIWindowTitlebar : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Edges within 5 units snap; snapping also needs the pointer within 7.5 units of the press
		/// point.
		/// </summary>
		private const float snapDistance = 5f;

		private UIWindowFrame uiWindow;

		private Vector2 pointerDownLocalPosition;

		public RectTransform rectTransform { get; private set; }

		private bool pointerDown = false;

		void Awake()
		{
			this.rectTransform = GetComponent<RectTransform>();
			this.uiWindow = GetComponentInParent<UIWindowFrame>();
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			this.pointerDown = true;

			UIWindowsController.Instance.bringWindowToFront( this.uiWindow );

			RectTransformUtility.ScreenPointToLocalPointInRectangle( this.rectTransform, eventData.position, eventData.pressEventCamera, out this.pointerDownLocalPosition );
		}

		public void OnPointerUp( PointerEventData eventData )
		{
			this.pointerDown = false;

			UIWindowsController.Instance.resolveWindowCollisions( this.uiWindow );

			this.uiWindow.saveSettings();

			// Close window on right click
			if( eventData.button == PointerEventData.InputButton.Right )
			{
				this.uiWindow.close();
			}
		}

		public void OnDrag( PointerEventData eventData )
		{
			if( !pointerDown || eventData.button != PointerEventData.InputButton.Left )
			{
				return;
			}

			Vector2 localPointerPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle( this.rectTransform, eventData.position, eventData.pressEventCamera, out localPointerPosition);

			// The titlebar moves with the window, so the offset from the press point in its local
			// space is the movement since the last drag event.
			Vector2 delta = localPointerPosition - this.pointerDownLocalPosition;

			// Check for collisions with other windows and "snap" accordingly
			Vector3[] myCorners = new Vector3[4];
			this.uiWindow.rectTransform.GetWorldCorners( myCorners );

			Vector3[] theirCorners = new Vector3[4];

			IList<UIWindowFrame> windows = UIWindowsController.Instance.getWindows();
			for( int i = 0; i < windows.Count; ++i )
			{
				if( windows[i] == this.uiWindow )
				{
					continue;
				}

				windows[i].rectTransform.GetWorldCorners( theirCorners );

				// Corners are bottom-left, top-left, top-right, bottom-right. With vertical
				// overlap, this window's left edge can snap to the other's right edge, or its
				// right edge to the other's left. Example: a left edge at x 503 and the other's
				// right edge at 500 give a distance of -3, which moves the window flush. The
				// pointer-offset condition lets a faster drag pull free.
				float distance = theirCorners[3].x - myCorners[0].x;
				if( myCorners[1].y > theirCorners[3].y && myCorners[3].y < theirCorners[1].y )
				{
					if( Mathf.Abs( distance ) < snapDistance &&
					   Mathf.Abs( pointerDownLocalPosition.x - localPointerPosition.x ) < snapDistance * 1.5f )
					{
						delta.x = distance;
					}
					
					distance = theirCorners[0].x - myCorners[3].x;
					if( Mathf.Abs( distance ) < snapDistance &&
						Mathf.Abs( pointerDownLocalPosition.x - localPointerPosition.x ) < snapDistance * 1.5f )
					{
						delta.x = distance;
					}
				}

				// With horizontal overlap, this window's bottom snaps to the other's top, or its
				// top to the other's bottom. Later windows in the list overwrite earlier snaps.
				if( myCorners[3].x > theirCorners[0].x && myCorners[0].x < theirCorners[3].x )
				{
					distance = theirCorners[1].y - myCorners[3].y;
					if( Mathf.Abs( distance ) < snapDistance &&
						Mathf.Abs( pointerDownLocalPosition.y - localPointerPosition.y ) < snapDistance * 1.5f )
					{
						delta.y = distance;
					}

					distance = theirCorners[3].y - myCorners[1].y;
					if( Mathf.Abs( distance ) < snapDistance &&
						Mathf.Abs( pointerDownLocalPosition.y - localPointerPosition.y ) < snapDistance * 1.5f )
					{
						delta.y = distance;
					}
				}
			}
				
			this.uiWindow.rectTransform.anchoredPosition += delta;

			// Keeps part of the window reachable after the move.
			this.uiWindow.limitToScreenBounds();
		}
	}
}
