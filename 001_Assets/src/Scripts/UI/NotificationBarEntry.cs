/*
 * A notification list entry; cancel hides it, detaches it, updates the bar's ongoing counter, and
 * then destroys it.
 */
using UnityEngine;
using Parkitect.UI;

namespace Parkitect.UI
{
    public class NotificationBarEntry : NotificationEntry
    {
        public void onClick()
        {
            handleClick();
        }

        public void cancel()
        {
            gameObject.SetActive(false);
            gameObject.transform.SetParent(null, false);

            NotificationBar.Instance.onNotificationBarEntryCanceled(this);
            Destroy(gameObject);
        }
    }
}
