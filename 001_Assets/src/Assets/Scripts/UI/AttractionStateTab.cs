/*
 * Shows an attraction's state, guest counts and entrance fee, and carries out the actions on it:
 * building entrances and exits, editing, following trains, demolishing and saving blueprints.
 * setObject fills the UI, starts an entrance or exit builder for an unopened attraction, and
 * subscribes to attraction and station events. State changes drive the condition colour, the
 * builder buttons and the attraction's editing mode. Subscriptions are removed in two places:
 * state, condition and fee events in onWindowClose, and guest and queue events in OnDestroy. At
 * most one builder is alive at a time, and each finished build chains to the next piece that is
 * still allowed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionStateTab : ObjectInfoTab<Attraction>
    {
        /// <summary>
        /// The current entrance or exit builder. buildEntrance and buildExit replace and destroy
        /// it, and it is destroyed when the window closes.
        /// </summary>
        private Builder builder;

        [SerializeField]
        private Text infoText;

        [SerializeField]
        private UIUnitInputField entranceFeeInput;

        [SerializeField]
        private AttractionStatusToggles attractionStatusToggles;

        [SerializeField]
        private Button buildEntranceButton;

        [SerializeField]
        private Button buildExitButton;

        [SerializeField]
        private Button demolishButton;

        [SerializeField]
        private Text statusText;

        [SerializeField]
        private Image statusBackground;

        [SerializeField]
        private Button saveBlueprintButton;

        [SerializeField]
        private Button editRideButton;

        /// <summary>
        /// Tracks whether onStartEditing has been called without a matching onStopEditing, so each
        /// call happens once per move into or out of CLOSED.
        /// </summary>
        private bool isEditing;
        /// <summary>
        /// Train number passed to getNextTrain by follow. Each call stores the returned train's
        /// number, so repeated clicks move on through the trains.
        /// </summary>
        private int lockedOntoTrainNumber = 1;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);
            entranceFeeInput.setValue(attraction.entranceFee);

            // An unopened attraction gets a builder right away, with the entrance first when it
            // needs one.
            if (!attraction.isOpened())
            {
                if (attraction.requiresEntrance())
                {
                    buildEntrance();
                }
                else if (attraction.requiresExit())
                {
                    buildExit();
                }
            }

            // Blueprint saving and ride editing work only on tracked rides, so their buttons are
            // hidden for anything else.
            if (!(attraction is TrackedRide))
            {
                saveBlueprintButton.gameObject.SetActive(false);
                editRideButton.gameObject.SetActive(false);
            }

            attractionStatusToggles.setAttraction(attraction);

            updateStateUI();
            updateInfoUI();

            // These three are removed in onWindowClose; the guest and queue subscriptions below
            // are removed in OnDestroy.
            attraction.OnStateChanged += onStateChanged;
            attraction.OnConditionChanged += updateConditionUI;
            attraction.OnEntranceFeeChanged += onEntranceFeeChanged;
            attraction.OnGuestsOnRideChanged += updateInfoUI;

            foreach (StationController stationController in getObject().getStationControllers())
            {
                stationController.OnQueueingGuestsChanged += updateInfoUI;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            getObject().OnGuestsOnRideChanged -= updateInfoUI;

            foreach (StationController stationController in getObject().getStationControllers())
            {
                stationController.OnQueueingGuestsChanged -= updateInfoUI;
            }
        }

        private void onStateChanged(Attraction.State previousState)
        {
            updateStateUI();
        }

        private void updateInfoUI()
        {
            infoText.text = I18N.GetString("{0} guests on ride, {1} in queue",
                getObject().getGuestsOnRideCount(), getObject().getQueueingGuestsCount());
        }

        /// <summary>
        /// Besides updating the display, this puts the attraction into editing while it is CLOSED
        /// and takes it out in any other state, guarded by isEditing.
        /// </summary>
        private void updateStateUI()
        {
            updateConditionUI();
            setEntranceExitBuilderButtonState();
            if (getObject().state == Attraction.State.CLOSED)
            {
                if (!isEditing)
                {
                    getObject().onStartEditing();
                    isEditing = true;
                }
            }
            else
            {
                if (isEditing)
                {
                    getObject().onStopEditing();
                    isEditing = false;
                }
            }
        }

        private void updateConditionUI()
        {
            // Testing is checked before the operational check, so a testing attraction always
            // shows the attention colour.
            if (getObject().state == Attraction.State.TESTING)
            {
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention;
            }
            else if (getObject().isOperational())
            {
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
            }
            else
            {
                statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
            }

            statusText.text = getObject().getStateDescription();
        }

        private void onEntranceFeeChanged()
        {
            entranceFeeInput.setValue(getObject().entranceFee);
        }

        #region events

        public void onChangeEntranceFee(float entranceFee)
        {
            getObject().setEntranceFee(entranceFee);
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            if (builder != null)
            {
                GameObject.Destroy(builder.gameObject);
            }

            // Called whatever the value of isEditing, so the attraction leaves editing mode
            // whenever the window closes.
            getObject().onStopEditing();
            getObject().OnStateChanged -= onStateChanged;
            getObject().OnConditionChanged -= updateConditionUI;
            getObject().OnEntranceFeeChanged -= onEntranceFeeChanged;
        }

        private void setEntranceExitBuilderButtonState()
        {
            // Entrances and exits can be placed only while the attraction is not opened.
            buildEntranceButton.interactable = !getObject().isOpened();
            buildExitButton.interactable = !getObject().isOpened();
        }

        public void editRide()
        {
            TrackedRide ride = getObject() as TrackedRide;
            if (ride != null)
            {
                // Editing starts from the first track segment, so the track must hold at least one
                // segment.
                TrackSegment4 firstSegment = ride.Track.trackSegments[0];
                // An opened ride asks for confirmation first, with the bubble anchored to the
                // demolish button. A ride that is not opened goes straight into editing.
                if (ride.isOpened())
                {
                    ConfirmationBubble.launch(
                        demolishButton.GetComponent<RectTransform>(),
                        () => firstSegment.startEditingRide());
                }
                else
                {
                    firstSegment.startEditingRide();
                }
            }
        }

        public void follow()
        {
            TrackedRide ride = getObject() as TrackedRide;
            // For an attraction that is not a tracked ride, or a ride with no trains, the camera
            // pans to the focus point instead of locking on.
            if ((ride != null) && (ride.Track.trains.Count > 0))
            {
                Train nextTrain = ride.Track.getNextTrain(lockedOntoTrainNumber);
                lockedOntoTrainNumber = nextTrain.trainNumber;

                GameController.Instance.cameraController.lockOnto(nextTrain.gameObject);
            }
            else
            {
                GameController.Instance.cameraController.panTo(getObject().getCameraFocusPoint());
            }
        }

        public void demolish()
        {
            // Nothing happens until the player confirms in the bubble; the ride is then closed and
            // demolished in that order.
            ConfirmationBubble.launch(
                demolishButton.GetComponent<RectTransform>(),
                () =>
                {
                    getObject().setState(Attraction.State.CLOSED);
                    getObject().demolish();
                });
        }

        public void buildEntrance()
        {
            // Only one builder may be active, so the old one is destroyed before a new one takes
            // its place.
            if (builder != null)
            {
                GameObject.Destroy(builder.gameObject);
            }

            builder = getObject().getNewEntranceBuilderInstance();
            builder.OnBuilt += onBuildEntrance;
        }

        public void buildExit()
        {
            if (builder != null)
            {
                GameObject.Destroy(builder.gameObject);
            }

            builder = getObject().getNewExitBuilderInstance();
            builder.OnBuilt += onBuildExit;
        }

        /// <summary>
        /// After an entrance is placed, the next builder prefers an exit, then another entrance,
        /// and the chain stops when neither is allowed. onBuildExit mirrors this with the entrance
        /// first, so pieces alternate while both are allowed.
        /// </summary>
        private void onBuildEntrance(SerializedMonoBehaviour builtObjectInstance)
        {
            if (getObject().canHaveAdditionalExit())
            {
                buildExit();
            }
            else if (getObject().canHaveAdditionalEntrance())
            {
                buildEntrance();
            }
        }

        private void onBuildExit(SerializedMonoBehaviour builtObjectInstance)
        {
            if (getObject().canHaveAdditionalEntrance())
            {
                buildEntrance();
            }
            else if (getObject().canHaveAdditionalExit())
            {
                buildExit();
            }
        }

        public void saveBlueprint()
        {
            // setObject hides the save button for attractions that are not tracked rides, so this
            // method treats the object as a TrackedRide.
            var ride = getObject() as TrackedRide;
            // Collects the ride, its track, every segment, and each station's entrance and exit
            // where present; these are the objects the blueprint serializes.
            var objects = new List<SerializedMonoBehaviour>();
            objects.Add(ride);
            objects.Add(ride.Track);

            foreach (var trackSegment in ride.Track.trackSegments)
            {
                objects.Add(trackSegment);
            }

            foreach (var stationController in ride.getStationControllers())
            {
                if (stationController.getEntrance() != null)
                {
                    objects.Add(stationController.getEntrance());
                }

                if (stationController.getExit() != null)
                {
                    objects.Add(stationController.getExit());
                }
            }

            var saveBlueprintWindow =
                UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(
                    ScriptableSingleton<UIAssetManager>.Instance.saveBlueprintWindowGO, null);
            // The window lists existing blueprints filtered by this attraction's reference name
            // and offers the ride's custom name as the default name.
            saveBlueprintWindow.loadFilteredBy(getObject().getReferenceName());
            saveBlueprintWindow.serializedObjects = objects;
            saveBlueprintWindow.defaultName = ride.getCustomizedName();
        }

        #endregion
    }
}
