/*
 * One row in an attractions list, showing the attraction's name, a status line, status toggles and
 * an editable entrance fee. setObject subscribes the row to the attraction's change events and to
 * every station's queue event, and OnDisable removes the same handlers. The status line depends on
 * the current sort: profit, satisfaction and rating sorts show that figure, and any other sort
 * shows the ride state or the guest and queue counts.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class AttractionListEntry : UIListPanelEntry<Attraction>
    {
        /// <summary>
        /// For ALPHABETICAL there is no dedicated branch, so the status line falls through to the
        /// state or guest-count text.
        /// </summary>
        public enum Sort
        {
            ALPHABETICAL,
            PROFIT_LAST_MONTH,
            PROFIT_TOTAL,
            SATISFACTION,
            EXCITEMENT,
            INTENSITY,
            NAUSEA
        }


        [SerializeField]
        private Text attractionNameText;
        [SerializeField]
        private AttractionStatusToggles attractionStatusToggles;
        [SerializeField]
        private Text statusText;
        [SerializeField]
        private UIUnitInputField entranceFeeInput;

        /// <summary>
        /// Starts as ALPHABETICAL, the first enum value, until setSort changes it.
        /// </summary>
        private Sort sort;

        public override void setObject(Attraction listObject)
        {
            base.setObject(listObject);

            attractionStatusToggles.setAttraction(listObject);
            // The input starts from the stored fee, then follows it through onEntranceFeeChanged.
            entranceFeeInput.setValue(listObject.entranceFee);

            updateNameUI();
            updateStatusUI();

            // Every handler added here has a matching removal in OnDisable; the two lists must be
            // kept in step.
            listObject.OnGuestsOnRideChanged += updateStatusUI;
            listObject.OnConditionChanged += updateStatusUI;
            listObject.OnStateChanged += onAttractionStateChanged;
            listObject.OnEntranceFeeChanged += onEntranceFeeChanged;
            listObject.OnCustomizedNameChanged += updateNameUI;
            listObject.OnSatisfactionRateChanged += updateStatusUI;

            // Station queue events are hooked because the default status text shows the queueing
            // guest count.
            foreach (var station in getObject().getStationControllers())
            {
                station.OnQueueingGuestsChanged += updateStatusUI;
            }
        }

        void OnDisable()
        {
            this.listObject.OnGuestsOnRideChanged -= updateStatusUI;
            this.listObject.OnConditionChanged -= updateStatusUI;
            this.listObject.OnStateChanged -= onAttractionStateChanged;
            this.listObject.OnEntranceFeeChanged -= onEntranceFeeChanged;
            this.listObject.OnCustomizedNameChanged -= updateNameUI;
            this.listObject.OnSatisfactionRateChanged -= updateStatusUI;

            // Unhooks the stations returned by getStationControllers at the moment of disabling.
            foreach (var station in getObject().getStationControllers())
            {
                station.OnQueueingGuestsChanged -= updateStatusUI;
            }
        }

        void onEntranceFeeChanged()
        {
            // The input is rewritten with the attraction's stored fee, so fee changes made
            // anywhere are reflected in this row.
            entranceFeeInput.setValue(getObject().entranceFee);
        }

        public void onChangeEntranceFee(float entranceFee)
        {
            // The input field is not touched here; it is refreshed only if the attraction raises
            // its fee-changed event.
            getObject().setEntranceFee(entranceFee);
        }

        void onAttractionStateChanged(Attraction.State previousState)
        {
            // The previous state is ignored, because the status text depends only on the current
            // state.
            updateStatusUI();
        }

        void updateNameUI()
        {
            attractionNameText.text = getObject().getCustomizedName();
        }

        void updateStatusUI()
        {
            // Sort branches are tested first, so a closed or broken ride sorted by profit shows
            // its profit rather than its state.
            if (sort == Sort.PROFIT_LAST_MONTH)
            {
                statusText.text = I18N.GetString("Profit last month: {0}", TextUtility.formatMoney(getObject().getProfitLastMonth()));
            }
            else if (sort == Sort.PROFIT_TOTAL)
            {
                statusText.text = I18N.GetString("Total Profit: {0}", TextUtility.formatMoney(getObject().getTotalProfit()));
            }
            else if (sort == Sort.SATISFACTION)
            {
                // Satisfaction is shown as a percentage with zero decimal places.
                statusText.text = I18N.GetString("Satisfaction: {0}", TextUtility.formatPercentage(getObject().getSatisfactionRate(),0));
            }
            else if (sort == Sort.EXCITEMENT)
            {
                // Each rating is scaled by 100 and shown with one decimal place, while the
                // category name comes from the unscaled value. For example, 0.734 is shown as 73.4
                // followed by the category for 0.734.
                statusText.text = I18N.GetString("Excitement: {0} ({1})", TextUtility.formatNumber(getObject().getExcitementRating() * 100, 1), TextUtility.getRideRatingCategoryName(getObject().getExcitementRating()));
            }
            else if (sort == Sort.INTENSITY)
            {
                statusText.text = I18N.GetString("Intensity: {0} ({1})", TextUtility.formatNumber(getObject().getIntensityRating() * 100, 1), TextUtility.getRideRatingCategoryName(getObject().getIntensityRating()));
            }
            else if (sort == Sort.NAUSEA)
            {
                statusText.text = I18N.GetString("Nausea: {0} ({1})", TextUtility.formatNumber(getObject().getNauseaRating() * 100, 1), TextUtility.getRideRatingCategoryName(getObject().getNauseaRating()));
            }
            else if(getObject().state != Attraction.State.OPENED || getObject().isBroken())
            {
                statusText.text = getObject().getStateDescription();
            }
            else
            {
                // Default text for an open, working ride: guests on board and guests queueing.
                statusText.text = I18N.GetString("{0} guests on ride, {1} in queue", getObject().getGuestsOnRideCount(), getObject().getQueueingGuestsCount());
            }
        }

        public void setSort(Sort sort)
        {
            // Skips the redraw when the sort has not changed.
            if (this.sort == sort)
                return;

            this.sort = sort;

            updateStatusUI();
        }

        public void onClicked()
        {
            var attraction = getObject();

            attraction.onOpenInfoWindow();
        }

        public void onFocusCameraClicked()
        {
            // Pans the camera to the attraction's transform position.
            GameController.Instance.cameraController.panTo(getObject().transform.position);
        }

    }
}
