/*
 * Fades a ScrollRect's scrollbars out when the content nearly fits and back in when it no longer
 * does. Start waits until the end of the first frame, wraps each present scrollbar in
 * ScrollbarClass, and re-checks both on every scroll value change. A ScrollRect without either
 * scrollbar only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
public class AutoHideUIScrollbar : UnityEngine.EventSystems.UIBehaviour
{
	/// <summary>
	/// Scrollbar size is the visible fraction, so above 0.99 almost all content is visible.
	/// </summary>
	const float disableRange = 0.99f;

	UnityEngine.UI.ScrollRect scrollRect;
	ScrollbarClass scrollbarVertical;
	ScrollbarClass scrollbarHorizontal;

	System.Collections.IEnumerator Start()
	{
        //there is a bug where bar.size is not yet init, leading to one frame where there is no event
        //triggered
        yield return new UnityEngine.WaitForEndOfFrame();

        scrollRect = gameObject.GetComponent<UnityEngine.UI.ScrollRect>();
		if(scrollRect.verticalScrollbar != null)
		{
			scrollbarVertical = new ScrollbarClass(scrollRect.verticalScrollbar, true);	
			scrollRect.onValueChanged.AddListener((Vector2 value) => { scrollbarVertical.triggerCheckIfNeeded(); });
		}
		if(scrollRect.horizontalScrollbar != null)
		{
			scrollbarHorizontal = new ScrollbarClass(scrollRect.horizontalScrollbar, false);
			scrollRect.onValueChanged.AddListener((Vector2 value) => { scrollbarHorizontal.triggerCheckIfNeeded(); });
		}
	
		if(scrollbarVertical == null && scrollbarHorizontal == null)
		{
			Debug.LogWarning("Must have a horizontal or vertical scrollbar attached to the Scroll Rect for AutoHideUIScrollbar to work");
		}
	}

	class ScrollbarClass
	{
		public UnityEngine.UI.Scrollbar bar;
		public CanvasGroup canvasGroup;
		public bool active = true;
		bool vertical;

		public ScrollbarClass(UnityEngine.UI.Scrollbar bar, bool vertical)
		{
			this.bar = bar;
			this.vertical = vertical;
			canvasGroup = bar.GetComponent<CanvasGroup>();
			if(canvasGroup == null)
				canvasGroup = bar.gameObject.AddComponent<CanvasGroup>();

			// A scrollbar that starts out nearly full is hidden at once, without the fade.
			if(bar.size > disableRange)
			{
				active = false;
				bar.enabled = false;
				canvasGroup.alpha = 0f;
			}
		}

		public void triggerCheckIfNeeded()
		{
			// Both comparisons are strict, so a size of exactly 0.99 keeps the current state.
			if(active && bar.size > disableRange)
			{
				setActive(false);
			}
			else if(!active && bar.size < disableRange)
			{
				setActive(true);
			}
		}

		private void setActive(bool active)
		{
			// Stops any running fade so an enable and a disable never animate the same CanvasGroup
			// together.
			bar.StopAllCoroutines();
			if(!active)
				bar.StartCoroutine(animateDisable());
			else
				bar.StartCoroutine(animateEnable());

			this.active = active;
		}

		System.Collections.IEnumerator animateDisable()
		{
			bar.enabled = false;

			float t = 0f;
			while(t < 1f)
			{
				// Fades out in about a quarter second of unscaled time, so it still runs when time
				// is paused. The final alpha is set exactly after the loop.
				t += UnityEngine.Time.unscaledDeltaTime * 4f;
				canvasGroup.alpha = 1f - t;
				yield return null;
			}

			canvasGroup.alpha = 0f;
		}

		System.Collections.IEnumerator animateEnable()
		{
			bar.enabled = true;

			float t = 0f;
			while(t < 1f)
			{
				// Fades in twice as fast as the fade-out, in about an eighth of a second.
				t += UnityEngine.Time.unscaledDeltaTime * 8f;
				canvasGroup.alpha = t;
				yield return null;
			}
			canvasGroup.alpha = 1f;
		}
	}
}
