/*
 * Shows an attraction's lifetime statistics as one rich-text block: construction date, customer
 * totals, monthly capacity, favorites and average queue time. The text is rebuilt in setObject, on
 * every enable once an attraction is set, and on the three customer-count events. onWindowClose
 * unsubscribes from those events.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionStatsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private Text statsText;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            updateStats();
            attraction.OnCustomersCountChanged += updateStats;
            attraction.OnMissedCustomersLastMonthCountChanged += updateStats;
            attraction.OnCustomersLastMonthCountChanged += updateStats;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // No attraction exists before setObject has run, so nothing is drawn.
            if (getObject() != null)
            {
                updateStats();
            }
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            getObject().OnCustomersCountChanged -= updateStats;
            getObject().OnMissedCustomersLastMonthCountChanged -= updateStats;
            getObject().OnCustomersLastMonthCountChanged -= updateStats;
        }

        private void updateStats()
        {
            var text = I18N.GetString("<b>Constructed:</b> {0}", TextUtility.formatDate(getObject().spawnedAtTime));
            text += '\n' + I18N.GetString("<b>Customers:</b> {0}", TextUtility.formatNumber((long) getObject().customersCount));
            text += '\n' + I18N.GetString("<b>Max customers per month:</b> {0}",
                        TextUtility.formatNumber((long) getObject().getMaxCustomersPerMonth()));
            text += '\n' +
                    I18N.GetString("<b>Customers last month:</b> {0}",
                        TextUtility.formatNumber(
                            (long) getObject().customersLastMonthCount));
            text += '\n' + I18N.GetString("<b>Favorite of:</b> {0}",
                        TextUtility.formatNumber((long) getObject().getFavoritesCount()));
            // Average waiting time is rounded to the nearest multiple of 15 before formatting. For
            // 37, 37 / 15 ≈ 2.47 rounds to 2 and shows as 30, while 38 (≈ 2.53) shows as 45.
            text += '\n' +
                    I18N.GetString("<b>Average queue time:</b> {0}",
                        TextUtility.formatTime(
                            Mathf.RoundToInt(getObject().getAverageWaitingTime() / 15f) *
                            15));
            statsText.text = text;
        }
    }
}
