/*
 * Shows an attraction's finance figures in one text element, built from seven localized lines
 * joined by newlines. The text is rebuilt when an attraction is assigned and each time the panel
 * is enabled. It is not refreshed while the panel stays open, because updateStats is private and
 * only those two methods call it.
 */
namespace Parkitect.UI
{
    internal class AttractionFinancePanel : ObjectInfoTab<Attraction>
    {
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text statsText;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            updateStats();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // OnEnable can run before any attraction is set, and every line of updateStats
            // dereferences getObject(), so the refresh waits until an object exists.
            if (getObject() != null)
            {
                updateStats();
            }
        }

        private void updateStats()
        {
            // The missed-customer count is cast to long for formatNumber, and the other six values
            // go through formatMoney. Each format string reaches I18N with its bold tags included,
            // so the rich-text markup is part of the text being localized.
            string text = I18N.GetString("<b>Missed customers last month:</b> {0}", new object[]
            {
                TextUtility.formatNumber((long)getObject().missedCustomersLastMonthCount)
            });
            text = text + '\n' + I18N.GetString("<b>Max profit per month:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getMaxProfitPerMonth())
            });
            text = text + '\n' + I18N.GetString("<b>Maintenance cost per month:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getMaintenanceCost())
            });
            text = text + '\n' + I18N.GetString("<b>Revenue last month:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getRevenueLastMonth())
            });
            text = text + '\n' + I18N.GetString("<b>Total revenue:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getTotalRevenue())
            });
            text = text + '\n' + I18N.GetString("<b>Profit last month:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getProfitLastMonth())
            });
            text = text + '\n' + I18N.GetString("<b>Total profit:</b> {0}", new object[]
            {
                TextUtility.formatMoney(getObject().getTotalProfit())
            });
            // The whole block replaces the previous text in a single assignment.
            this.statsText.text = text;
        }
    }
}
