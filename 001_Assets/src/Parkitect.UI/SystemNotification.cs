/*
 * A single on-screen notification. Start fades it in and keeps it for five unscaled seconds. It
 * then fades out while drifting up ten units and finally destroys its own GameObject. setValues
 * fills the header and content texts, or hides them when empty.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SystemNotification : MonoBehaviour
	{
		private const float fadeOutCountdown = 5f;

		private const float offsetDistance = 10f;

		[SerializeField]
		private Text headerText;

		[SerializeField]
		private Text contentText;

		private CanvasGroup canvasGroup;

		public RectTransform rectTransform
		{
			get;
			private set;
		}

		public SystemNotification()
		{
		}

		private void Awake()
		{
			this.canvasGroup = base.GetComponent<CanvasGroup>();
			this.rectTransform = base.GetComponent<RectTransform>();
		}

		private IEnumerator fadeOut(float countdownDuration)
		{
			// Unscaled time keeps the countdown running whatever the game's time scale is.
			yield return base.StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(countdownDuration));
			float startY = base.transform.position.y;
			float t = 0f;
			while (t < 1f)
			{
				// A rate of 2 per second gives a half-second fade-out.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);
				this.canvasGroup.alpha = 1f - t;
				Vector3 pos = base.transform.position;
				pos.y = Mathf.Lerp(startY, startY + 10f, t);
				base.transform.position = pos;
				yield return null;
			}
			Object.Destroy(base.gameObject);
		}

		private IEnumerator animate()
		{
			float t = 0f;
			while (t < 1f)
			{
				// A rate of 10 per second gives a fade-in of about 0.1 seconds before the
				// countdown starts.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);
				this.canvasGroup.alpha = t;
				yield return null;
			}
			yield return base.StartCoroutine(this.fadeOut(5f));
		}

		public void setValues(string header, string content)
		{
			if (!string.IsNullOrEmpty(header))
			{
				this.headerText.text = header;
			}
			else
			{
				// Null or empty strings hide the text object instead of leaving a blank line.
				this.headerText.gameObject.SetActive(false);
			}
			if (!string.IsNullOrEmpty(content))
			{
				this.contentText.text = content;
				return;
			}
			this.contentText.gameObject.SetActive(false);
		}

		private void Start()
		{
			base.StartCoroutine(this.animate());
		}
	}
}
