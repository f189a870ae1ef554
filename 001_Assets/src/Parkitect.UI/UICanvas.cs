/*
 * Wraps a Canvas, tagged with combinable flag categories. In Awake it registers itself with the
 * GameController when one exists. Showing and hiding switch the Canvas component on or off.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
	[RequireComponent(typeof(Canvas))]
	public class UICanvas : MonoBehaviour
	{
		[EnumFlags]
		public UICanvas.UICanvasTag uiCanvasTag;

		private Coroutine animateHideShowCoroutine;

		public Canvas canvas
		{
			get;
			private set;
		}

		public bool isVisible
		{
			get;
			private set;
		}

		public UICanvas()
		{
		}

		private void Awake()
		{
			this.isVisible = true;
			this.canvas = base.GetComponent<Canvas>();
			// With no GameController present, the canvas stays unregistered.
			if (GameController.Instance != null)
			{
				GameController.Instance.addUICanvas(this);
			}
		}

		public void setIsVisible(bool isVisible, bool animate = true)
		{
			// Calls with the current value do nothing.
			if (this.isVisible == isVisible)
			{
				return;
			}
			this.isVisible = isVisible;
			this.canvas.enabled = isVisible;
		}

		/// <summary>
		/// The values are powers of two, so several tags can be combined on one canvas.
		/// </summary>
		[Flags]
		public enum UICanvasTag
		{
			Menu = 1,
			Windows = 2,
			Notification = 4,
			WorldOverlay = 8,
			WorldSpace = 16,
			GameUI = 32
		}
	}
}
