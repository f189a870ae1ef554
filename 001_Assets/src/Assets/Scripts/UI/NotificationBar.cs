/*
 * Runs the notification bar UI: it keeps a list of recent notifications, a list of ongoing ones
 * with a counter, and one peek popup that shows queued notifications one at a time.
 * addNotification and addOngoingNotification clone an entry prefab, style it through
 * getNotificationStyle, and put it at the top of its list. Non-silent notifications also join a
 * FIFO queue that Update drains into the peek entry whenever it is not visible. The panel itself
 * slides in and out horizontally through onToggleVisibility, and the ongoing counter drives the
 * toggle button's alert pulse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fabric;

namespace Parkitect.UI
{
    public class NotificationBar : MonoBehaviour
    {
        /// <summary>
        /// Singleton set in Awake, and entries reach the bar through it, so the bar must wake
        /// before any notification is added.
        /// </summary>
        public static NotificationBar Instance { get; private set; }

        public RectTransform rectTransform { get; private set; }

        [SerializeField]
        private NotificationPeekEntry peekNotification;

        [SerializeField]
        private RectTransform recentContent;

        [SerializeField]
        private RectTransform ongoingContent;

        [SerializeField]
        private Image contentBackground;

        [SerializeField]
        private NotificationBarToggleButton notificationBarToggleButton;

        [SerializeField]
        private GameObject ongoingNotificationsCounter;

        [SerializeField]
        private Text ongoingNotificationsCounterText;

        [SerializeField]
        private NotificationStyle[] notificationStyles;

        private Canvas canvas;
        private Color contentColor;
        private Color contentColorHovered;

        private Coroutine animatePositionCoroutine;

        /// <summary>
        /// Keyed by notification type with the comparer below, which compares enum values directly
        /// and hashes by their integer value.
        /// </summary>
        private Dictionary<Notification.Type, NotificationStyle> notificationTypeStyleAssoc = new Dictionary<Notification.Type, NotificationStyle>(NotificationTypeComparer.Instance);

        /// <summary>
        /// Stays null if no style in notificationStyles has type DEFAULT.
        /// </summary>
        private NotificationStyle defaultNotificationStyle;

        /// <summary>
        /// Notifications waiting for the peek popup, oldest first; entries are appended at the end
        /// and taken from index 0.
        /// </summary>
        private List<Notification> peekAtNotificationsQueue = new List<Notification>();

        private bool visible;

        private void Awake()
        {
            // A second bar only logs an error and then replaces the existing instance.
            if (Instance != null)
            {
                Debug.LogError("There already is an existing NotificationBar instance!");
            }
            Instance = this;

            rectTransform = GetComponent<RectTransform>();

            contentColor = contentBackground.color;
            contentColorHovered = contentColor;
            contentColorHovered.a = 0.95f;
            
            foreach (NotificationStyle notificationStyle in notificationStyles)
            {
                // Dictionary.Add throws if two styles share a notification type, so each type may
                // appear only once in the inspector array.
                notificationTypeStyleAssoc.Add(notificationStyle.notificationType, notificationStyle);

                if (notificationStyle.notificationType == Notification.Type.DEFAULT)
                {
                    defaultNotificationStyle = notificationStyle;
                }
            }

            // Moves the panel right by its own width so it starts out of view; animateOut returns
            // it to this same offset.
            Vector2 pos = rectTransform.anchoredPosition;
            pos.x = rectTransform.rect.width;
            rectTransform.anchoredPosition = pos;

            // Hides the counter at startup, since the ongoing list normally has no children yet.
            updateOngoingNotificationsCounter();
        }

        /// <summary>
        /// Clears all recent notifications from the notification bar.
        /// </summary>
        public void clearNotifications()
        {
            // Only recent entries are destroyed; ongoing entries and the counter are left as they
            // are.
            foreach (Transform child in recentContent)
            {
                Destroy(child.gameObject);
            }

            // Emptying the queue also drops pending peeks for the cleared notifications, though a
            // peek already showing finishes its animation.
            peekAtNotificationsQueue.Clear();
        }

        /// <summary>
        /// Adds an ongoing notification to the notification bar.
        /// If <paramref name="silent"/> is true, then no peek notification is shown.
        /// </summary>
        public NotificationBarEntry addOngoingNotification(Notification notification, bool silent = false)
        {
            // Returns this ongoing entry, not the recent copy made below.
            NotificationBarEntry entry = instantiateNotificationBarEntry(notification);
            addOngoingEntry(entry);

            // A non-silent ongoing notification gets a second entry in the recent list and is
            // queued for a peek, so it shows in both lists.
            if (!silent)
            {
                addNotification(notification, false);
            }

            return entry;
        }

        /// <summary>
        /// Adds a notification to the notification bar.
        /// If <paramref name="silent"/> is true, then no peek notification is shown.
        /// </summary>
        public NotificationBarEntry addNotification(Notification notification, bool silent = false)
        {
            NotificationBarEntry entry = instantiateNotificationBarEntry(notification);
            addEntry(entry);

            if (!silent)
            {
                // Update shows it once the peek popup is free.
                peekAtNotificationsQueue.Add(notification);
            }

            return entry;
        }

        /// <summary>
        /// Builds a Notification from separate fields; type defaults to DEFAULT and location to
        /// none.
        /// </summary>
        private Notification instantiateNotificationObject(string headerText, string additionalText, Notification.Type type = Notification.Type.DEFAULT, Vector3? location = null)
        {
            Notification notification = new Notification()
            {
                headerText = headerText,
                additionalText = additionalText,
                type = type,
                location = location
            };

            return notification;
        }

        private NotificationBarEntry instantiateNotificationBarEntry(Notification notification)
        {
            // Clones the prefab held by UIAssetManager; setNotification then styles it through
            // NotificationBar.Instance.
            NotificationBarEntry entry = (NotificationBarEntry)Instantiate(UIAssetManager.Instance.notificationBarEntryGO);
            entry.setNotification(notification);

            return entry;
        }

        private void addEntry(NotificationBarEntry entry)
        {
            // Passing false keeps the prefab's local layout instead of its world position.
            entry.transform.SetParent(recentContent, false);
            // Newest entries go first, so each list reads newest to oldest.
            entry.transform.SetAsFirstSibling();
        }

        private void addOngoingEntry(NotificationBarEntry entry)
        {
            entry.transform.SetParent(ongoingContent, false);
            entry.transform.SetAsFirstSibling();

            // Recounts the list after the new child is attached, so the counter includes it.
            updateOngoingNotificationsCounter();
        }

        public void onNotificationBarEntryCanceled(NotificationBarEntry entry)
        {
            // NotificationBarEntry.cancel detaches the entry before calling this, so childCount
            // already leaves it out even though Destroy is deferred.
            updateOngoingNotificationsCounter();
        }

        private void updateOngoingNotificationsCounter()
        {
            // The previous state is recorded so the alert animation starts or stops only when the
            // counter changes between zero and non-zero, not on every count change.
            bool previouslyActive = ongoingNotificationsCounter.activeSelf;
            ongoingNotificationsCounterText.text = ongoingContent.childCount.ToString();
            ongoingNotificationsCounter.SetActive(ongoingContent.childCount > 0);

            if (ongoingNotificationsCounter.activeSelf != previouslyActive)
            {
                if (ongoingNotificationsCounter.activeSelf)
                {
                    notificationBarToggleButton.startAnimateAlertBackground();
                }
                else
                {
                    notificationBarToggleButton.stopAnimateAlertBackground();
                }
            }
        }

        private void Update()
        {
            // At most one notification is taken per frame, and only after the previous peek has
            // finished sliding out.
            if (peekAtNotificationsQueue.Count > 0 && !peekNotification.isVisible)
            {
                Notification notification = peekAtNotificationsQueue[0];
                // Setting the notification starts the peek coroutine, which sets isVisible at
                // once, so the next frame waits instead of overwriting it.
                peekAtNotificationsQueue.RemoveAt(0);
                peekNotification.setNotification(notification);

                notificationBarToggleButton.animateNewNotification();
            }
        }

        public NotificationStyle getNotificationStyle(Notification.Type notificationType)
        {
            NotificationStyle notificationStyle;
            if (!notificationTypeStyleAssoc.TryGetValue(notificationType, out notificationStyle))
            {
                // Types without a style fall back to the DEFAULT style, which may be null when
                // none was configured.
                notificationStyle = defaultNotificationStyle;
            }

            return notificationStyle;
        }

        public void onToggleVisibility(bool visible)
        {
            this.visible = visible;

            // Stopping the running slide keeps two coroutines from fighting over the position; the
            // new one starts from wherever the panel is now.
            if (animatePositionCoroutine != null)
            {
                StopCoroutine(animatePositionCoroutine);
            }

            if (visible)
            {
                animatePositionCoroutine = StartCoroutine(animateIn());
            }
            else
            {
                animatePositionCoroutine = StartCoroutine(animateOut());
            }
        }

        private IEnumerator animateIn()
        {
            Vector2 pos = rectTransform.anchoredPosition;
            float startX = pos.x;

            float t = 0;
            while (t < 1)
            {
                // Unscaled time keeps the slide running while the game is paused; at a step of 4
                // per second it takes about 0.25 s, roughly 15 frames at 60 fps.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);

                pos.x = Mathfx.Sinerp(startX, 0, t);
                rectTransform.anchoredPosition = pos;

                yield return null;
            }
        }

        private IEnumerator animateOut()
        {
            Vector2 pos = rectTransform.anchoredPosition;
            float startX = pos.x;

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);

                // Slides back to an x of one panel width, the hidden position set in Awake.
                pos.x = Mathfx.Coserp(startX, rectTransform.rect.width, t);
                rectTransform.anchoredPosition = pos;

                yield return null;
            }
        }
    }
    
    /// <summary>
    /// Equality and hash for the Notification.Type dictionary keys.
    /// </summary>
    internal class NotificationTypeComparer : IEqualityComparer<Notification.Type>
    {
        public static readonly NotificationTypeComparer Instance = new NotificationTypeComparer();

        public bool Equals(Notification.Type x, Notification.Type y)
        {
            return x == y;
        }

        public int GetHashCode(Notification.Type obj)
        {
            return (int)obj;
        }
    }
}
