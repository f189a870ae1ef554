/*
 * Shared base for the bar's list entries and the peek popup. setNotification applies the type's
 * style and texts and stores the location and type. handleClick then uses the stored location and
 * info window target to react to a click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class NotificationEntry : MonoBehaviour
    {
        [SerializeField]
        private Text headerText;

        [SerializeField]
        private Text additionalText;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Image icon;

        protected Notification.Type notificationType;

        protected Vector3? location;

        public SerializedMonoBehaviour openInfoWindowOf { get; set; }

        public virtual void setNotification(Notification notification)
        {
            // Resolved through the bar singleton, so this needs the bar to be awake.
            NotificationStyle style = NotificationBar.Instance.getNotificationStyle(notification.type);

            if (style.icon != null)
            {
                icon.gameObject.SetActive(true);
                icon.sprite = style.icon;
            }
            else
            {
                icon.gameObject.SetActive(false);
            }

            // Keeps the background's own alpha from the prefab and takes only the colour from the
            // style.
            float alpha = background.color.a;
            Color color = style.backgroundColor;
            color.a = alpha;
            background.color = color;
            headerText.color = style.textColor;
            additionalText.color = style.textColor;

            headerText.text = notification.headerText;
            setAdditionalText(notification.additionalText);

            // Stored for handleClick, which pans the camera here when it is set.
            this.location = notification.location;
            notificationType = notification.type;
        }

        public void setAdditionalText(string text)
        {
            // Null or empty text hides the second line entirely instead of showing an empty label.
            if (string.IsNullOrEmpty(text))
            {
                additionalText.gameObject.SetActive(false);
            }
            else
            {
                additionalText.gameObject.SetActive(true);
                additionalText.text = text;
            }
        }

        protected void handleClick()
        {
            // Both actions can happen on one click: the camera pans first, then the info window
            // opens if a target was assigned.
            if (location != null)
            {
                GameController.Instance.cameraController.panTo(location.Value);
            }
            if (openInfoWindowOf != null)
            {
                openInfoWindowOf.onOpenInfoWindow();
            }
        }
    }
}
