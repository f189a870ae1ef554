/*
 * Shows a short-lived text bubble on the UI windows canvas. It opens by growing vertically, then
 * shrinks and destroys itself after a click outside its content or after five seconds of unscaled
 * time. The static launch methods instantiate the prefab and set the text, and one overload also
 * places it next to a RectTransform. positionTo sets the bubble beside a point with an arrow,
 * mirrors it to the left if it would pass the right screen edge, and then shifts it back inside
 * the screen. close uses isClosing so the close animation starts only once and replaces the open
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Parkitect.UI
{
	public class MessageBubble : MonoBehaviour
	{
		private const float showDurationSeconds = 5;

		[SerializeField]
		private Text messageText;

		[SerializeField]
		private Image background;

		[SerializeField]
		private RectTransform bubbleContentRectTransform;

		public RectTransform arrow;

		public RectTransform rectTransform { get; private set; }

		private float openedDuration;

		private bool isClosing;

		void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
			this.rectTransform.SetParent(UIWindowsController.Instance.transform, false);
			this.rectTransform.SetAsLastSibling();
			// Starts beyond the top-right screen corner, so the bubble stays out of view until
			// positionTo moves it.
			this.rectTransform.position = new Vector3(Screen.width + 100, Screen.height + 100);

			this.StartCoroutine(this.animateOpen());
		}

		void Update()
		{
			// A left or right click inside the content area keeps the bubble open; a click
			// anywhere else closes it.
			if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
			{
				if (!RectTransformUtility.RectangleContainsScreenPoint(this.bubbleContentRectTransform, Input.mousePosition))
				{
					this.close();
				}
			}

			// Unscaled time keeps the five-second timer running while the game is paused or
			// slowed.
			this.openedDuration += Time.unscaledDeltaTime;

			if (this.openedDuration > showDurationSeconds)
			{
				this.close();
			}
		}

		public void setText(string message)
		{
			this.messageText.text = message;
		}

		public void setTextColor(Color color)
		{
			this.messageText.color = color;
		}

		public void setBackgroundColor(Color color)
		{
			this.background.color = color;
			this.arrow.GetComponent<Image>().color = color;
		}

		public static MessageBubble launch(string message)
		{
			MessageBubble messageBubble = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.messageBubbleGO);
			messageBubble.setText(message);
			
			return messageBubble;
		}

		public static MessageBubble launch(RectTransform attachedTo, string message)
		{
			MessageBubble messageBubble = launch(message);
			messageBubble.positionTo(attachedTo);

			return messageBubble;
		}

		public void close()
		{
			// Repeated calls, from clicks and from the timeout in later frames, are ignored once
			// closing has begun.
			if (this.isClosing)
			{
				return;
			}
			
			this.isClosing = true;
			
			// Stops animateOpen so two coroutines do not both write localScale.
			this.StopAllCoroutines();
			this.StartCoroutine(this.animateClose());
		}

		private IEnumerator animateOpen()
		{
			Vector3 scale = this.rectTransform.localScale;

			float t = 0;
			while (t < 1)
			{
				// A factor of 6 makes the opening take about a sixth of a second.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime*6);

				scale.y = Mathfx.Berp(0, 1, t);
				this.rectTransform.localScale = scale;

				yield return null;
			}

			// Snaps all axes to exactly 1 once the animation ends.
			this.rectTransform.localScale = Vector3.one;
		}

		private IEnumerator animateClose()
		{
			Vector3 scale = this.rectTransform.localScale;

			float t = 0;
			while (t < 1)
			{
				// A factor of 20 collapses the height to zero in about 0.05 seconds, starting from
				// full height and ignoring any partial open scale.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime*20);

				scale.y = 1 - t;
				this.rectTransform.localScale = scale;

				yield return null;
			}

			Destroy(this.gameObject);
		}

		public void positionTo(RectTransform positionedToTransform)
		{
			Vector3[] corners = new Vector3[4];
			positionedToTransform.GetWorldCorners(corners);

			// Corner 0 is bottom-left and corner 2 is top-right, so their midpoint is the target's
			// centre; the half-width offset then moves the anchor point to the target's right
			// edge.
			Vector3 position = corners[0] + (corners[2] - corners[0]) / 2;
			float width = corners[2].x - corners[0].x;

			this.positionTo(position, Vector3.right * width / 2);
		}

		public void positionTo(Vector3 position)
		{
			this.positionTo(position, Vector3.right * 20);
		}

		public void positionTo(Vector3 position, Vector3 offset)
		{
			// Rebuilds the layout first so the content rect already has the width of the new text
			// when it is measured below.
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);

			// For example, a 200-wide content with a 10-wide arrow gives 100 + 10 = 110, which
			// keeps the content clear of the point with room for the arrow.
			float arrowXOffset = this.bubbleContentRectTransform.rect.width/2 + this.arrow.rect.width;

			// Adding the root-to-content difference puts the content's position, not the root's,
			// at the requested point.
			Vector3 locationPos = position + (this.rectTransform.position - this.bubbleContentRectTransform.transform.position);
			locationPos += offset;
			locationPos.x += arrowXOffset;

			this.rectTransform.position = locationPos;

			Vector3[] corners = new Vector3[4];
			this.bubbleContentRectTransform.GetWorldCorners(corners);
			// Corner 2 is top-right. Subtracting twice the offset and twice arrowXOffset mirrors
			// the bubble to the left of the point, and the arrow is flipped and re-anchored to the
			// content's right side.
			if (corners[2].x > Screen.width)
			{
				locationPos -= offset*2;
				locationPos.x -= arrowXOffset*2;
				this.rectTransform.position = locationPos;

				Vector3 scale = this.arrow.localScale;
				scale.y = -1;
				this.arrow.localScale = scale;

				Vector2 anchor = this.arrow.anchorMin;
				anchor.x = 1;
				this.arrow.anchorMin = anchor;
				this.arrow.anchorMax = anchor;

				Vector2 anchPos = this.arrow.anchoredPosition;
				anchPos.x = 5;
				this.arrow.anchoredPosition = anchPos;
			}

			// Reads the corners again after any mirroring, then moves the bubble by each
			// overshoot. For example, a top-left x of -30 adds 30 to x.
			this.bubbleContentRectTransform.GetWorldCorners(corners);
			if (corners[1].x < 0)
			{
				locationPos.x += 0 - corners[1].x;
			}
			if (corners[3].y < 0)
			{
				locationPos.y += 0 - corners[3].y;
			}
			if (corners[3].x > Screen.width)
			{
				locationPos.x += Screen.width - corners[3].x;
			}
			if (corners[1].y > Screen.height)
			{
				locationPos.y += Screen.height - corners[1].y;
			}

			this.rectTransform.position = locationPos;
		}
	}
}
