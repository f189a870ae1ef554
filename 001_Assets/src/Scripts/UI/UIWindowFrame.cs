/*
 * Wraps a UIWindow content object in a draggable, resizable, pinnable window frame, and drives its
 * fades, placement and stored size. setContent is the entry point after creation: it reparents the
 * content, reads the UIWindowSettings component (adding one if absent), closes other windows that
 * share a mask bit, sizes the content through a LayoutElement, and restores or centers the
 * position. UIWindowResizer and UIWindowTitlebar, found among the children in Awake, call back
 * into resize, saveSettings and close, while UIWindowsController handles stacking, collisions and
 * the window list. Position and size are stored in Settings under the name from getName, so
 * setContent must run before resize, saveSettings or getName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	/// <summary>
	/// A press anywhere on the frame raises the window, while pointer enter and exit only change
	/// opacity when the window is pinned.
	/// </summary>
	public class UIWindowFrame : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Signature for onClose subscribers, which receive the frame being closed.
		/// </summary>
		public delegate void OnCloseHandler( UIWindowFrame windowFrame );

		public RectTransform contentHolderTransform;
		public RectTransform buttonContentHolderTransform;
		public Button pinButton;
		public Sprite pinSprite;
		public Sprite pinnedSprite;
		public Text titleText;
		/// <summary>
		/// Background tint that onForemostChanged fades in; the colour to fade back to is read from
		/// the Image in Awake.
		/// </summary>
		public Color foremostBackgroundColor;

		private Image backgroundImage;
		private UIWindow windowContent;
		private UIWindowResizer resizer;

		private string title;
		private string subtitle;

		private LayoutElement contentLayoutElement;

		private Color normalBackgroundColor;
			
		/// <summary>
		/// Guards close so onClose and the controller removal happen once, even if close is called
		/// repeatedly.
		/// </summary>
		private bool isClosing = false;
		/// <summary>
		/// Tracks hide/show state; animateClose also reads it to skip the shrink animation for a
		/// hidden window.
		/// </summary>
		private bool isHidden = false;

		/// <summary>
		/// Kept so a new foreground change can stop the running background fade before starting
		/// another.
		/// </summary>
		private Coroutine backgroundColorFadeCoroutine;

		public event OnCloseHandler onClose;

		public RectTransform rectTransform { get; private set; }

		public UIWindowSettings windowSettings { get; private set; }

		public UIWindowTitlebar windowTitlebar { get; private set; }

		public CanvasGroup canvasGroup { get; private set; }

		/// <summary>
		/// Toggled by pin; a pinned window rests at half opacity (see getTargetAlpha).
		/// </summary>
		public bool pinned { get; private set; }

		/// <summary>
		/// Needs an Image and a CanvasGroup on this object, and a UIWindowResizer and
		/// UIWindowTitlebar below it. The original background colour is captured here, before any
		/// fade changes it.
		/// </summary>
		void Awake()
		{
			this.resizer = GetComponentInChildren<UIWindowResizer>();
			this.windowTitlebar = GetComponentInChildren<UIWindowTitlebar>();

			this.rectTransform = GetComponent<RectTransform>();
			this.canvasGroup = GetComponent<CanvasGroup>();

			this.backgroundImage = GetComponent<Image>();
			this.normalBackgroundColor = this.backgroundImage.color;

			// The open fade starts immediately, so alpha stays 0 until the first end of frame.
			StartCoroutine( animateOpen() );
		}

		/// <summary>
		/// Keeps part of a window reachable rather than the whole window on screen. GetWorldCorners
		/// fills bottom-left, top-left, top-right, bottom-right, and the values are compared
		/// directly with Screen sizes as pixels. The right edge stays at least 35 from screen x 0,
		/// the top edge at least 15 above the bottom, the left edge at most Screen.width - 20, and
		/// the top edge no higher than the screen top. Example: a top-right corner at x 10 shifts
		/// the window 25 to the right.
		/// </summary>
		public void limitToScreenBounds()
		{
			Vector3[] corners = new Vector3[4];
			this.rectTransform.GetWorldCorners( corners );

			Vector3 position = transform.position;
			if( corners[2].x < 35 )
			{
				position.x += 35 - corners[2].x;
			}
			if( corners[2].y < 15 )
			{
				position.y += 15 - corners[2].y;
			}
			if( corners[1].x > Screen.width - 20 )
			{
				position.x += Screen.width - 20 - corners[1].x;
			}
			if( corners[1].y > Screen.height )
			{
				position.y += Screen.height - corners[1].y;
			}

			transform.position = position;
		}

		/// <summary>
		/// Moves the window so its pivot lands on screenPosition (z is left as it is), then
		/// rebuilds layout so the corner checks use the current size.
		/// </summary>
		public void setToScreenPosition( Vector3 screenPosition )
		{
			float deltaX = screenPosition.x - transform.position.x;
			float deltaY = screenPosition.y - transform.position.y;

			this.transform.position += new Vector3( deltaX, deltaY, 0 );

			LayoutRebuilder.ForceRebuildLayoutImmediate( this.rectTransform );

			// Bounds are applied again after the controller pushes the window off other windows,
			// since that push can move it off screen.
			this.pushIntoScreenBounds();
			UIWindowsController.Instance.pushOutOfColliders( this );
			this.pushIntoScreenBounds();
		}

		/// <summary>
		/// Unlike limitToScreenBounds, this clamps the whole rectangle: bottom-left to at least
		/// (0,0) and top-right to at most the screen size. Example: a bottom-left x of -30 moves
		/// the window 30 to the right.
		/// </summary>
		private void pushIntoScreenBounds()
		{
			Vector3[] corners = new Vector3[4];
			this.rectTransform.GetWorldCorners( corners );

			Vector3 position = transform.position;
			if( corners[0].x < 0 )
			{
				position.x += -corners[0].x;
			}
			if( corners[0].y < 0 )
			{
				position.y += -corners[0].y;
			}
			if( corners[2].x > Screen.width )
			{
				position.x += Screen.width - corners[2].x;
			}
			if( corners[2].y > Screen.height )
			{
				position.y += Screen.height - corners[2].y;
			}

			transform.position = position;
		}

		/// <summary>
		/// Call once after creation; later members rely on windowContent, windowSettings and
		/// contentLayoutElement, which are set here.
		/// </summary>
		public void setContent( UIWindow windowContent )
		{
			this.windowContent = windowContent;

			// try to find position in stored window settings first
			bool isSettingsFound = false;
			// A zero stored position counts as no stored position. In that case isSettingsFound
			// becomes true and the window is centered at the end, once its size is known.
			WindowSettings windowSettings = Settings.Instance.getWindowSettings( getName() );
			if( windowSettings.position != Vector2.zero ) 
			{
				this.rectTransform.anchoredPosition = windowSettings.position;
			}
			else isSettingsFound = true;

			// remove the content's content size fitter, the window frame takes care of that
			ContentSizeFitter contentSizeFitter = windowContent.GetComponent<ContentSizeFitter>();
			if( contentSizeFitter != null )
			{
				Destroy( contentSizeFitter );
			}		

			// move content to holder
			windowContent.rectTransform.SetParent( this.contentHolderTransform, false );

			// hide resize grip when window is not resizeable
			this.windowSettings = windowContent.GetComponent<UIWindowSettings>();
			if( this.windowSettings != null )
			{
				// A resizeability of 0 (neither flag set) hides the grip.
				if( this.windowSettings.resizeability == 0 )
				{
					this.resizer.gameObject.SetActive( false );
				}

				if( !this.windowSettings.pinnable )
				{
					this.pinButton.gameObject.SetActive( false );
				}

				// The title field is used as a localisation key.
				setTitle( I18N.GetString( this.windowSettings.title ) );

				// close other windows if they're in the same mask (= category)
				IList<UIWindowFrame> existingWindows = UIWindowsController.Instance.getWindows();
				// Any shared mask bit closes the other window: masks 1 and 2 both stay open, while
				// masks 3 and 1 share bit 1. A mask of 0 closes nothing. Iterating from the end
				// keeps the unvisited indices valid if close removes a window from this list.
				for( int i = existingWindows.Count - 1; i >= 0; --i )
				{
					UIWindowFrame existingWindow = existingWindows[i];
					if( existingWindow == this )
					{
						continue;
					}

					if( (existingWindow.windowSettings.mask & this.windowSettings.mask) != 0 )
					{
						existingWindow.close();
					}
				}
			}
			else
			{
				// Content without settings gets defaults, so later code can read windowSettings
				// without null checks; no same-mask closing happens in this case.
				this.windowSettings = windowContent.gameObject.AddComponent<UIWindowSettings>();
			}

			this.contentLayoutElement = windowContent.gameObject.GetComponent<LayoutElement>();
			if( this.contentLayoutElement == null )
			{
				this.contentLayoutElement = windowContent.gameObject.AddComponent<LayoutElement>();
			}

			// use predefined size for window when this is not determined by the content
			if( this.windowSettings.contentDeterminesWindowSize )
			{
				this.updateMinimumWindowSize();
			}
			else
			{
				// The minimum size comes from the content's sizeDelta, rounded; the preferred size
				// is only taken from it when the rounded value is positive.
				this.contentLayoutElement.minWidth = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x );
				this.contentLayoutElement.minHeight = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y );

				if( Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x ) > 0 )
				{
					this.contentLayoutElement.preferredWidth = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x );
				}
				if( Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y ) > 0 )
				{
					this.contentLayoutElement.preferredHeight = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y );
				}

				// if window is horizontally resizeable, use last known (or default) width
				if( (this.windowSettings.resizeability & UIWindowSettings.Resizeability.Horizontal) != 0 )
				{
					// windowSettings here is the stored WindowSettings local, not the component
					// property. The stored width is capped at the controller width minus 20 and
					// raised to at least minWidth; e.g. min 300, stored 900 and controller width
					// 800 give 780.
					this.contentLayoutElement.preferredWidth = Mathf.Max( this.contentLayoutElement.minWidth, Mathf.Min( windowSettings.size.x, UIWindowsController.Instance.rectTransform.rect.width - 20) );
				}

				// if window is vertically resizeable, use last known (or default) height
				if( (this.windowSettings.resizeability & UIWindowSettings.Resizeability.Vertical) != 0 )
				{
					// Same clamping for height, against the controller height minus 20.
					this.contentLayoutElement.preferredHeight = Mathf.Max( this.contentLayoutElement.minHeight, Mathf.Min( windowSettings.size.y, UIWindowsController.Instance.rectTransform.rect.height - 20) );
				}

				if( this.windowSettings.hasMaxWidth )
				{
					// The max caps are applied after the stored size; e.g. 780 with maxWidth 600
					// becomes 600.
					this.contentLayoutElement.preferredWidth = Mathf.Min( this.contentLayoutElement.preferredWidth, this.windowSettings.maxWidth );
				}

				if( this.windowSettings.hasMaxHeight )
				{
					this.contentLayoutElement.preferredHeight = Mathf.Min( this.contentLayoutElement.preferredHeight, this.windowSettings.maxHeight );
				}
			}

			// trigger onAttachedToWindowFrame event in window
			windowContent.onAttachedToWindowFrame( this );

			// center the window if its position isn't stored in its window settings
			if( isSettingsFound )
			{
				centerToScreen();
			}
		}

		/// <summary>
		/// Rebuilds layout first so rect.size is current. The x offset subtracts half the width and
		/// the y offset adds half the height; with a 1920x1080 controller and a 400x300 window, the
		/// anchored position is (760, 690).
		/// </summary>
		public void centerToScreen()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate( this.rectTransform );

			Vector2 center = UIWindowsController.Instance.rectTransform.rect.size / 2f;
			center.x -= this.rectTransform.rect.size.x / 2f;
			center.y += this.rectTransform.rect.size.y / 2f;

			this.rectTransform.anchoredPosition = center;

		}

		/// <summary>
		/// Applies a drag delta from UIWindowResizer. x widens the window, while y is subtracted,
		/// so a pointer moving down (negative local y) makes it taller. Deltas that would go under
		/// the minimum are clipped: preferred width 400, min 250 and delta x -200 become -150,
		/// ending at 250; height 300, min 200 and delta y 150 become 100, ending at 200. Each call
		/// saves settings.
		/// </summary>
		public void resize( Vector2 deltaSize )
		{
			if( this.contentLayoutElement.preferredWidth + deltaSize.x < this.contentLayoutElement.minWidth )
			{
				deltaSize.x = this.contentLayoutElement.minWidth - this.contentLayoutElement.preferredWidth;
			}

			if( this.contentLayoutElement.preferredHeight - deltaSize.y < this.contentLayoutElement.minHeight )
			{
				deltaSize.y = this.contentLayoutElement.preferredHeight - this.contentLayoutElement.minHeight;
			}

			this.contentLayoutElement.preferredWidth += deltaSize.x;
			this.contentLayoutElement.preferredHeight -= deltaSize.y;

			if( this.windowSettings.hasMaxWidth )
			{
				this.contentLayoutElement.preferredWidth = Mathf.Min( this.contentLayoutElement.preferredWidth, this.windowSettings.maxWidth );
			}

			if( this.windowSettings.hasMaxHeight )
			{
				this.contentLayoutElement.preferredHeight = Mathf.Min( this.contentLayoutElement.preferredHeight, this.windowSettings.maxHeight );
			}

			saveSettings();
		}

		/// <summary>
		/// Only acts for content-sized windows. Setting the LayoutElement values to -1 clears these
		/// overrides, so the forced rebuild lets the content report its own size, which then
		/// becomes the new minimum and preferred size.
		/// </summary>
		public void updateMinimumWindowSize()
		{
			if( !this.windowSettings.contentDeterminesWindowSize )
			{
				return;
			}

			this.contentLayoutElement.minWidth = -1;
			this.contentLayoutElement.minHeight = -1;
			this.contentLayoutElement.preferredWidth = -1;
			this.contentLayoutElement.preferredHeight = -1;

			LayoutRebuilder.ForceRebuildLayoutImmediate( this.rectTransform );

			this.contentLayoutElement.minWidth = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x );
			this.contentLayoutElement.minHeight = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y );

			if( Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x ) > 0 )
			{
				this.contentLayoutElement.preferredWidth = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.x );
			}
			if( Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y ) > 0 )
			{
				this.contentLayoutElement.preferredHeight = Mathf.RoundToInt( windowContent.rectTransform.sizeDelta.y );
			}
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			UIWindowsController.Instance.bringWindowToFront( this );
		}

		/// <summary>
		/// Searches inactive children as well and opens the first tab whose tabTag equals tag; if
		/// nothing matches, nothing happens.
		/// </summary>
		public void openTabByTag( string tag )
		{
			UITabGroup tabGroup = GetComponentInChildren<UITabGroup>();
			if( tabGroup == null )
			{
				Debug.LogWarning( "This window doesn't have a UITabGroup component, can't open tab by tag." );
				return;
			}

			UITabSettings[] tabSettings = GetComponentsInChildren<UITabSettings>( true );
			foreach( UITabSettings tab in tabSettings )
			{
				if( tab.tabTag.Equals( tag ) )
				{
					tabGroup.openTab( tab.transform );

					break;
				}
			}
		}

		public void OnPointerEnter( PointerEventData eventData )
		{
			if( this.pinned )
			{
				// Pinned windows become fully opaque under the pointer and return to
				// getTargetAlpha on exit, each over 0.2 seconds.
				StartCoroutine( this.animateFadeTo( 1f, 0.2f ) );
			}
		}

		public void OnPointerExit( PointerEventData eventData )
		{
			if( this.pinned )
			{
				StartCoroutine( this.animateFadeTo( this.getTargetAlpha(), 0.2f ) );
			}
		}

		/// <summary>
		/// Fades the background between the normal and foremost colours, starting from the opposite
		/// end rather than the current colour. The previous fade is stopped so two coroutines never
		/// write the colour at once.
		/// </summary>
		public void onForemostChanged( bool isForemost )
		{
			Color fromColor = isForemost ? this.normalBackgroundColor : this.foremostBackgroundColor;
			Color toColor = isForemost ? this.foremostBackgroundColor : this.normalBackgroundColor;

			if( this.backgroundColorFadeCoroutine != null )
			{
				StopCoroutine( this.backgroundColorFadeCoroutine );
			}

			this.backgroundColorFadeCoroutine = StartCoroutine( this.animateFadeBackgroundColor( fromColor, toColor ) );
		}

		/// <summary>
		/// Resting opacity: 0.5 when pinned, otherwise 1. It is also the end value of highlight.
		/// </summary>
		public float getTargetAlpha()
		{
			if( this.pinned )
			{
				return 0.5f;
			}

			return 1f;
		}

		public void setTitle( string text )
		{
			this.title = text;

			updateWindowTitle();
		}

		public void setSubtitle( string text )
		{
			this.subtitle = text;

			updateWindowTitle();
		}

		/// <summary>
		/// A null title leaves the current text as the base. A non-empty subtitle is appended, e.g.
		/// title Shop and subtitle North give "Shop - North".
		/// </summary>
		private void updateWindowTitle()
		{
			if( this.title != null ) 
			{
				titleText.text = this.title;
			}

			if( this.subtitle != null && this.subtitle.Length > 0 )
			{
				titleText.text = titleText.text + " - " + this.subtitle;
			}
		}

		/// <summary>
		/// Toggles the pin rather than setting it, swaps the button sprite, and asks the controller
		/// to recompute the foremost window.
		/// </summary>
		public void pin()
		{
			this.pinned = !this.pinned;

			if( this.pinned )
			{
				this.pinButton.GetComponent<Image>().sprite = pinnedSprite;
			}
			else
			{
				this.pinButton.GetComponent<Image>().sprite = pinSprite;
			}

			UIWindowsController.Instance.updateForemostWindow();
		}

		/// <summary>
		/// onClose runs before the controller drops the window, and the GameObject is destroyed
		/// only when animateClose finishes.
		/// </summary>
		public void close()
		{
			if( this.isClosing )
			{
				return;
			}

			this.isClosing = true;

			if( onClose != null )
			{
				onClose( this );
			}

			UIWindowsController.Instance.removeWindow( this );

			StartCoroutine( animateClose() );
		}

		public void hide()
		{
			if( this.isHidden )
			{
				return;
			}

			this.isHidden = true;

			StartCoroutine( animateHide() );
		}

		public void show()
		{
			if( !this.isHidden )
			{
				return;
			}

			this.isHidden = false;

			StartCoroutine( animateShow() );
		}

		/// <summary>
		/// Writes into the entry that Settings returns for getName: the anchored position and the
		/// LayoutElement's preferred size, which setContent reads back the next time.
		/// </summary>
		public void saveSettings()
		{
			WindowSettings windowSettings = Settings.Instance.getWindowSettings( getName() );
			windowSettings.position = this.rectTransform.anchoredPosition;
			windowSettings.size = new Vector2( this.contentLayoutElement.preferredWidth, this.contentLayoutElement.preferredHeight );
		}

		/// <summary>
		/// Returns the name up to the first '(', e.g. ShopWindow(Clone) gives ShopWindow; a name
		/// without '(' is returned whole.
		/// </summary>
		public virtual string getName()
		{
			int end = this.windowContent.gameObject.name.IndexOf( "(" );
			if( end < 0 )
			{
				end = this.windowContent.gameObject.name.Length;
			}
			return this.windowContent.gameObject.name.Substring( 0, end );
		}

		/// <summary>
		/// SetAsFirstSibling puts each added button before those already in the holder.
		/// </summary>
		public void addTitlebarButton( GameObject titlebarButton )
		{
			titlebarButton.transform.SetParent( this.buttonContentHolderTransform, false );

			titlebarButton.transform.SetAsFirstSibling();
		}

		public void highlight()
		{
			StartCoroutine( this.animateHighlight() );
		}

		/// <summary>
		/// Two dips to 0.75 alpha at 0.1 seconds per step, ending at getTargetAlpha so a pinned
		/// window returns to half opacity.
		/// </summary>
		private IEnumerator animateHighlight()
		{
			float blinkDuration = 0.1f;

			yield return StartCoroutine( this.animateFadeTo( 0.75f, blinkDuration ) );
			yield return StartCoroutine( this.animateFadeTo( 1f, blinkDuration ) );
			yield return StartCoroutine( this.animateFadeTo( 0.75f, blinkDuration ) );
			yield return StartCoroutine( this.animateFadeTo( this.getTargetAlpha(), blinkDuration ) );
		}

		/// <summary>
		/// t advances by unscaled frame time divided by duration, so fades still run when the time
		/// scale is 0. Each frame lerps from the current alpha, which gives an eased approach, and
		/// the frame where t reaches 1 lands exactly on the target alpha. At 60 fps a 0.2 second
		/// fade takes about 12 frames.
		/// </summary>
		private IEnumerator animateFadeTo( float alpha, float duration = 0.2f )
		{
			float t = 0f;
			while( t < 1f )
			{
				t += Time.unscaledDeltaTime * 1f / duration;
				this.canvasGroup.alpha = Mathf.Lerp( this.canvasGroup.alpha, alpha, t );
				yield return null;
			}			
		}

		private IEnumerator animateClose()
		{
			// A hidden window is destroyed without animating.
			if( !this.isHidden )
			{
				// Switching the pivot to the center and shifting by half the size, right and down,
				// keeps the window in place while it scales toward its middle; this shift matches
				// a top-left pivot.
				this.rectTransform.pivot = new Vector2( 0.5f, 0.5f );
				this.rectTransform.localPosition += new Vector3( this.rectTransform.rect.size.x * 0.5f, -this.rectTransform.rect.size.y * 0.5f, 0 );

				float t = 0;
				while( t < 1f )
				{
					// A rate of 5 per second: the fade and shrink take 0.2 seconds.
					t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 5 );
					this.canvasGroup.alpha = 1f-t;
					this.transform.localScale = new Vector3( 1f-t, 1f-t, 1f-t );
					yield return null;
				}
			}

			Object.Destroy( this.gameObject );
		}

		private IEnumerator animateOpen()
		{
			this.canvasGroup.alpha = 0f;

			// Waiting for the end of the frame lets layout size the window before the controller
			// resolves overlaps with other windows.
			yield return new WaitForEndOfFrame();

			UIWindowsController.Instance.resolveWindowCollisions( this );

			float t = 0f;
			while( t < 1f )
			{
				// A rate of 10 per second gives a 0.1 second fade-in.
				t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 10 );
				this.canvasGroup.alpha = t;
				yield return null;
			}
		}

		private IEnumerator animateHide()
		{
			// Raycasts stop right away, so clicks pass through during and after the fade; show
			// turns them back on first.
			this.canvasGroup.blocksRaycasts = false;

			float t = 0f;
			while( t < 1f )
			{
				// A rate of 3 per second, about a third of a second, lerping from the current
				// alpha toward 0.
				t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 3 );
				this.canvasGroup.alpha = Mathf.Lerp( this.canvasGroup.alpha, 0, t );
				yield return null;
			}	
		}

		private IEnumerator animateShow()
		{
			this.canvasGroup.blocksRaycasts = true;

			float t = 0f;
			while( t < 1f )
			{
				t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 3 );
				this.canvasGroup.alpha = Mathf.Lerp( canvasGroup.alpha, 1, t );
				yield return null;
			}	
		}

		private IEnumerator animateFadeBackgroundColor( Color fromColor, Color toColor )
		{
			float t = 0f;
			while( t < 1f )
			{
				// A rate of 10 per second gives a 0.1 second colour fade.
				t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 10 );
				backgroundImage.color = Color.Lerp( fromColor, toColor, t );
				yield return null;
			}	
		}
	}
}
