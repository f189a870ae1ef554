/*
 * Builds the settings panel for one attraction. setObject copies the attraction's values into the
 * widgets, hides rows that do not apply, fills the music and fill-amount dropdowns, adds a row for
 * each synchronized station pair and subscribes to attraction events. The public handlers in the
 * events region write widget changes back to the attraction and convert units on the way.
 * onWindowClose removes the subscriptions made in setObject. OnEnable and OnDisable create and
 * destroy the station visualization and its subscription each time the panel is shown or hidden.
 * Safety and last-maintenance text are refreshed every frame and also on the safety event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingsPanel : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private Dropdown rideMusicDropdown;

        [SerializeField]
        private InputField maintenanceIntervalInput;

        [SerializeField]
        private PaletteGradient safetySliderColorPaletteGradient;

        [SerializeField]
        private Slider safetySlider;

        [SerializeField]
        private Text safetyLabel;

        [SerializeField]
        private InputField minimumWaitTimeInput;

        [SerializeField]
        private RectTransform minimumWaitTimeContent;

        [SerializeField]
        private InputField maximumWaitTimeInput;

        [SerializeField]
        private RectTransform maximumWaitTimeContent;

        [SerializeField]
        private Text lastMaintenanceText;

        [SerializeField]
        private Dropdown fillAmountWaitDropdown;

        [SerializeField]
        private RectTransform synchronizedStationsContent;

        [SerializeField]
        private Slider chainLiftSpeedSlider;

        [SerializeField]
        private RectTransform chainLiftSpeedContent;

        [SerializeField]
        private Text chainLiftSpeedValue;

        [SerializeField]
        private Slider maintenanceBudgetSlider;

        [SerializeField]
        private Text maintenanceBudgetValue;

        /// <summary>
        /// Created on demand by updateSynchronizedStationsVisualization and destroyed in OnDisable,
        /// so at most one exists while the panel is enabled.
        /// </summary>
        private SynchronizedStationsVisualization synchronizedStationsVisualization;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            // The attraction stores the interval multiplied by 60, and
            // onMaintenanceIntervalChanged multiplies by 60 again on the way back; a stored 300
            // shows as "5". Integer division drops the remainder, so 330 also shows as "5".
            maintenanceIntervalInput.text = (attraction.maintenanceInterval / 60).ToString();

            // A row the attraction cannot use is hidden rather than filled, and its input keeps
            // whatever text it already had.
            if (attraction.canHaveMinimumWaitTime)
            {
                minimumWaitTimeInput.text = attraction.minimumWaitTime.ToString();
            }
            else
            {
                minimumWaitTimeContent.gameObject.SetActive(false);
            }

            if (attraction.canHaveMaximumWaitTime)
            {
                maximumWaitTimeInput.text = attraction.maximumWaitTime.ToString();
            }
            else
            {
                maximumWaitTimeContent.gameObject.SetActive(false);
            }

            TrackedRide trackedRide = attraction as TrackedRide;
            if (trackedRide != null && trackedRide.canAdjustLiftSpeeds)
            {
                // Slider values are the ride's speeds times 3.6, and onChainLiftSpeedChanged
                // multiplies by 0.2777778 (about 1/3.6) to convert back. A liftSpeed of 5 shows as
                // 18, and an 18 from the slider is stored as 5.
                chainLiftSpeedSlider.minValue = trackedRide.minLiftSpeed * 3.6f;
                chainLiftSpeedSlider.maxValue = trackedRide.maxLiftSpeed * 3.6f;
                chainLiftSpeedSlider.value = trackedRide.liftSpeed * 3.6f;
            }
            else
            {
                chainLiftSpeedContent.gameObject.SetActive(false);
            }

            // The budget is kept as a fraction and the slider works in quarters of it, so a budget
            // of 0.5 puts the slider at 2.
            maintenanceBudgetSlider.value = attraction.maintenanceBudget * 4f;
            // Called directly because assigning the slider value raises its change event only when
            // the value differs, and the label must be filled either way. It also writes the same
            // budget back to the attraction.
            onBudgetChanged(attraction.maintenanceBudget * 4f);

            IList<Jukebox.Song> rideMusicList = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSongs();
            Jukebox.Song currentRideSong =
                ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(attraction.rideMusicReferenceName);
            // Stays 0 when no music is set or the current song is not in the list, which leaves
            // the dropdown on its first entry.
            int optionToSet = 0;

            // Option 0 is "None", so song i sits at option i + 1. onRideMusicChanged subtracts one
            // to undo this shift.
            rideMusicDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("None")));
            for (int i = 0; i < rideMusicList.Count; i++)
            {
                rideMusicDropdown.options.Add(new Dropdown.OptionData(I18N.GetString(rideMusicList[i].title)));
                // Compares references, so only the same Song object that getSong returned counts
                // as a match.
                if (currentRideSong == rideMusicList[i])
                {
                    optionToSet = i + 1;
                }
            }

            // Refreshes the caption once the options are appended and before any selection is set.
            rideMusicDropdown.RefreshShownValue();
            if (optionToSet > 0)
            {
                rideMusicDropdown.value = optionToSet;
            }

            string[] fillAmountWaitStrings = Attraction.GetFillAmountWaitStrings;
            for (int j = 0; j < fillAmountWaitStrings.Length; j++)
            {
                fillAmountWaitDropdown.options.Add(new Dropdown.OptionData(fillAmountWaitStrings[j]));
            }

            fillAmountWaitDropdown.RefreshShownValue();
            // Dropdown index and enum value are converted by plain casts here and in
            // onFillAmountWaitChanged, so the order of the strings must follow the enum order.
            fillAmountWaitDropdown.value = (int) attraction.fillAmountWait;
            fillAmountWaitDropdown.interactable = attraction.canChangeFillAmountWait;

            // Each station gets one entry row for every station it is synchronized with, and each
            // row is bound to both stations of that pair.
            foreach (StationController stationController in attraction.getStationControllers())
            {
                foreach (StationController synchronizedStation in stationController.getSynchronizedStations())
                {
                    SynchronizedStationEntry synchronizedStationEntry = GameObject.Instantiate<SynchronizedStationEntry>(
                        ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationEntryGO);
                    synchronizedStationEntry.setAttractionAndStations(attraction, stationController,
                        synchronizedStation);
                    synchronizedStationEntry.transform.SetParent(synchronizedStationsContent, false);
                }
            }

            // The subscriptions below are removed in onWindowClose. The safety UI is also
            // refreshed every frame by Update.
            updateSafetyUI();
            attraction.OnMinimumWaitTimeChanged += onAttractionMinimumWaitTimeSettingChanged;
            attraction.OnMaximumWaitTimeChanged += onAttractionMaximumWaitTimeSettingChanged;
            attraction.OnSafetyChanged += updateSafetyUI;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);
            getObject().OnMinimumWaitTimeChanged -= onAttractionMinimumWaitTimeSettingChanged;
            getObject().OnMaximumWaitTimeChanged -= onAttractionMaximumWaitTimeSettingChanged;
            getObject().OnSafetyChanged -= updateSafetyUI;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Skips the visualization while no attraction has been set yet.
            if (getObject() != null)
            {
                updateSynchronizedStationsVisualization();
                getObject().OnSynchronizedStationsChanged += updateSynchronizedStationsVisualization;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Destroys the visualization and drops the subscription so that a hidden panel leaves
            // nothing in the scene; OnEnable builds a fresh one next time.
            if (synchronizedStationsVisualization != null)
            {
                UnityEngine.Object.Destroy(synchronizedStationsVisualization.gameObject);
                synchronizedStationsVisualization = null;
            }

            if (getObject() != null)
            {
                getObject().OnSynchronizedStationsChanged -= updateSynchronizedStationsVisualization;
            }
        }

        /// <summary>
        /// The first call creates the visualization and binds it to the attraction. Later calls,
        /// such as those from OnSynchronizedStationsChanged, only ask it to redraw.
        /// </summary>
        private void updateSynchronizedStationsVisualization()
        {
            if (synchronizedStationsVisualization == null)
            {
                synchronizedStationsVisualization =
                    GameObject.Instantiate<SynchronizedStationsVisualization>(
                        ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationsVisualizationGO);
                synchronizedStationsVisualization.setAttraction(getObject());
            }
            else
            {
                synchronizedStationsVisualization.updateVisualization();
            }
        }

        private void onAttractionMinimumWaitTimeSettingChanged(int newValue)
        {
            this.minimumWaitTimeInput.text = newValue.ToString();
        }

        private void onAttractionMaximumWaitTimeSettingChanged(int newValue)
        {
            this.maximumWaitTimeInput.text = newValue.ToString();
        }

        /// <summary>
        /// Runs every frame while enabled, so the last-maintenance duration keeps counting up even
        /// when no safety event fires.
        /// </summary>
        private void Update()
        {
            updateSafetyUI();
        }

        private void updateSafetyUI()
        {
            // getSafety is used as a 0 to 1 fraction. It sets the slider position, picks the fill
            // colour from the gradient at that position, and is scaled by 100 for the label, so
            // 0.874 reads "87%".
            safetySlider.normalizedValue = getObject().getSafety();
            safetySlider.fillRect.GetComponent<Image>().color =
                safetySliderColorPaletteGradient.gradient.Evaluate(safetySlider.normalizedValue);

            safetyLabel.text = Mathf.RoundToInt(getObject().getSafety() * 100).ToString() + '%';
            // Elapsed time is the current park time minus the last inspection time.
            lastMaintenanceText.text = I18N.GetString("<b>Last maintenance:</b> {0} ago",
                TextUtility.formatTime(ParkInfo.ParkTime - getObject().lastInspectionTime));
        }

        #region events

        public void onMaintenanceIntervalChanged(int maintenanceInterval)
        {
            getObject().maintenanceInterval = maintenanceInterval * 60;
        }

        public void onMinimumWaitTimeChanged(int waitingTime)
        {
            getObject().setMinimumWaitTime(waitingTime);
        }

        public void onMaximumWaitTimeChanged(int waitingTime)
        {
            getObject().setMaximumWaitTime(waitingTime);
        }

        public void onFillAmountWaitChanged(int optionIndex)
        {
            getObject().fillAmountWait = (Attraction.FillAmountWait) optionIndex;
        }

        public void onChainLiftSpeedChanged(float speed)
        {
            TrackedRide trackedRide = getObject() as TrackedRide;
            if (trackedRide != null)
            {
                // Converts the slider value back to the ride's stored speed, which is then both
                // stored and shown.
                trackedRide.liftSpeed = speed * 0.2777778f;
                chainLiftSpeedValue.text =
                    TextUtility.formatVelocity(speed * 0.2777778f);
            }
        }

        /// <summary>
        /// Call back for maintenance budget slider
        /// Slider value is between 0 and 4
        /// </summary>
        public void onBudgetChanged(float level)
        {
            // Example: a slider value of 3 gives 0.75, which is shown as a percentage with no
            // decimals and stored as the budget.
            var realValue = level / 4;
            maintenanceBudgetValue.text = TextUtility.formatPercentage(realValue, 0);
            getObject().maintenanceBudget = realValue;
        }

        public void onRideMusicChanged(int optionIndex)
        {
            // Undoes the shift caused by the "None" entry: option 0 clears the music, and option 3
            // selects song index 2.
            int songIndex = optionIndex - 1;
            if (songIndex < 0)
            {
                getObject().setRideMusic(null);
            }
            else
            {
                var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(songIndex);
                // Skips setRideMusic when the chosen song is already the one assigned, for example
                // when the dropdown is set to the current song.
                if (song != null && !song.getReferenceName().Equals(getObject().rideMusicReferenceName))
                {
                    getObject().setRideMusic(song.getReferenceName());
                }
            }
        }

        public void onAddSynchronizedStation()
        {
            // With no stations there is nothing to synchronize, so no row is added.
            if (getObject().getStationControllers().Count <= 0)
            {
                return;
            }

            SynchronizedStationEntry synchronizedStationEntry = GameObject.Instantiate<SynchronizedStationEntry>(
                ScriptableSingleton<UIAssetManager>.Instance.synchronizedStationEntryGO);
            // The new row starts with no stations chosen.
            synchronizedStationEntry.setAttractionAndStations(getObject(), null, null);
            synchronizedStationEntry.transform.SetParent(synchronizedStationsContent, false);
        }

        #endregion
    }
}
