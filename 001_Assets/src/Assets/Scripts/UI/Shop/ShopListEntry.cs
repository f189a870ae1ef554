/*
 * Shows one shop as a row in a shop list, with its name and a status line that depends on the
 * list's sort. setSort picks what the status line shows. The row also redraws when the shop's
 * satisfaction rate changes, and OnDisable drops that subscription.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopListEntry : UIListPanelEntry<Shop>
    {
        [SerializeField] private Text shopNameText;
        [SerializeField] private Text statusText;
        
        public enum Sort
        {
            ALPHABETICAL,
            PROFIT_LAST_MONTH,
            PROFIT_TOTAL,
            SATISFACTION
        }

        /// <summary>
        /// Defaults to ALPHABETICAL, the enum's first member, which hides the status text until
        /// setSort picks another sort.
        /// </summary>
        private Sort sort;
        
        public override void setObject(Shop listObject)
        {
            base.setObject(listObject);
            updateStatusUI();

            // Only satisfaction changes trigger a redraw. Profit figures are refreshed only when
            // setObject or setSort runs.
            listObject.OnSatisfactionRateChanged += updateStatusUI;
            
            // The name is read once here and does not follow a later rename.
            shopNameText.text = getObject().getCustomizedName();
        }
        
        private void OnDisable()
        {
            listObject.OnSatisfactionRateChanged -= updateStatusUI;
        }

        public void onClicked()
        {
            getObject().onOpenInfoWindow();
        }

        public void onFocusCameraClicked()
        {
            GameController.Instance.cameraController.panTo(getObject().transform.position);
        }

        private void updateStatusUI()
        {
            statusText.gameObject.SetActive(true);
            // Each sort shows its own metric; for example, SATISFACTION formats the rate as a
            // percentage with 0 decimals. ALPHABETICAL falls through to the else branch and hides
            // the line.
            if (sort == Sort.PROFIT_LAST_MONTH)
            {
                statusText.text = I18N.GetString("Profit last month: {0}",
                    TextUtility.formatMoney(getObject().getProfitLastMonth()));
            }
            else if (sort == Sort.PROFIT_TOTAL)
            {
                statusText.text = I18N.GetString("Total Profit: {0}",
                    TextUtility.formatMoney(getObject().getTotalProfit()));
            }
            else if (sort == Sort.SATISFACTION)
            {
                statusText.text = I18N.GetString("Satisfaction: {0}",
                    TextUtility.formatPercentage(getObject().getSatisfactionRate(), 0));
            }
            else
            {
                statusText.gameObject.SetActive(false);
            }
        }

        public void setSort(Sort sort)
        {
            // Skips the redraw when the sort is unchanged.
            if (this.sort == sort)
                return;
            this.sort = sort;
            updateStatusUI();
        }
    }
}
