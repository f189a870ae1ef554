/*
 * Resize grip that turns pointer drags into UIWindowFrame.resize calls and switches the shared
 * cursor to its resize shape while hovered or dragged. The press point is recorded in the grip's
 * local space, and each drag sends the offset from it, with any axis the window settings don't
 * allow set to zero. Cursor changes go through the CursorManager singleton: the grip only replaces
 * DEFAULT with RESIZE, and only restores DEFAULT while RESIZE is showing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class UIWindowResizer : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
	{
		/// <summary>
		/// Assigned in the Inspector; it must be the frame this grip resizes.
		/// </summary>
		public UIWindowFrame uiWindow;

		private Vector2 pointerDownLocalPosition;

		private RectTransform rectTransform;

		private bool isHovered = false;
		private bool isDragging = false;

		void Awake()
		{
			this.rectTransform = GetComponent<RectTransform>();
		}

		/// <summary>
		/// Restores the default cursor if the grip is destroyed or disabled (setContent disables it
		/// for fixed-size windows) while RESIZE is showing.
		/// </summary>
		void OnDestroy()
		{
			if( ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE )
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType( CursorType.DEFAULT );
			}
		}

		void OnDisable()
		{
			if( ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE )
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType( CursorType.DEFAULT );
			}

			// Drag state is cleared only when the pointer was over the grip.
			if( this.isHovered )
			{
				this.isHovered = false;
				this.isDragging = false;
			}
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle( this.rectTransform, eventData.position, eventData.pressEventCamera, out this.pointerDownLocalPosition );

			this.isDragging = true;
		}

		public void OnDrag( PointerEventData eventData )
		{
			Vector2 localPointerPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle( this.rectTransform, eventData.position, eventData.pressEventCamera, out localPointerPosition);

			// Measured from the press point in the grip's own space, so if the grip moves with the
			// resized corner, each event adds only the movement since the last layout.
			Vector2 deltaSize = localPointerPosition - this.pointerDownLocalPosition;

			// If the window isn't horizontally resizeable, don't apply horizontal change
			if( (this.uiWindow.windowSettings.resizeability & UIWindowSettings.Resizeability.Horizontal ) == 0 )
			{
				deltaSize.x = 0;
			}

			// If the window isn't vertically resizeable, don't apply vertical change
			if( (this.uiWindow.windowSettings.resizeability & UIWindowSettings.Resizeability.Vertical ) == 0 )
			{
				deltaSize.y = 0;
			}

			this.uiWindow.resize( deltaSize );

			this.isDragging = true;
		}

		public void OnPointerEnter( PointerEventData eventData )
		{
			if( ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.DEFAULT )
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType( CursorType.RESIZE );
			}

			this.isHovered = true;
		}

		public void OnPointerExit( PointerEventData eventData )
		{
			// Leaving the grip mid-drag keeps the resize cursor until OnPointerUp.
			if( !this.isDragging && ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE )
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType( CursorType.DEFAULT );
			}

			this.isHovered = false;
		}

		public void OnPointerUp( PointerEventData eventData )
		{
			this.isDragging = false;

			if( ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.RESIZE )
			{
				ScriptableSingleton<CursorManager>.Instance.setCursorType( CursorType.DEFAULT );
			}
		}
	}
}
