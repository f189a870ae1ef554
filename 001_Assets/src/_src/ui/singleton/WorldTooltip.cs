/*
 * Anchors a UI tooltip to a point in the world and animates it in and out. On Awake it starts
 * hidden, registers with WorldTooltipController and moves under the world overlay. Each Update
 * projects the anchor to the screen, applies the offset and records a depth that the controller
 * sorts by. show, hide and kill scale the panel through coroutines, and two flags stop a repeated
 * call from restarting an animation that is already heading the same way.
 */
using System;
using System.Collections;
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.UI
{
	public class WorldTooltip : MonoBehaviour
	{
		public UIEdgeArrow edgeArrow;

		public UnityEngine.UI.Text tooltipText;

		protected Vector3 targetScale = Vector3.one;

		public bool collapsible
		{
			get;
			private set;
		}

		public bool clampToScreenBounds
		{
			get;
			set;
		}

		public Vector3 screenOffset
		{
			get;
			set;
		}

		public Vector3 worldPosition
		{
			get;
			private set;
		}

		public float depth
		{
			get;
			private set;
		}

		protected RectTransform rectTransform
		{
			get;
			private set;
		}

		protected bool isAnimating;

		protected virtual void Awake()
		{
			// This default puts the panel 40 pixels above the projected anchor.
			this.screenOffset = Vector3.up * 40f;
			this.rectTransform = base.GetComponent<RectTransform>();
			base.gameObject.SetActive(false);
			WorldTooltipController.Instance.add(this);
			this.rectTransform.SetParent(UIWorldOverlayController.Instance.rectTransform, false);
		}

		protected virtual void Start()
		{
		}

		protected virtual void Update()
		{
			this.updatePosition();
		}

		private void OnDestroy()
		{
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			WorldTooltipController.Instance.remove(this);
		}

		private void updatePosition()
		{
			Vector3 screenPosition = Camera.main.WorldToScreenPoint(this.worldPosition);
			this.rectTransform.position = screenPosition + this.screenOffset;
			if (this.clampToScreenBounds)
			{
				this.rectTransform.ClampToScreenBounds();
			}
			// The arrow aims at the screen point without the offset, so it keeps pointing at the
			// anchor.
			this.edgeArrow.setPointTo(screenPosition);
			float magnitude = (this.worldPosition - Camera.main.transform.position).magnitude;
			// Negated distance gives nearer tooltips a larger depth, so the controller's ascending
			// sort puts them last and draws them on top.
			this.depth = -magnitude;
		}

		public void setData(Vector3 worldPosition, string text)
		{
			this.worldPosition = worldPosition;
			this.tooltipText.text = text;
		}

		public void setCollapsible(bool collapsible)
		{
			this.collapsible = collapsible;
			if (collapsible)
			{
				WorldTooltipController.Instance.addCollapsible(this);
			}
			else
			{
				WorldTooltipController.Instance.removeCollapsible(this);
			}
		}

		public void show()
		{
			// A tooltip that is in the middle of hiding passes this check, so show reverses the
			// hide.
			if (this.showAnimationRunning || (base.gameObject.activeSelf && !this.hideAnimationRunning))
			{
				return;
			}
			// The object is activated before the coroutine starts because an inactive object
			// cannot run one.
			base.gameObject.SetActive(true);
			base.StopAllCoroutines();
			base.StartCoroutine(this.animateShow());
		}

		public void showInstantly()
		{
			this.isAnimating = false;
			this.showAnimationRunning = false;
			this.hideAnimationRunning = false;
			base.StopAllCoroutines();
			this.rectTransform.localScale = this.targetScale;
			base.gameObject.SetActive(true);
			this.updatePosition();
		}

		public void hide()
		{
			if (this.hideAnimationRunning || !base.gameObject.activeSelf)
			{
				return;
			}
			// With an inactive parent no coroutine can run, so the tooltip is deactivated at once.
			if (!base.gameObject.activeInHierarchy)
			{
				base.gameObject.SetActive(false);
				return;
			}
			base.StopAllCoroutines();
			base.StartCoroutine(this.animateHide(false));
		}

		public void kill()
		{
			if (!base.gameObject.activeInHierarchy)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			base.StopAllCoroutines();
			base.StartCoroutine(this.animateHide(true));
		}

		private IEnumerator animateShow()
		{
			this.showAnimationRunning = true;
			this.hideAnimationRunning = false;
			this.isAnimating = true;
			this.updatePosition();
			// Scale (0, 1, 0) flattens x to zero; t grows by 5 per unscaled second, so the pop-in
			// takes about 0.2 s, eased by Mathfx.Berp.
			Vector3 scaleFrom = new Vector3(0f, 1f, 0f);
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
				this.rectTransform.localScale = Mathfx.Berp(scaleFrom, this.targetScale, t);
				yield return null;
			}
			this.rectTransform.localScale = this.targetScale;
			this.isAnimating = false;
			this.showAnimationRunning = false;
			yield break;
		}

		private IEnumerator animateHide(bool kill = false)
		{
			this.showAnimationRunning = false;
			this.hideAnimationRunning = true;
			this.isAnimating = true;
			// Starting from the current scale means a hide that interrupts show shrinks from
			// wherever the panel got to; at 10 per second it lasts about 0.1 s.
			Vector3 scaleFrom = this.rectTransform.localScale;
			Vector3 scaleTo = new Vector3(0f, 1f, 0f);
			float t = 0f;
			while (t < 1f)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);
				this.rectTransform.localScale = Vector3.Lerp(scaleFrom, scaleTo, t);
				yield return null;
			}
			if (kill)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
			this.isAnimating = false;
			this.hideAnimationRunning = false;
			yield break;
		}

		public void setColor(Color color)
		{
			this.edgeArrow.setColor(color);
		}

		private bool showAnimationRunning;

		private bool hideAnimationRunning;
	}
}
