/*
 * Drives the toggle button's look: it fades between faded and full opacity on hover, and stays
 * fully opaque while the alert counter is active. It can bounce once for a new notification, and
 * it can loop an expanding, fading alert ring. NotificationBar calls the animation methods, and
 * the button's own coroutine handles are used to keep any animation from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class NotificationBarToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float fadedAlpha = 0.25f;

        [SerializeField]
        private GameObject alertCounter;

        [SerializeField]
        private Image alertBackground;

        private Coroutine animateCoroutine;

        private Coroutine fadeAlphaCoroutine;

        private Coroutine alertBackgroundCoroutine;

        private CanvasGroup canvasGroup;

        private bool hovered;

        /// <summary>
        /// Alpha the button eases toward each frame, set by hover enter and exit.
        /// </summary>
        private float targetAlpha = fadedAlpha;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = fadedAlpha;

            alertBackground.gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            targetAlpha = 1;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            targetAlpha = fadedAlpha;
        }

        public void animateNewNotification()
        {
            // Further calls are ignored while a bounce is running, so notifications that come
            // quickly don't stack animations.
            if (animateCoroutine == null)
            {
                animateCoroutine = StartCoroutine(animate());
            }
        }

        private IEnumerator animate()
        {
            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.deltaTime * 6f);
                // Scale is 1 + sin(πt)/8: 1 at t=0, 1.125 at t=0.5, and back to 1 at t=1, over
                // about 1/6 s of scaled time.
                gameObject.transform.localScale = Vector3.one + Vector3.one * 1f / 8 * Mathf.Sin(Mathf.PI * t);

                yield return null;
            }

            animateCoroutine = null;
        }

        private void Update()
        {
            float target = targetAlpha;
            // An active alert counter overrides hover, so the button stays fully visible.
            if (alertCounter.activeSelf)
            {
                target = 1;
            }

            // Moves a fraction of the way each frame: at 60 fps about a third of the remaining
            // gap, so alpha settles smoothly whatever the frame rate.
            float alpha = Mathf.Lerp(canvasGroup.alpha, target, Time.deltaTime * 20);
            canvasGroup.alpha = alpha;
        }

        public void startAnimateAlertBackground()
        {
            // Only one pulse loop runs; repeated starts do nothing.
            if (alertBackgroundCoroutine == null)
            {
                alertBackgroundCoroutine = StartCoroutine(animateAlertBackground());
            }
        }

        public void stopAnimateAlertBackground()
        {
            if (alertBackgroundCoroutine != null)
            {
                StopCoroutine(alertBackgroundCoroutine);
                // Hides the ring, since stopping the loop leaves it at whatever alpha and scale it
                // had reached.
                alertBackground.gameObject.SetActive(false);

                alertBackgroundCoroutine = null;
            }
        }

        private IEnumerator animateAlertBackground()
        {
            alertBackground.gameObject.SetActive(true);

            // Runs until stopAnimateAlertBackground; each pulse takes 2 s of unscaled time,
            // growing from 0 to full scale as it fades from opaque to clear.
            while (true)
            {
                float t = 0;
                while (t < 1)
                {
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 2f);

                    var color = alertBackground.color;
                    color.a = 1 - t;
                    alertBackground.color = color;

                    alertBackground.transform.localScale = Vector3.one * t;

                    yield return null;
                }
            }
        }
    }
}
