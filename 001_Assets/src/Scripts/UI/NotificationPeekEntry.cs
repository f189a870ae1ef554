/*
 * Animates the peek popup: setNotification styles it and then runs one coroutine that slides it
 * in, plays the type's sound, holds it, waits while it is hovered, and slides it out. isVisible is
 * true for that whole run, and NotificationBar polls it before showing the next queued
 * notification. A click is handled like a click on a list entry.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class NotificationPeekEntry : NotificationEntry, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public bool isVisible { get; private set; }

        private bool hovered;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();

            // Starts one width to the right and fully transparent, the same spot the slide-in
            // animation starts from.
            Vector2 pos = rectTransform.anchoredPosition;
            pos.x = rectTransform.rect.width;
            rectTransform.anchoredPosition = pos;
            canvasGroup.alpha = 0;
        }

        public override void setNotification(Notification notification)
        {
            base.setNotification(notification);

            // NotificationBar calls this only while isVisible is false, so one slide coroutine
            // runs at a time.
            StartCoroutine(animateSlideOut());
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            handleClick();
        }

        private IEnumerator animateSlideOut()
        {
            // Set before the first yield, so it is already true when StartCoroutine returns.
            isVisible = true;

            NotificationStyle style = NotificationBar.Instance.getNotificationStyle(notificationType);

            yield return new WaitForEndOfFrame();
            // The style's sound event is posted by name through Fabric's EventManager once the
            // frame has ended.
            Fabric.EventManager.Instance.PostEvent(style.sound.name);

            Vector2 pos = rectTransform.anchoredPosition;
            
            float t = 0;
            while (t < 1)
            {
                // Slides in and fades in over about 0.5 s of unscaled time.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);

                pos.x = Mathfx.QuinticOut(rectTransform.rect.width, 0, t);
                rectTransform.anchoredPosition = pos;
                canvasGroup.alpha = Mathfx.QuinticOut(0, 1, t);

                yield return null;
            }

            // Real-time wait, so the display time is kept even while the game is paused.
            yield return new WaitForSecondsRealtime(style.visibleDuration);

            // The popup stays while the pointer is over it and leaves only after the pointer
            // exits.
            while (hovered)
            {
                yield return null;
            }

            t = 0;
            while (t < 1)
            {
                // Slides out over about 0.1 s; alpha is not faded here but cleared at the end.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10);

                pos.x = Mathfx.QuinticIn(0, rectTransform.rect.width, t);
                rectTransform.anchoredPosition = pos;

                yield return null;
            }

            canvasGroup.alpha = 0;
            // Frees the popup for NotificationBar to show the next queued notification.
            isVisible = false;
        }
    }
}
