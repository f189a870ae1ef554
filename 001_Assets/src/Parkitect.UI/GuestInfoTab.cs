/*
 * Info tab for a guest. Two toggles mirror and set the guest's experience-notification and banned
 * flags. The info text is rebuilt every frame from guest number, time in park and money spent,
 * plus the favorite attraction and its visit count when there is one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class GuestInfoTab : PersonInfoTab<Guest>
    {
        [SerializeField] private Text infoText;
        [SerializeField] private Toggle triggerExperienceNotificationsToggle;
        [SerializeField] private Toggle isBannedToggle;
        
        public override void setObject(Guest guest)
        {
            base.setObject(guest);
            
            triggerExperienceNotificationsToggle.isOn = guest.triggerExperienceNotifications;
            isBannedToggle.isOn = guest.isBanned;
        }

        public void onChangeTriggerExperienceNotifications(bool enabled)
        {
            getObject().triggerExperienceNotifications = enabled;
        }

        public void onChangeIsBanned(bool enabled)
        {
            getObject().setIsBanned(enabled);
        }

        protected override void Update()
        {
            base.Update();

            // Rebuilding every frame keeps the time and money values current while the tab is
            // open.
            string infoString = I18N.GetString("Guest #{0}", TextUtility.formatNumber(getObject().guestNumber));
            infoString += "\n" + I18N.GetString("Time in park: {0}", TextUtility.formatTime(getObject().getTimeSpentInPark()));
            infoString += "\n" + I18N.GetString("Money spent: {0}", TextUtility.formatMoney(getObject().moneySpent));
            if (getObject().favoriteAttraction != null)
            {
                int numVisits, totalVisitTime;
                // The visit count for the label comes back through an out parameter.
                getObject().getPreviousVisitsInfo(getObject().favoriteAttraction, out numVisits, out totalVisitTime);
                infoString += "\n" + I18N.GetString("Favorite attraction: {0} (Visits: {1})",
                    getObject().favoriteAttraction.getCustomizedName(), numVisits);
            }

            infoText.text = infoString;
        }
    }
}
