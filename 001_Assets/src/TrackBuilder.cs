/*
 * Drives the interactive track editor for a tracked ride: it keeps a cursor on one segment of the
 * ride's track and, in edit mode, shows a ghost segment after it that is built from the current
 * toolbar choices. Toolbar toggles feed setSegmentPrefab, which fills the shared
 * TrackSegmentSettings and picks currentSegmentPrefab; updateBuildOptions then enables or disables
 * options from the geometry at the cursor; generateNewGhost rebuilds the preview, price tag, tile
 * projectors and settings panel. build and remove change the track and move the cursor.
 * onStartEditing must run before any of these, because they read trackedRide and its track at
 * trackCursorPosition.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fabric;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrackBuilder : TabbedBuilderBase
{
    /// <summary>
    /// Edit mode shows a ghost after the cursor segment, and build appends it; selection mode shows
    /// no ghost and highlights the existing segment at the cursor instead.
    /// </summary>
    private enum Mode
    {
        SELECTION,
        EDIT
    }

    /// <summary>
    /// Collects why one toolbar option can't be used right now; updateBuildOptions makes a fresh
    /// instance per option on every refresh.
    /// </summary>
    private class OptionAvailability
    {
        /// <summary>
        /// Localized reasons that block the option; a repeated reason is added once, so it shows
        /// once in a tooltip.
        /// </summary>
        private List<string> cantBuildReasons = new List<string>();

        /// <summary>
        /// Setting this to false blocks the option without adding any reason, so a tooltip for it
        /// has nothing to list.
        /// </summary>
        public bool isAvailable = true;

        public void addCantBuildReason(string reason)
        {
            if (!cantBuildReasons.Contains(reason))
                cantBuildReasons.Add(reason);
        }

        public List<string> getCantBuildReasons()
        {
            return cantBuildReasons;
        }

        /// <summary>
        /// Buildable only while still available and no reason has been added.
        /// </summary>
        public bool canBuild()
        {
            return isAvailable && cantBuildReasons.Count <= 0;
        }
    }

    [Header("Scene References")]
    public GameObject coasterGO;

    public GameObject ghostGO;

    public GameObject buildDirectionIndicatorGO;

    public Material currentlySelectedSegmentMaterial;

    [Header("UI")]
    public GameObject trackShapeModule;

    public GameObject bankingModule;

    public GameObject specialSegmentModule;

    public Toggle showHeightMarksToggle;

    public Toggle showGhostStatsToggle;

    private UIBankingAngleSlider bankingAngleSlider;

    public Toggle straightToggle;

    public Toggle flatToggle;

    public TrackBuilderToggle stationToggle;

    public ToggleGroup segmentModifiersToggleGroup;

    public Toggle liftToggle;

    public Toggle brakeToggle;

    public Toggle blockBrakeToggle;

    public Toggle changeCarRotationToggle;

    public Toggle changeTrainTargetVelocityToggle;

    public TrackBuilderToggleGroup slopeToggleGroup;

    public SlopeButton[] slopeButtons;

    public TrackBuilderToggleGroup curveToggleGroup;

    public CurveButton[] curveButtons;

    public InputField segmentSizeInputField;

    public Button increaseSegmentSizeButton;

    public Button resetBankingAngleButton;

    public TrackBuilderToggleGroup specialSegmentToggleGroup;

    public Transform specialSegmentContentPanel;

    public Transform specialSegmentSettingsPanel;

    public TrackBuilderSpecialSegmentEntry specialSegmentEntryGO;

    public FabricEvent destroySegmentSound;

    public TrackedRideVisualizerSelectionDropdown visualizerSelectionDropdown;

    /// <summary>
    /// Starts in edit mode; onStartEditing resets it to edit, and build, remove and
    /// moveTrackCursorPosition switch it afterwards.
    /// </summary>
    private Mode mode = Mode.EDIT;

    /// <summary>
    /// One entry per special segment the edited ride supports, rebuilt in onStartEditing and read
    /// by updateBuildOptions and setSegmentPrefab to match the active toggle.
    /// </summary>
    private TrackBuilderSpecialSegmentEntry[] specialSegmentEntries;

    /// <summary>
    /// Per-builder copy of the highlight material whose color Update pulses every frame, so the
    /// shared material asset keeps its own color.
    /// </summary>
    private Material currentlySelectedSegmentMaterialInstance;

    /// <summary>
    /// Tag of the material manager that marks the highlighted segment; the calls below pass the
    /// same text as a literal, so the two must match.
    /// </summary>
    private const string selectedSegmentHighlightTag = "SelectedSegmentHighlight";

    /// <summary>
    /// Prefab that the ghost and the next built segment are instantiated from; setSegmentPrefab
    /// reassigns it on every options refresh.
    /// </summary>
    private TrackSegment4 currentSegmentPrefab;

    /// <summary>
    /// Shared build settings (size, slope, curve, banking, flags, special prefab) applied to both
    /// the ghost and the built segment; replaced with a fresh instance each time the builder is
    /// enabled.
    /// </summary>
    private TrackSegmentSettings trackSegmentSettings;

    /// <summary>
    /// The preview segment's object; killGhost destroys it, and build treats a missing ghost as
    /// "not at an open end".
    /// </summary>
    private GameObject ghost;

    /// <summary>
    /// One height tooltip per segment, the ghost included, so repeated refreshes reuse a tooltip
    /// rather than stack new ones.
    /// </summary>
    private Dictionary<TrackSegment4, HeightTooltip> heightMarks = new Dictionary<TrackSegment4, HeightTooltip>();

    /// <summary>
    /// Settings panels created for the ghost or the selected segment; each refresh destroys all of
    /// them before creating the next.
    /// </summary>
    private List<SegmentSettingsUI> activeSegmentSettingsUIs = new List<SegmentSettingsUI>();

    /// <summary>
    /// Floating cost label for the ghost, reused across ghost rebuilds; build lets it float away
    /// and drops the reference so the next ghost gets a new label.
    /// </summary>
    private MoneyLabel priceTag;

    private TrackedRide trackedRide;

    private Vector2 scrollPosition;

    private Vector2 scrollPositionStats;

    private bool showGs;

    private bool showAirtime;

    private bool showVelocity;

    private bool showStats;

    /// <summary>
    /// True between onStartEditing and onStopEditing; it also drives the canvas group's
    /// interactable flag, so the toolbar is unusable with no ride loaded.
    /// </summary>
    private bool isEditing;

    /// <summary>
    /// Index into the track's segment list of the segment the ghost follows (edit mode) or that is
    /// highlighted (selection mode).
    /// </summary>
    private int trackCursorPosition;

    /// <summary>
    /// Single entrance, exit or ride builder spawned from here; starting another one destroys the
    /// previous one first.
    /// </summary>
    private Builder activeBuilder;

    /// <summary>
    /// Added to the train that onStartEditing spawns, so that train renders with the ghost material
    /// and can show stats.
    /// </summary>
    private GhostTrainControl ghostTrainControl;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Wires the toolbar once per component lifetime: a confirming click on a curve, slope or
    /// station toggle builds right away, and a plain click that changes the choice rebuilds the
    /// ghost.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        base.isMouseTool = false;
        // Straight is the default prefab until setSegmentPrefab runs for a ride.
        currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Straight);
        // Instantiating makes a private copy, so the per-frame color changes in Update never alter
        // the shared material asset.
        currentlySelectedSegmentMaterialInstance = UnityEngine.Object.Instantiate(currentlySelectedSegmentMaterial);
        bankingAngleSlider = GetComponentInChildren<UIBankingAngleSlider>();
        if (bankingAngleSlider != null)
        {
            bankingAngleSlider.OnDeltaAngleChanged += onSetBankingDeltaAngle;
        }

        CurveButton[] curveButtonArray = curveButtons;
        foreach (CurveButton curveButton in curveButtonArray)
        {
            curveButton.toggle.OnConfirmClick += build;
            curveButton.toggle.OnHasBeenChangedThroughClick += generateNewGhost;
        }

        SlopeButton[] slopeButtonArray = slopeButtons;
        foreach (SlopeButton slopeButton in slopeButtonArray)
        {
            slopeButton.toggle.OnConfirmClick += build;
            slopeButton.toggle.OnHasBeenChangedThroughClick += generateNewGhost;
        }

        stationToggle.OnConfirmClick += build;
        stationToggle.OnHasBeenChangedThroughClick += generateNewGhost;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Each time the window opens, the settings start fresh with size 1 and no ride, so nothing
    /// works until onStartEditing is called.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        trackSegmentSettings = new TrackSegmentSettings();
        if (segmentSizeInputField != null)
        {
            segmentSizeInputField.text = "1";
        }

        trackedRide = null;
        BGMusicController.Instance.setTrackBuilderOpened(true);
    }

    /// <summary>
    /// Cleanup is skipped while the game quits; otherwise the ghost, labels, highlights and event
    /// hooks are released and the builder music flag is cleared.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (!GameController.Instance.isQuittingGame)
        {
            onStopEditing();
            removeHeightmarks();
            BGMusicController.Instance.setTrackBuilderOpened(false);
        }
    }

    /// <summary>
    /// Besides the cleanup done on disable, this also destroys any entrance, exit or ride builder
    /// that was spawned from here.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (!GameController.Instance.isQuittingGame)
        {
            onStopEditing();
            removeHeightmarks();
            if (activeBuilder != null)
            {
                UnityEngine.Object.Destroy(activeBuilder.gameObject);
            }
        }
    }

    /// <summary>
    /// Tears down all editing state for the current ride; it runs before another ride is loaded and
    /// when the window is disabled or destroyed. Trains are removed only while the ride is still
    /// closed, which takes away the train added in onStartEditing.
    /// </summary>
    private void onStopEditing()
    {
        killGhost();
        if (priceTag != null)
        {
            UnityEngine.Object.Destroy(priceTag.gameObject);
        }

        foreach (SegmentSettingsUI activeSegmentSettingsUI in activeSegmentSettingsUIs)
        {
            UnityEngine.Object.Destroy(activeSegmentSettingsUI.gameObject);
        }

        activeSegmentSettingsUIs.Clear();
        if (trackedRide != null && isEditing)
        {
            trackedRide.triggerOnTrainSettingsMightHaveChanged();
            if (trackedRide.state == Attraction.State.CLOSED)
            {
                trackedRide.removeAllTrains();
            }
        }

        // Every segment's highlight is cleared here, since a highlighted segment may sit anywhere
        // on the track after moving the cursor.
        if (trackedRide != null)
        {
            if (trackedRide.Track != null)
            {
                foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
                {
                    if (!(trackSegment == null))
                    {
                        Utility.destroyMaterialManager(trackSegment.transform, "SelectedSegmentHighlight", true);
                    }
                }
            }

            // Unhooking these stops a later track or ride event from reaching this builder after
            // it has moved on to another ride.
            trackedRide.Track.OnAddTrackSegment -= onAddSegment;
            trackedRide.Track.OnRemoveTrackSegment -= onRemoveSegment;
            trackedRide.OnStateChanged -= onRideStateChanged;
            trackedRide.OnKilled -= onRideKilled;
        }

        // After this the toolbar can't be clicked until editing starts again.
        isEditing = false;
        canvasGroup.interactable = isEditing;
    }

    private void onRideKilled()
    {
        GetComponentInParent<UIWindowFrame>().close();
    }

    /// <summary>
    /// Places the cursor on the last segment of the track, so the ghost continues from the end the
    /// segment list holds last.
    /// </summary>
    public void onStartEditing(TrackedRide trackedRide)
    {
        onStartEditing(trackedRide, trackedRide.Track.trackSegments.Count - 1);
    }

    /// <summary>
    /// Rejects a null ride or an index past the end before any state changes. When the segment at
    /// that index already connects to its successor, there is no open end to extend, so the builder
    /// switches to selection mode and highlights it.
    /// </summary>
    public void onStartEditingAt(TrackedRide trackedRide, int trackCursorPosition)
    {
        if (trackedRide == null)
        {
            Debug.LogWarning("Can't edit this ride - it's null.");
            return;
        }

        if (trackCursorPosition >= trackedRide.Track.trackSegments.Count)
        {
            Debug.LogWarning("Can't edit track at position " + trackCursorPosition + " - track isn't this long.");
            return;
        }

        onStartEditing(trackedRide, trackCursorPosition);
        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        if (trackSegment.isConnectedToNextSegment)
        {
            mode = Mode.SELECTION;
            // With a delta of 0 the cursor keeps its index and falls to the last branch of
            // moveTrackCursorPosition, which attaches the highlight.
            moveTrackCursorPosition(0);
        }
    }

    /// <summary>
    /// Loads a ride into the builder. Any earlier session is stopped first so its event hooks are
    /// removed; then the ride is closed, a ghost train is added, the toolbar is fitted to what this
    /// ride allows, and the first ghost is generated.
    /// </summary>
    private void onStartEditing(TrackedRide trackedRide, int trackCursorPosition)
    {
        if (isEditing)
        {
            onStopEditing();
        }

        this.trackedRide = trackedRide;
        visualizerSelectionDropdown.setTrackedRide(trackedRide);
        trackedRide.Track.OnAddTrackSegment += onAddSegment;
        trackedRide.Track.OnRemoveTrackSegment += onRemoveSegment;
        trackedRide.OnStateChanged += onRideStateChanged;
        trackedRide.OnKilled += onRideKilled;
        // Setting the state here happens before the state hook could close the window, because the
        // hook only reacts to later changes.
        trackedRide.setState(Attraction.State.CLOSED);
        Train train = trackedRide.addTrain(trackedRide.trainGO);
        ghostTrainControl = train.gameObject.AddComponent<GhostTrainControl>();
        ghostTrainControl.ghostMaterial = ghostMaterial;
        ghostTrainControl.showStats(showGhostStatsToggle.isOn);
        isEditing = true;
        canvasGroup.interactable = isEditing;
        this.trackCursorPosition = trackCursorPosition;
        mode = Mode.EDIT;
        // The banking slider range follows the ride's maximum, and rides with a maximum of 0 hide
        // banking entirely.
        bankingAngleSlider.angleLimit = trackedRide.maxBankingAngle;
        bankingModule.SetActive(trackedRide.maxBankingAngle != 0);
        // A slope button is usable when the size of its height change lies within the ride's up or
        // down range, picked by the sign of the change. Example: maxDeltaHeightUp 4,
        // maxDeltaHeightDown 1 and a button of -2 give canGoUp true and canGoDown false, so active
        // is false.
        SlopeButton[] slopeButtonArray = slopeButtons;
        foreach (SlopeButton slopeButton in slopeButtonArray)
        {
            bool active = true;
            bool canGoUp = true;
            canGoUp = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightUp &&
                      Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightUp;
            bool canGoDown = true;
            canGoDown = Mathf.Abs(slopeButton.deltaHeight) <= trackedRide.maxDeltaHeightDown &&
                        Mathf.Abs(slopeButton.deltaHeight) >= trackedRide.minDeltaHeightDown;
            active = ((!(slopeButton.deltaHeight > 0f)) ? canGoDown : canGoUp);
            // When up and down agree the button is shown or hidden outright; when they differ it
            // stays in the layout but is disabled and made fully transparent, so its mirror button
            // keeps its position.
            if (canGoUp == canGoDown)
            {
                slopeButton.toggle.gameObject.SetActive(active);
            }
            else
            {
                slopeButton.toggle.enabled = active;
                if (!active)
                {
                    slopeButton.toggle.image.color = new Color(0f, 0f, 0f, 0f);
                }
            }
        }

        liftToggle.gameObject.SetActive(trackedRide.canHaveLifts);
        brakeToggle.gameObject.SetActive(trackedRide.canHaveBrakes);
        blockBrakeToggle.gameObject.SetActive(trackedRide.canHaveBlockBrakes);
        changeCarRotationToggle.gameObject.SetActive(trackedRide.canChangeCarRotation);
        changeTrainTargetVelocityToggle.gameObject.SetActive(trackedRide.canChangeTargetVelocityPerSegment);
        // Entries from a previous ride are destroyed before new ones are added for this ride.
        foreach (Transform child in specialSegmentContentPanel)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }

        List<TrackBuilderSpecialSegmentEntry> list = new List<TrackBuilderSpecialSegmentEntry>();
        int entryCount = 0;
        SpecialSegmentSettings[] specialSegments = ScriptableSingleton<AssetManager>.Instance.specialSegments;
        foreach (SpecialSegmentSettings specialSegmentSettings in specialSegments)
        {
            if (!trackedRide.specialSegments.hasSpecialSegment(specialSegmentSettings))
            {
                continue;
            }

            // Inverted elements are left out for rides whose banking can't pass 90 degrees, unless
            // the restriction flag is set.
            if (specialSegmentSettings.isInverted && trackedRide.maxBankingAngle <= 90 && !Global.NO_TRACKBUILDER_RESTRICTIONS)
            {
                continue;
            }

            TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry =
                UnityEngine.Object.Instantiate(specialSegmentEntryGO);
            trackBuilderSpecialSegmentEntry.toggle.group = specialSegmentToggleGroup;
            trackBuilderSpecialSegmentEntry.toggle.OnConfirmClick += build;
            trackBuilderSpecialSegmentEntry.toggle.OnHasBeenChangedThroughClick += generateNewGhost;
            trackBuilderSpecialSegmentEntry.trackBuilder = this;
            trackBuilderSpecialSegmentEntry.segmentSettings = specialSegmentSettings;
            trackBuilderSpecialSegmentEntry.transform.SetParent(specialSegmentContentPanel, false);
            list.Add(trackBuilderSpecialSegmentEntry);
            entryCount++;
        }

        specialSegmentEntries = list.ToArray();
        // Assigning the saved preferences here makes the toggles match what the player last chose.
        showHeightMarksToggle.isOn = Settings.Instance.trackBuilderShowHeightmarks;
        showGhostStatsToggle.isOn = Settings.Instance.trackBuilderShowGhostStats;
        generateNewGhost();
        // The view may be forced underground when the end of the cursor segment lies below the
        // terrain surface as sampled by the mesh generator.
        TrackSegment4 anchorSeg = trackedRide.Track.trackSegments[trackCursorPosition];
        gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(
            anchorSeg.getPoint(1f),
            anchorSeg.getNormal(1f)));
    }

    /// <summary>
    /// Closes the builder window once the ride leaves the state with enum value 0 or has been
    /// cleared, so the track can't be edited in any other state.
    /// </summary>
    private void onRideStateChanged(Attraction.State previousState)
    {
        if (trackedRide == null || trackedRide.state != 0)
        {
            GetComponentInParent<UIWindowFrame>().close();
        }
    }

    protected override void Update()
    {
        base.Update();
        // The color swings between 0.5 and 1.5 times white as the sine of the inherited pulse
        // value runs from -1 to 1.
        currentlySelectedSegmentMaterialInstance.color = Color.white * (1f + Mathf.Sin(ghostPulse) * 0.5f);
        // The remove key is ignored while a text field has focus, so typing into the size field
        // can't delete track.
        if (Input.GetButtonDown("Remove") && !UIUtility.isInputFieldFocused())
        {
            remove();
        }
    }

    /// <summary>
    /// Debug-only immediate-mode panel, drawn only when debug UI is on; it offers stats and
    /// shortcut buttons alongside the normal toolbar.
    /// </summary>
    private void OnGUI()
    {
        if (!ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI)
        {
            return;
        }

        if (trackedRide != null && showStats)
        {
            GUILayout.BeginArea(new Rect(Screen.width - 480, 0f, 220f, Screen.height));
            scrollPositionStats = GUILayout.BeginScrollView(scrollPositionStats);
            GUILayout.BeginVertical();
            if (trackedRide.Track.trains.Count > 0)
            {
                // Train velocity is multiplied by 3.6 to show km/h; the first train is used, which
                // is the ghost train while editing.
                GUILayout.Label("Velocity: " + (trackedRide.Track.trains[0].velocity * 3.6f).ToString("#.00") +
                                "km/h");
            }

            GUILayout.Label("Excitement: " + trackedRide.stats.ratingExcitement);
            GUILayout.Label("Intensity: " + trackedRide.stats.ratingIntensity);
            GUILayout.Label("Nausea: " + trackedRide.stats.ratingNausea);
            GUILayout.Label("Velocity (max): " + (trackedRide.stats.maxVelocity * 3.6f).ToString("#.00") + "km/h");
            GUILayout.Label("Velocity (avg): " + (trackedRide.stats.averageVelocity * 3.6f).ToString("#.00") + "km/h");
            GUILayout.Label("Vertical G (min): " + trackedRide.stats.minVertG.ToString("#.00"));
            GUILayout.Label("Vertical G (max): " + trackedRide.stats.maxVertG.ToString("#.00"));
            GUILayout.Label("Lateral G (min): " + trackedRide.stats.minLatG.ToString("#.00"));
            GUILayout.Label("Lateral G (max): " + trackedRide.stats.maxLatG.ToString("#.00"));
            GUILayout.Label("Longitudinal G (min): " + trackedRide.stats.minLongG.ToString("#.00"));
            GUILayout.Label("Longitudinal G (max): " + trackedRide.stats.maxLongG.ToString("#.00"));
            GUILayout.Label("Drops: " + trackedRide.stats.drops);
            GUILayout.Label("Inversions: " + trackedRide.stats.inversions);
            GUILayout.Label("Head Choppers: " + trackedRide.stats.headChoppers);
            GUILayout.Label("Air Time: " + trackedRide.stats.airTime + "s");
            GUILayout.Label("Length: " + trackedRide.stats.rideLengthDistance + "m");
            GUILayout.Label("Length (underground): " + trackedRide.stats.rideLengthDistanceUnderground + "m");
            GUILayout.EndVertical();
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        // Main debug panel occupies the rightmost 240 pixels, and the stats panel sits just left
        // of it.
        GUILayout.BeginArea(new Rect(Screen.width - 240, 0f, 240f, Screen.height));
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Coaster");
        Settings.Instance.trackBuilderShowHeightmarks =
            GUILayout.Toggle(Settings.Instance.trackBuilderShowHeightmarks, "Heightmarks");
        GUILayout.EndHorizontal();
        if (GUILayout.Button("Build"))
        {
            build();
        }

        if (GUILayout.Button("Remove"))
        {
            remove();
        }

        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        if (GUILayout.Button("Straight"))
        {
            setCurve(0);
        }

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Left"))
        {
            setCurve(-90);
        }

        if (GUILayout.Button("Right"))
        {
            setCurve(90);
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Left45"))
        {
            setCurve(-45);
        }

        if (GUILayout.Button("Right45"))
        {
            setCurve(45);
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Up"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = 1f;
            generateNewGhost();
        }

        if (GUILayout.Button("Down"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = -1f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Up 1/2"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = 0.5f;
            generateNewGhost();
        }

        if (GUILayout.Button("Down 1/2"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = -0.5f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Up 1/4"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = 0.25f;
            generateNewGhost();
        }

        if (GUILayout.Button("Down 1/4"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = -0.25f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Up 1/8"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = 0.125f;
            generateNewGhost();
        }

        if (GUILayout.Button("Down 1/8"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
            trackSegmentSettings.deltaHeight = -0.125f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Brake"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Brake);
            generateNewGhost();
        }

        if (GUILayout.Button("BlockBrake"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.BlockBrake);
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Loop"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Loop);
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("CorkLeft"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
            trackSegmentSettings.curveAngle = -90f;
            generateNewGhost();
        }

        if (GUILayout.Button("CorkRight"))
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Corkscrew);
            trackSegmentSettings.curveAngle = 90f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        bool lifthill = GUILayout.Toggle(trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL), "Lifthill");
        if (lifthill != trackSegmentSettings.hasSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL))
        {
            trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, lifthill);
            generateNewGhost();
        }

        GUILayout.EndVertical();
        GUILayout.BeginVertical();
        GUILayout.Label("Size");
        GUILayout.BeginHorizontal();
        int size = trackSegmentSettings.size;
        // A failed parse writes 0 into the size, which differs from the old value and is then
        // raised to 1; for example typing "abc" gives size 1.
        int.TryParse(GUILayout.TextField(trackSegmentSettings.size.ToString()), out trackSegmentSettings.size);
        if (trackSegmentSettings.size != size)
        {
            if (trackSegmentSettings.size < 1)
            {
                trackSegmentSettings.size = 1;
            }

            generateNewGhost();
        }

        if (GUILayout.Button("+"))
        {
            trackSegmentSettings.size++;
            generateNewGhost();
        }

        if (GUILayout.Button("-"))
        {
            trackSegmentSettings.size--;
            if (trackSegmentSettings.size < 1)
            {
                trackSegmentSettings.size = 1;
            }

            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        GUILayout.Label("Banking Angle");
        GUILayout.BeginHorizontal();
        float deltaRotation = trackSegmentSettings.deltaRotation;
        // A failed parse writes 0 into the banking delta, which rebuilds the ghost with no extra
        // banking.
        float.TryParse(GUILayout.TextField(trackSegmentSettings.deltaRotation.ToString()),
            out trackSegmentSettings.deltaRotation);
        if (trackSegmentSettings.deltaRotation != deltaRotation)
        {
            generateNewGhost();
        }

        if (GUILayout.Button("+"))
        {
            trackSegmentSettings.deltaRotation += 5f;
            generateNewGhost();
        }

        if (GUILayout.Button("-"))
        {
            trackSegmentSettings.deltaRotation -= 5f;
            generateNewGhost();
        }

        GUILayout.EndHorizontal();
        if (GUILayout.Button("Open"))
        {
            trackedRide.setState(Attraction.State.OPENED);
        }

        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Turns the current ghost into a real segment after the cursor. The price is charged and the
    /// cursor moves onto the new segment; if it joins the following segment the builder switches to
    /// selection, and if the track is now closed it opens the ride's info window instead of making
    /// a new ghost.
    /// </summary>
    public void build()
    {
        // No ghost exists in selection mode or when editing hasn't started, so there is nothing to
        // build.
        if (ghost == null)
        {
            ErrorMessageController.showErrorMessage("You can only build track segments at the front end of the track.");
        }
        else
        {
            BuildableObject buildableObject = ghost.GetComponent<BuildableObject>();
            BuildableObject.CanBuild canBuild = buildableObject.canBuild();
            if (canBuild.result)
            {
                // Objects in the way are removed only when the build check reports that building
                // replaces them.
                if (canBuild.removesObjects)
                {
                    buildableObject.destructCollidingObjects();
                }

                TrackSegment4 trackSegment = UnityEngine.Object.Instantiate(currentSegmentPrefab);
                // The final argument is false here and true for the ghost, which marks the ghost
                // as a preview.
                trackSegment.initiateFromSettings(trackSegmentSettings, false);
                // The cursor is advanced before inserting, so the segment goes directly after the
                // previous cursor segment and the cursor ends up on it; for example cursor 4
                // becomes 5 and the segment is inserted at 5.
                trackCursorPosition++;
                trackedRide.Track.addSegment(trackSegment, trackCursorPosition);
                trackSegment.Initialize();
                onAddOrRemoveTrackPiece();
                // When the new segment connects to the one after it, the track has no open end
                // here any more, so the segment is highlighted and the builder switches to
                // selection.
                if (trackSegment.isConnectedTo(
                        trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition)]))
                {
                    Utility.attachMaterialManager(
                        trackSegment.transform,
                        "SelectedSegmentHighlight",
                        currentlySelectedSegmentMaterialInstance,
                        null,
                        true);
                    mode = Mode.SELECTION;
                }

                BuildableObject builtObject = trackSegment.GetComponent<BuildableObject>();
                float realPrice = builtObject.getRealPrice();
                // The cost is charged as a negative construction transaction, using the built
                // segment's own price.
                gameController.park.parkInfo.moneyTransaction(0f - realPrice,
                    MonthlyTransactions.Transaction.CONSTRUCTION);
                // The ghost's label shows the final cost and floats away; clearing the reference
                // makes the next generateNewGhost create a fresh label.
                if (priceTag != null)
                {
                    priceTag.setMoney(0f - realPrice);
                    priceTag.floatAwayFast();
                    priceTag = null;
                }

                if (builtObject != null)
                {
                    builtObject.onBuild();
                }

                EventManager.Instance.PostEvent(trackedRide.trackSpawnSound.name);
                if (trackedRide.Track.isClosedTrack)
                {
                    // A ride that now has a closed loop and at most one train gets as many trains
                    // as the track can hold.
                    if (trackedRide.trainCount <= 1)
                    {
                        trackedRide.trainCount = trackedRide.Track.calculateMaxTrainCount();
                    }

                    trackedRide.onOpenInfoWindow();
                }
                else
                {
                    generateNewGhost();
                }
            }
            else
            {
                ErrorMessageController.showErrorMessage(canBuild.message);
            }
        }
    }

    /// <summary>
    /// Deletes the segment under the cursor and moves the cursor back one step. When the track
    /// becomes empty, the whole ride is destroyed and a new ride builder for the same ride type is
    /// spawned so the player can place it again.
    /// </summary>
    public void remove()
    {
        if (trackedRide == null || trackCursorPosition < 0 ||
            trackCursorPosition >= trackedRide.Track.trackSegments.Count)
        {
            return;
        }

        mode = Mode.EDIT;
        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        BuildableObject buildableObject = trackSegment.GetComponent<BuildableObject>();
        // Nothing happens when the segment refuses to be destructed.
        if (buildableObject.destruct())
        {
            EventManager.Instance.PostEvent(destroySegmentSound.name);
            trackedRide.Track.removeSegment(trackCursorPosition);
            // The step back wraps around: with 4 segments and cursor 0, the list shrinks to 3 and
            // the cursor becomes 2; cursor 3 becomes 2 too.
            trackCursorPosition = getNextSegmentPosition(trackCursorPosition, -1);
            if (trackedRide.Track.trackSegments.Count > 0)
            {
                onAddOrRemoveTrackPiece();
                generateNewGhost();
                return;
            }

            // The reference name is read before the ride is destructed, because it is needed to
            // look up the prefab afterwards.
            string referenceName = trackedRide.getReferenceName();
            onStopEditing();
            trackedRide.destruct();
            trackedRide = null;
            TrackedRide ridePrefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(referenceName) as TrackedRide;
            if (ridePrefab != null)
            {
                TrackedRideBuilder trackedRideBuilder =
                    UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.trackedRideBuilderGO);
                trackedRideBuilder.builtObjectGO = ridePrefab;
                if (activeBuilder != null)
                {
                    UnityEngine.Object.Destroy(activeBuilder.gameObject);
                }

                activeBuilder = trackedRideBuilder;
            }
            else
            {
                GetComponentInParent<UIWindowFrame>().close();
            }
        }
    }

    /// <summary>
    /// Choosing a slope clears any special element, since those replace the normal slope and curve
    /// choice.
    /// </summary>
    public void onSelectedSlopeChanged(bool selected)
    {
        if (selected)
        {
            specialSegmentToggleGroup.SetAllTogglesOff();
        }
    }

    public void setSlope(float deltaHeight)
    {
    }

    public void onSelectedCurveChanged(bool selected)
    {
        if (selected)
        {
            specialSegmentToggleGroup.SetAllTogglesOff();
        }
    }

    public void setCurve(int angle)
    {
    }

    /// <summary>
    /// Sets the slider to 0; the ghost follows only if the slider reports the change through its
    /// delta event.
    /// </summary>
    public void resetBankingAngle()
    {
        bankingAngleSlider.angle = 0;
    }

    /// <summary>
    /// Slider callback: the delta is stored as the segment's extra banking and the ghost is rebuilt
    /// with it.
    /// </summary>
    public void onSetBankingDeltaAngle(int deltaAngle)
    {
        trackSegmentSettings.deltaRotation = deltaAngle;
        generateNewGhost();
    }

    /// <summary>
    /// A change that would drop the size to 0 or below is ignored; otherwise the size is kept
    /// between 1 and the prefab's maximum. Example: size 3, maximum 4, delta +2 gives 4; delta -3
    /// would give 0 and is ignored.
    /// </summary>
    public void changeSegmentSize(int delta)
    {
        if (trackSegmentSettings.size + delta > 0)
        {
            trackSegmentSettings.size = Mathf.Clamp(trackSegmentSettings.size + delta, 1,
                currentSegmentPrefab.getMaximumSize());
            segmentSizeInputField.text = trackSegmentSettings.size.ToString();
            generateNewGhost();
        }
    }

    /// <summary>
    /// Saves the preference first, because addHeightmarkForSegment returns nothing while it is off.
    /// Turning it on adds marks for every segment and a fixed, always-visible mark for the ghost;
    /// turning it off kills all marks.
    /// </summary>
    public void changeShowHeightmarks(bool showHeightmarks)
    {
        Settings.Instance.trackBuilderShowHeightmarks = showHeightmarks;
        if (showHeightmarks && trackedRide != null)
        {
            for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
            {
                addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
            }

            if (ghost != null)
            {
                TrackSegment4 ghostSegment = ghost.GetComponent<TrackSegment4>();
                if (ghostSegment != null)
                {
                    HeightTooltip heightTooltip = addHeightmarkForSegment(ghostSegment);
                    heightTooltip.canScale = false;
                    heightTooltip.showInstantly();
                }
            }
        }
        else
        {
            removeHeightmarks();
        }
    }

    /// <summary>
    /// Reuses or creates the tooltip for a segment and places it at the track pivot above a point
    /// on the segment. A segment not connected to its predecessor is marked at its start, and all
    /// others, including the ghost, at their end.
    /// </summary>
    private HeightTooltip addHeightmarkForSegment(TrackSegment4 trackSegment)
    {
        if (!Settings.Instance.trackBuilderShowHeightmarks)
        {
            return null;
        }

        HeightTooltip heightTooltip;
        if (heightMarks.ContainsKey(trackSegment))
        {
            heightTooltip = heightMarks[trackSegment];
        }
        else
        {
            heightTooltip = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.heightTooltipGO);
            heightMarks.Add(trackSegment, heightTooltip);
        }

        float t = 1f;
        if (!trackSegment.isPreview && !trackSegment.isConnectedToPreviousSegment)
        {
            t = 0f;
        }

        Vector3 point = trackSegment.getPoint(t);
        Vector3 worldPosition = trackedRide.meshGenerator.getTrackPivot(point, trackSegment.getNormal(t));
        heightTooltip.setData(worldPosition, TextUtility.formatHeightmark(point.y));
        // Open ends, and segments whose height changes by more than 0.1 while their direction is
        // nearly level, always show their mark; all other marks are enabled but hidden and may
        // scale. The && binds tighter, so only the height pair is combined.
        if (!trackSegment.isConnectedToNextSegment || !trackSegment.isConnectedToPreviousSegment ||
            Mathf.Abs(trackSegment.getStartpoint().y - trackSegment.getEndpoint().y) > 0.1f &&
            Mathf.Abs(trackSegment.getDirection().y) < 0.1f)
        {
            heightTooltip.canScale = false;
            heightTooltip.showInstantly();
        }
        else
        {
            heightTooltip.canScale = true;
            heightTooltip.enableButHide();
        }

        return heightTooltip;
    }

    /// <summary>
    /// Destroys the one tooltip for a segment and removes its key, so a later refresh makes a new
    /// one.
    /// </summary>
    private void removeHeightmarkForSegment(TrackSegment4 trackSegment)
    {
        if (heightMarks.ContainsKey(trackSegment))
        {
            UnityEngine.Object.Destroy(heightMarks[trackSegment].gameObject);
            heightMarks.Remove(trackSegment);
        }
    }

    /// <summary>
    /// Kills every tooltip and clears the map, as done when marks are turned off or editing stops.
    /// </summary>
    private void removeHeightmarks()
    {
        foreach (HeightTooltip heightTooltip in heightMarks.Values)
        {
            heightTooltip.kill();
        }

        heightMarks.Clear();
    }

    /// <summary>
    /// Saves the preference and applies it to the ghost train when one exists.
    /// </summary>
    public void changeShowGhostStats(bool showGhostStats)
    {
        Settings.Instance.trackBuilderShowGhostStats = showGhostStats;
        if (ghostTrainControl != null)
        {
            ghostTrainControl.showStats(showGhostStats);
        }
    }

    /// <summary>
    /// Only one placement builder exists at a time, so any running one is destroyed before the
    /// entrance builder takes its place.
    /// </summary>
    public void startBuildingEntrance()
    {
        if (activeBuilder != null)
        {
            UnityEngine.Object.Destroy(activeBuilder.gameObject);
        }

        activeBuilder = trackedRide.getNewEntranceBuilderInstance();
        activeBuilder.OnBuilt += onBuildEntrance;
    }

    public void startBuildingExit()
    {
        if (activeBuilder != null)
        {
            UnityEngine.Object.Destroy(activeBuilder.gameObject);
        }

        activeBuilder = trackedRide.getNewExitBuilderInstance();
        activeBuilder.OnBuilt += onBuildExit;
    }

    /// <summary>
    /// After an entrance is placed, an exit is asked for first if one is still needed, otherwise
    /// another entrance; the chain ends once neither is required.
    /// </summary>
    private void onBuildEntrance(SerializedMonoBehaviour builtObjectInstance)
    {
        if (trackedRide.requiresExit())
        {
            startBuildingExit();
        }
        else if (trackedRide.requiresEntrance())
        {
            startBuildingEntrance();
        }
    }

    /// <summary>
    /// Mirrors onBuildEntrance: a missing entrance is asked for before another exit.
    /// </summary>
    private void onBuildExit(SerializedMonoBehaviour builtObjectInstance)
    {
        if (trackedRide.requiresEntrance())
        {
            startBuildingEntrance();
        }
        else if (trackedRide.requiresExit())
        {
            startBuildingExit();
        }
    }

    /// <summary>
    /// Text field callback. A failed parse leaves size 0, so the size is kept and only the ghost is
    /// rebuilt. A value above the prefab's maximum is not stored; the field is rewritten to the
    /// maximum instead. Example: maximum 4 and input "7" set the field to "4".
    /// </summary>
    public void onChangeSegmentSize(string value)
    {
        int size = 1;
        int.TryParse(value, out size);
        if (size > 0)
        {
            if (trackSegmentSettings.size == size)
            {
                return;
            }

            if (size > currentSegmentPrefab.getMaximumSize())
            {
                segmentSizeInputField.text = currentSegmentPrefab.getMaximumSize().ToString();
                return;
            }

            trackSegmentSettings.size = size;
        }

        generateNewGhost();
    }

    /// <summary>
    /// Turning the lift on clears any special element, because lifts apply to normal segments.
    /// </summary>
    public void changeUseLift(bool useLift)
    {
        if (useLift)
        {
            specialSegmentToggleGroup.SetAllTogglesOff();
        }

        generateNewGhost();
    }

    /// <summary>
    /// Brakes are straight and unbanked, so switching them on resets the curve to straight and
    /// banking to zero.
    /// </summary>
    public void changeUseBrake(bool useBrake)
    {
        if (useBrake)
        {
            straightToggle.isOn = true;
            bankingAngleSlider.angle = 0;
        }

        generateNewGhost();
    }

    public void changeUseBlockBrake(bool useBrake)
    {
        if (useBrake)
        {
            straightToggle.isOn = true;
            bankingAngleSlider.angle = 0;
        }

        generateNewGhost();
    }

    /// <summary>
    /// The station takes over the segment shape: slope and curve choices are saved and turned off,
    /// modifiers are cleared and banking is locked at zero. Turning it off restores the saved
    /// choices only when no special element still needs them off.
    /// </summary>
    public void changeUseStation(bool useStation)
    {
        bankingAngleSlider.interactable = !useStation;
        if (useStation)
        {
            slopeToggleGroup.pushStateAndTurnOff();
            curveToggleGroup.pushStateAndTurnOff();
            segmentModifiersToggleGroup.SetAllTogglesOff();
            bankingAngleSlider.angle = 0;
        }
        else if (!specialSegmentToggleGroup.AnyTogglesOn())
        {
            slopeToggleGroup.restoreState();
            curveToggleGroup.restoreState();
        }
    }

    /// <summary>
    /// Car rotation changes can't share a segment with a station, so the station toggle is switched
    /// off.
    /// </summary>
    public void changeUseChangeCarRotation(bool useChangeCarRotation)
    {
        if (useChangeCarRotation)
        {
            stationToggle.isOn = false;
        }

        generateNewGhost();
    }

    public void changeUseChangeTrainTargetVelocity(bool useChangeTrainTargetVelocity)
    {
        if (useChangeTrainTargetVelocity)
        {
            stationToggle.isOn = false;
        }

        generateNewGhost();
    }

    /// <summary>
    /// Same save-and-restore of slope and curve choices as the station, keyed on whether an element
    /// is passed in or null.
    /// </summary>
    public void changeUseSpecialSegment(SpecialSegmentSettings specialSegment)
    {
        if (specialSegment != null)
        {
            slopeToggleGroup.pushStateAndTurnOff();
            curveToggleGroup.pushStateAndTurnOff();
            segmentModifiersToggleGroup.SetAllTogglesOff();
        }
        else if (!specialSegmentToggleGroup.AnyTogglesOn())
        {
            slopeToggleGroup.restoreState();
            curveToggleGroup.restoreState();
        }
    }

    /// <summary>
    /// Rebuilds the preview: options are re-evaluated first, since that sets currentSegmentPrefab
    /// and may flip toggles, and the old ghost is removed. In selection mode it stops there,
    /// leaving no ghost. Otherwise a preview segment is placed after the cursor segment, tinted by
    /// whether it can be built, and given a price label, tile projectors and a direction arrow.
    /// </summary>
    public void generateNewGhost()
    {
        if (trackedRide == null)
        {
            return;
        }

        updateBuildOptions();
        killGhost();
        if (mode != Mode.EDIT)
        {
            return;
        }

        TrackSegment4 ghostSegment = UnityEngine.Object.Instantiate(currentSegmentPrefab);
        // The ghost is given the track before being set up from the settings, and is marked not to
        // be saved and as a preview.
        ghostSegment.setTrack(trackedRide.Track);
        ghost = ghostSegment.gameObject;
        ghost.name = "Ghost";
        ghostSegment.dontSerialize = true;
        ghostSegment.isPreview = true;
        ghostSegment.initiateFromSettings(trackSegmentSettings, true);
        TrackSegment4 previousSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        if (trackedRide.Track.trackSegments.Count > 0)
        {
            ghostSegment.initiateFromPreviousSegment(previousSegment);
        }

        // Length and normals are computed against the cursor segment so the preview joins the
        // track at its end.
        ghostSegment.calculateLengthAndNormals(previousSegment);
        ghostSegment.Initialize();
        if (Settings.Instance.trackBuilderShowHeightmarks)
        {
            HeightTooltip heightTooltip = addHeightmarkForSegment(ghostSegment);
            heightTooltip.canScale = false;
            heightTooltip.showInstantly();
        }

        BuildableObject buildableObject = ghost.GetComponent<BuildableObject>();
        BuildableObject.CanBuild canBuild = buildableObject.canBuild();
        // Material choice: the can't-build material unless the check passes; when it passes but
        // would remove objects, the intersect material, else the normal ghost material.
        Material mat = ghostCantBuildMaterialInstance;
        if (canBuild.result)
        {
            if (canBuild.removesObjects)
            {
                mat = ghostIntersectMaterialInstance;
            }
            else
            {
                mat = ghostMaterialInstance;
            }
        }

        Utility.turnIntoMaterial(ghost.transform, mat);
        // No price label is shown in the scenario editor.
        if (!GameController.Instance.isInScenarioEditor)
        {
            if (priceTag == null)
            {
                priceTag = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
            }

            priceTag.screenOffset = new Vector3(60f, -20f, 0f);
            priceTag.worldPosition = ghostSegment.getEndpoint();
            priceTag.setMoney(0f - buildableObject.getRealPrice());
        }

        // Each grid tile the ghost crosses gets a projector parented to the ghost, so destroying
        // the ghost also removes them. Four particular crossed-side values use a diagonal
        // projector with a chosen facing; any other value uses the square one.
        CrossedTiles crossedTiles = ghostSegment.getCrossedTiles();
        foreach (CrossedTileInfo crossedTilesInfo in crossedTiles.crossedTilesInfo)
        {
            int crossedSides = crossedTiles.getCrossedSides(crossedTilesInfo.getWorldX(), crossedTilesInfo.getWorldZ());
            bool isDiagonal = false;
            Vector3 forward = Vector3.forward;
            if (crossedSides == 3)
            {
                isDiagonal = true;
                forward = Vector3.back;
            }
            else if (crossedSides == 6)
            {
                isDiagonal = true;
                forward = Vector3.right;
            }
            else if (crossedSides == 12)
            {
                isDiagonal = true;
                forward = Vector3.forward;
            }
            else if (crossedSides == 9)
            {
                isDiagonal = true;
                forward = Vector3.left;
            }

            GameObject projector;
            if (isDiagonal)
            {
                projector =
                    UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance
                        .gridCellDiagonalProjectorGO);
                projector.transform.forward = forward;
            }
            else
            {
                projector =
                    UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
            }

            projector.transform.parent = ghost.transform;
            // The projector sits above the tile centre, 0.5 in from the tile's lower corner on
            // both axes, at height 20.
            projector.transform.position = new Vector3(crossedTilesInfo.getWorldX() + 0.5f, 20f,
                crossedTilesInfo.getWorldZ() + 0.5f);
        }

        GameObject directionIndicator = UnityEngine.Object.Instantiate(buildDirectionIndicatorGO);
        Vector3 tangentPoint = ghostSegment.getTangentPoint(1f);
        Vector3 normal = ghostSegment.getNormal(1f).normalized;
        directionIndicator.transform.parent = ghost.transform;
        // The arrow sits at the ghost's end, 0.15 against the track normal and 0.1 along the
        // tangent, facing along the track with the flipped normal as its up direction.
        directionIndicator.transform.position =
            ghostSegment.getPoint(1f) - normal * 0.15f + tangentPoint * 0.1f;
        directionIndicator.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal);
        updateSegmentSettingsUI();
    }

    /// <summary>
    /// Moves the cursor by delta with wrap-around and decides the mode. Stepping forward from the
    /// highlighted open end enters edit mode without moving; stepping back onto a segment with an
    /// open end enters edit mode there; stepping back from the ghost highlights the cursor segment.
    /// Any other move, including delta 0, highlights the new segment and moves the cursor onto it.
    /// </summary>
    public void moveTrackCursorPosition(int delta)
    {
        // Old highlights are cleared only when leaving selection mode, since edit mode has none
        // attached.
        if (mode == Mode.SELECTION)
        {
            foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
            {
                Utility.destroyMaterialManager(trackSegment.transform, "SelectedSegmentHighlight", true);
            }
        }

        int newPosition = getNextSegmentPosition(trackCursorPosition, delta);
        TrackSegment4 currentSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        TrackSegment4 nextSegment = trackedRide.Track.trackSegments[getNextSegmentPosition(trackCursorPosition, 1)];
        TrackSegment4 newSegment = trackedRide.Track.trackSegments[newPosition];
        TrackSegment4 segmentAfterNew = trackedRide.Track.trackSegments[getNextSegmentPosition(newPosition, 1)];
        if (delta > 0 && mode == Mode.SELECTION && !currentSegment.isConnectedTo(nextSegment))
        {
            mode = Mode.EDIT;
        }
        else if (delta < 0 && mode == Mode.SELECTION && !newSegment.isConnectedTo(segmentAfterNew))
        {
            mode = Mode.EDIT;
            trackCursorPosition = newPosition;
        }
        else if (delta < 0 && mode == Mode.EDIT && !currentSegment.isConnectedTo(nextSegment))
        {
            Utility.attachMaterialManager(currentSegment.transform, "SelectedSegmentHighlight",
                currentlySelectedSegmentMaterialInstance, null, true);
            mode = Mode.SELECTION;
        }
        else
        {
            Utility.attachMaterialManager(newSegment.transform, "SelectedSegmentHighlight",
                currentlySelectedSegmentMaterialInstance, null, true);
            trackCursorPosition = newPosition;
            mode = Mode.SELECTION;
        }

        // The underground check uses the end of the target segment even when the cursor itself
        // stays put.
        gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(
            newSegment.getPoint(1f),
            newSegment.getNormal(1f)));
        generateNewGhost();
        updateSegmentSettingsUI();
        // Selection mode shows no ghost, so its price label is removed as well.
        if (mode == Mode.SELECTION && priceTag != null)
        {
            UnityEngine.Object.Destroy(priceTag.gameObject);
            priceTag = null;
        }
    }

    /// <summary>
    /// Wraps an index around the track. With 5 segments, 4 plus 1 gives 0, and 0 minus 1 gives 4; a
    /// delta of 0 returns the index unchanged. With no segments the sum is returned unwrapped.
    /// </summary>
    private int getNextSegmentPosition(int currentPosition, int delta = 1)
    {
        int position = currentPosition + delta;
        if (position < 0)
        {
            position = trackedRide.Track.trackSegments.Count - 1;
        }

        if (trackedRide.Track.trackSegments.Count > 0)
        {
            position %= trackedRide.Track.trackSegments.Count;
        }

        return position;
    }

    /// <summary>
    /// Re-evaluates which toolbar options the geometry at the cursor allows, then disables blocked
    /// toggles and switches off any toggle that became unusable. setSegmentPrefab runs both first
    /// and last: first so the checks see the current choices, last so the settings match toggles
    /// this method may have switched off.
    /// </summary>
    private void updateBuildOptions()
    {
        setSegmentPrefab();
        OptionAvailability curve45Availability = new OptionAvailability();
        OptionAvailability curve90Availability = new OptionAvailability();
        OptionAvailability slopeAvailability = new OptionAvailability();
        OptionAvailability specialSegmentAvailability = new OptionAvailability();
        OptionAvailability stationAvailability = new OptionAvailability();
        OptionAvailability brakeAvailability = new OptionAvailability();
        OptionAvailability liftAvailability = new OptionAvailability();
        OptionAvailability increaseSizeAvailability = new OptionAvailability();
        string slopesReason = I18N.GetString("Can't build on slopes");
        string steepSlopesReason = I18N.GetString("Can't build on steep slopes");
        string slopeTransitionsReason = I18N.GetString("Can't build on slope transitions");
        string verticalReason = I18N.GetString("Can't build vertical");
        string diagonalReason = I18N.GetString("Can't build diagonally");
        string curvedReason = I18N.GetString("Can't build curved");
        string bankedReason = I18N.GetString("Can't build banked");
        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        // The segment after the cursor, wrapping to the first one at the end of the list.
        int index = (trackCursorPosition + 1) % trackedRide.Track.trackSegments.Count;
        TrackSegment4 nextSegment = trackedRide.Track.trackSegments[index];
        float previousDeltaHeight = trackSegment.getDeltaHeight();
        // All geometry restrictions are skipped when the global no-restrictions flag is set,
        // leaving every option available.
        if (!Global.NO_TRACKBUILDER_RESTRICTIONS)
        {
            // When the cursor isn't at an open end, or the builder is in selection mode, curves,
            // slopes and special elements are blocked outright, with no reason listed.
            if (trackSegment.isConnectedTo(nextSegment) || mode != Mode.EDIT)
            {
                curve45Availability.isAvailable = false;
                curve90Availability.isAvailable = false;
                slopeAvailability.isAvailable = false;
                specialSegmentAvailability.isAvailable = false;
            }

            if (Mathf.Abs(trackSegment.getDirection().y) > Mathf.Epsilon)
            {
                curve45Availability.addCantBuildReason(slopesReason);
            }

            // Segments whose height change is larger than 8 count as vertical here and, like the
            // banking and curve-prefab checks below, block curves unless the ride can curve
            // vertically.
            if (Mathf.Abs(previousDeltaHeight) > 8f && !trackedRide.canCurveVertical)
            {
                curve45Availability.addCantBuildReason(verticalReason);
                curve90Availability.addCantBuildReason(verticalReason);
            }

            if (previousDeltaHeight > 0f && !trackedRide.canCurveUp)
            {
                curve45Availability.addCantBuildReason(slopesReason);
                curve90Availability.addCantBuildReason(slopesReason);
            }

            if (Mathf.Abs(previousDeltaHeight) > 0.01f && !trackedRide.canCurveSlopes)
            {
                curve45Availability.addCantBuildReason(slopesReason);
                curve90Availability.addCantBuildReason(slopesReason);
            }

            // Starting a slope from level track while also curving is blocked: previous change at
            // most 0.01 and any non-zero chosen height change.
            if (Mathf.Abs(previousDeltaHeight) <= 0.01f && Mathf.Abs(trackSegmentSettings.deltaHeight) > 0f)
            {
                curve45Availability.addCantBuildReason(slopeTransitionsReason);
                curve90Availability.addCantBuildReason(slopeTransitionsReason);
            }

            // A horizontal direction that is more than a small angle off the grid axis (dot
            // product below 0.8) counts as diagonal, which blocks 90-degree curves and stations.
            if (Vector3.Dot(trackSegment.getHorizontalDirection(), trackSegment.getAxisDirection()) < 0.8f)
            {
                curve90Availability.addCantBuildReason(diagonalReason);
                stationAvailability.addCantBuildReason(diagonalReason);
            }

            // Any total banking that is not a whole number of turns blocks stations and brakes.
            if (trackSegment.totalRotation % 360f != 0f)
            {
                stationAvailability.addCantBuildReason(bankedReason);
                brakeAvailability.addCantBuildReason(bankedReason);
            }

            if (Vector3.Angle(trackSegment.getHorizontalDirection(), trackSegment.getDirection()) > 1f)
            {
                stationAvailability.addCantBuildReason(slopesReason);
            }

            if (Mathf.Abs(previousDeltaHeight) > 0.55f)
            {
                brakeAvailability.addCantBuildReason(steepSlopesReason);
            }

            // Lifts allow a 10 percent margin over the ride's limit: with a limit of 2, height
            // changes up to 2.2 are fine for the previous segment and the chosen slope.
            if (Mathf.Abs(previousDeltaHeight) > trackedRide.maxDeltaHeightForLift * 1.1f ||
                trackSegmentSettings.deltaHeight > trackedRide.maxDeltaHeightForLift * 1.1f)
            {
                liftAvailability.addCantBuildReason(steepSlopesReason);
            }

            if (!trackedRide.canCurveLifts && trackSegmentSettings.curveAngle != 0f)
            {
                liftAvailability.addCantBuildReason(curvedReason);
            }

            // Stations need the cursor segment to end within 0.1 of a whole height; 3.05 passes,
            // while 3.5 fails and the message suggests 3 or 4.
            if (Mathf.Abs(trackSegment.getEndpoint().y - (float)Mathf.RoundToInt(trackSegment.getEndpoint().y)) >
                0.1f)
            {
                stationAvailability.addCantBuildReason(I18N.GetString(
                    "Must be at a full unit height, for example {0} or {1}, not {2}",
                    TextUtility.formatHeightmark(Mathf.FloorToInt(trackSegment.getEndpoint().y)),
                    TextUtility.formatHeightmark(Mathf.CeilToInt(trackSegment.getEndpoint().y)),
                    TextUtility.formatHeightmark(trackSegment.getEndpoint().y)));
            }

            if (trackSegmentSettings.size >= currentSegmentPrefab.getMaximumSize())
            {
                increaseSizeAvailability.isAvailable = false;
            }
        }

        // Only the plus and minus 90 and 45 degree buttons are updated; a straight button keeps
        // its current state.
        CurveButton[] curveButtonArray = curveButtons;
        foreach (CurveButton curveButton in curveButtonArray)
        {
            if (Mathf.Abs(curveButton.angle) == 90)
            {
                curveButton.toggle.interactable = curve90Availability.canBuild();
            }
            else if (Mathf.Abs(curveButton.angle) == 45)
            {
                curveButton.toggle.interactable = curve45Availability.canBuild();
            }
        }

        // If the chosen curve has just been disabled, the choice falls back to straight.
        Toggle activeCurveToggle = curveToggleGroup.GetActive();
        if (activeCurveToggle != null && !activeCurveToggle.interactable)
        {
            straightToggle.isOn = true;
        }

        SlopeButton[] slopeButtonArray = slopeButtons;
        foreach (SlopeButton slopeButton in slopeButtonArray)
        {
            // The flat button, every button when the track is level and not curving, and the
            // button matching the previous height change within 0.1 follow slope availability; the
            // rest are usable only without restrictions. Example: previous change 1 with a
            // 45-degree curve leaves flat and buttons between 0.9 and 1.1.
            if (slopeButton.deltaHeight == 0f ||
                (Mathf.Abs(previousDeltaHeight) < 0.1f && trackSegmentSettings.curveAngle == 0f ||
                 Mathf.Abs(previousDeltaHeight - slopeButton.deltaHeight) < 0.1f))
            {
                slopeButton.toggle.interactable = slopeAvailability.canBuild() ||
                                                  (Global.NO_TRACKBUILDER_RESTRICTIONS ? true : false);
            }
            else
            {
                slopeButton.toggle.interactable = Global.NO_TRACKBUILDER_RESTRICTIONS;
            }
        }

        Toggle activeSlopeToggle = slopeToggleGroup.GetActive();
        if (activeSlopeToggle != null && !activeSlopeToggle.interactable)
        {
            flatToggle.isOn = true;
        }

        TrackBuilderSpecialSegmentEntry[] specialEntryArray = specialSegmentEntries;
        foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in specialEntryArray)
        {
            TrackSegment4 segmentPrefab = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab;
            // Each element must also accept the cursor segment itself, and an element that became
            // unusable is switched off.
            trackBuilderSpecialSegmentEntry.toggle.interactable =
                specialSegmentAvailability.canBuild() && segmentPrefab.canBuild(trackSegment) ||
                (Global.NO_TRACKBUILDER_RESTRICTIONS ? true : false);
            trackBuilderSpecialSegmentEntry.toggle.isOn =
                trackBuilderSpecialSegmentEntry.toggle.isOn && trackBuilderSpecialSegmentEntry.toggle.interactable;
        }

        // Each modifier toggle is enabled from its availability and ride capability, and switched
        // off when it can't be used; station and block brake tooltips receive the reasons.
        stationToggle.interactable = stationAvailability.canBuild();
        stationToggle.isOn = stationToggle.isOn && stationToggle.interactable;
        stationToggle.GetComponent<TrackBuilderTooltip>().cantBuildReasons =
            stationAvailability.getCantBuildReasons();
        brakeToggle.interactable = brakeAvailability.canBuild() && trackedRide.canHaveBrakes;
        brakeToggle.isOn = brakeToggle.isOn && brakeToggle.interactable;
        blockBrakeToggle.interactable = brakeAvailability.canBuild() && trackedRide.canHaveBlockBrakes;
        blockBrakeToggle.isOn = blockBrakeToggle.isOn && blockBrakeToggle.interactable;
        blockBrakeToggle.GetComponent<TrackBuilderTooltip>().cantBuildReasons = brakeAvailability.getCantBuildReasons();
        changeCarRotationToggle.interactable = trackedRide.canChangeCarRotation;
        changeCarRotationToggle.isOn = changeCarRotationToggle.isOn && changeCarRotationToggle.interactable;
        changeTrainTargetVelocityToggle.interactable = trackedRide.canChangeTargetVelocityPerSegment;
        changeTrainTargetVelocityToggle.isOn = changeTrainTargetVelocityToggle.isOn && changeTrainTargetVelocityToggle.interactable;
        liftToggle.interactable = liftAvailability.canBuild();
        liftToggle.isOn = liftToggle.isOn && liftToggle.interactable;
        increaseSegmentSizeButton.interactable = increaseSizeAvailability.canBuild();
        if (bankingAngleSlider != null)
        {
            // The slider starts at the cursor segment's total banking plus any fixed rotation the
            // chosen prefab adds, rounded to whole degrees.
            float startAngle = trackSegment.totalRotation;
            if (currentSegmentPrefab != null)
            {
                bankingAngleSlider.interactable = currentSegmentPrefab.canControlBanking();
                if (!currentSegmentPrefab.canBeBanked())
                {
                    bankingAngleSlider.angle = 0;
                }

                startAngle += currentSegmentPrefab.getAdditionalRotation();
            }

            bankingAngleSlider.startAngle = Mathf.RoundToInt(startAngle);
            // The banking change allowed grows with size: 90 degrees per unit, so size 3 allows
            // 270.
            bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
            // Height changes larger than 8, before or in the new segment, lock banking at zero.
            if (Mathf.Abs(previousDeltaHeight) > 8f || Mathf.Abs(trackSegmentSettings.deltaHeight) > 8f)
            {
                bankingAngleSlider.interactable = false;
                bankingAngleSlider.angle = 0;
            }

            resetBankingAngleButton.interactable = bankingAngleSlider.interactable;
        }

        setSegmentPrefab();
    }

    /// <summary>
    /// Replaces the settings panel: it belongs to the ghost in edit mode and to the highlighted
    /// segment in selection mode, and the new panel is also stored in the shared settings.
    /// </summary>
    private void updateSegmentSettingsUI()
    {
        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        foreach (SegmentSettingsUI activeSegmentSettingsUI in activeSegmentSettingsUIs)
        {
            UnityEngine.Object.Destroy(activeSegmentSettingsUI.gameObject);
        }

        activeSegmentSettingsUIs.Clear();
        TrackSegment4 settingsSegment = null;
        if (ghost != null)
        {
            settingsSegment = ghost.GetComponent<TrackSegment4>();
        }

        if (mode == Mode.SELECTION)
        {
            settingsSegment = trackSegment;
        }

        if (settingsSegment != null)
        {
            SegmentSettingsUI segmentSettingsUI = settingsSegment.loadSettingsToUI();
            if (segmentSettingsUI != null)
            {
                segmentSettingsUI.trackSegment = settingsSegment;
                segmentSettingsUI.trackBuilder = this;
                segmentSettingsUI.transform.SetParent(specialSegmentSettingsPanel, false);
                trackSegmentSettings.specialSegmentSettingsUI = segmentSettingsUI;
                activeSegmentSettingsUIs.Add(segmentSettingsUI);
            }
        }
    }

    /// <summary>
    /// Every segment's mark is refreshed, not just the new one's, because a neighbour's connection
    /// changes which end its mark uses and whether it is always shown.
    /// </summary>
    private void onAddSegment(TrackSegment4 trackSegment)
    {
        for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
        {
            addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
        }

        checkIfTrainSettingsMightHaveChanged(trackSegment);
    }

    /// <summary>
    /// The removed segment's mark goes first, then the rest are refreshed for their new
    /// connections.
    /// </summary>
    private void onRemoveSegment(TrackSegment4 trackSegment)
    {
        removeHeightmarkForSegment(trackSegment);
        for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
        {
            addHeightmarkForSegment(trackedRide.Track.trackSegments[i]);
        }

        checkIfTrainSettingsMightHaveChanged(trackSegment);
    }

    /// <summary>
    /// Only block brakes, stations and lift segments can change the ride's train settings, so only
    /// they raise the event.
    /// </summary>
    private void checkIfTrainSettingsMightHaveChanged(TrackSegment4 trackSegment)
    {
        if (trackSegment is BlockBrake || trackSegment is Station || trackSegment.isLifthill)
        {
            trackedRide.triggerOnTrainSettingsMightHaveChanged();
        }
    }

    /// <summary>
    /// After any track change the slider is re-anchored to the cursor segment's banking with zero
    /// extra delta, head choppers are searched again and stats are marked stale.
    /// </summary>
    private void onAddOrRemoveTrackPiece()
    {
        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        if (bankingAngleSlider != null)
        {
            bankingAngleSlider.startAngle = Mathf.RoundToInt(trackSegment.totalRotation);
            bankingAngleSlider.angle = bankingAngleSlider.startAngle;
            bankingAngleSlider.deltaAngleLimit = 90 * trackSegmentSettings.size;
        }

        trackedRide.Track.triggerFindHeadChoppers();
        trackedRide.statsAreOutdated = true;
        gameController.park.checkForceEnableUndergroundMode(trackedRide.meshGenerator.getTunnelSampleBottom(
            trackSegment.getPoint(1f),
            trackSegment.getNormal(1f)));
    }

    /// <summary>
    /// Copies the toolbar state into the shared settings and picks the prefab to build. Slope and
    /// curve values keep their previous value when no toggle in that group is on. An explicit
    /// prefab comes from station, then brake, then block brake, and an active special element
    /// overrides all of them.
    /// </summary>
    private void setSegmentPrefab()
    {
        if (trackedRide.Track.trackSegments.Count <= 0)
        {
            return;
        }

        trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.LIFTHILL, liftToggle.isOn);
        trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_CAR_ROTATION,
            changeCarRotationToggle.isOn);
        trackSegmentSettings.setSpecialFlag(TrackSegment4.SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY,
            changeTrainTargetVelocityToggle.isOn);
        Toggle activeSlopeToggle = slopeToggleGroup.GetActive();
        SlopeButton[] slopeButtonArray = slopeButtons;
        foreach (SlopeButton slopeButton in slopeButtonArray)
        {
            if (slopeButton.toggle == activeSlopeToggle)
            {
                trackSegmentSettings.deltaHeight = slopeButton.deltaHeight;
                break;
            }
        }

        Toggle activeCurveToggle = curveToggleGroup.GetActive();
        CurveButton[] curveButtonArray = curveButtons;
        foreach (CurveButton curveButton in curveButtonArray)
        {
            if (curveButton.toggle == activeCurveToggle)
            {
                trackSegmentSettings.curveAngle = curveButton.angle;
                break;
            }
        }

        trackSegmentSettings.specialSegmentSettings = null;
        trackSegmentSettings.segmentPrefab = null;
        if (stationToggle.isOn)
        {
            trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.Station);
        }
        else if (brakeToggle.isOn)
        {
            trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.Brake);
        }
        else if (blockBrakeToggle.isOn)
        {
            trackSegmentSettings.segmentPrefab = getTrackSegmentPrefab(Prefabs.BlockBrake);
        }

        Toggle activeSpecialToggle = specialSegmentToggleGroup.GetActive();
        bool foundSpecialSegment = false;
        TrackBuilderSpecialSegmentEntry[] specialEntryArray = specialSegmentEntries;
        foreach (TrackBuilderSpecialSegmentEntry trackBuilderSpecialSegmentEntry in specialEntryArray)
        {
            if (trackBuilderSpecialSegmentEntry.toggle == activeSpecialToggle)
            {
                trackSegmentSettings.specialSegmentSettings = trackBuilderSpecialSegmentEntry.segmentSettings;
                trackSegmentSettings.segmentPrefab = trackBuilderSpecialSegmentEntry.segmentSettings.segmentPrefab;
                foundSpecialSegment = true;
                break;
            }
        }

        TrackSegment4 trackSegment = trackedRide.Track.trackSegments[trackCursorPosition];
        // With no curve and no explicit prefab, a chosen height change more than 0.1 away from the
        // previous segment's needs a transition piece. Example: previous 0 and chosen 1 use
        // ChangeHeight.
        if (trackSegmentSettings.curveAngle == 0f && trackSegmentSettings.segmentPrefab == null)
        {
            float deltaHeight = trackSegment.getDeltaHeight();
            if (Mathf.Abs(deltaHeight - trackSegmentSettings.deltaHeight) > 0.1f)
            {
                currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.ChangeHeight);
                return;
            }
        }

        if (trackSegmentSettings.curveAngle == 0f)
        {
            currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Straight);
        }
        else
        {
            // Curves beyond 45 degrees either way use the left or right prefab, and exactly 45
            // uses the general curve; after a height change larger than 8 the vertical curve is
            // used instead.
            if (trackSegmentSettings.curveAngle < -45f)
            {
                currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.LeftCurve);
            }
            else if (trackSegmentSettings.curveAngle > 45f)
            {
                currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.RightCurve);
            }
            else
            {
                currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.Curve);
            }

            if (Mathf.Abs(trackSegment.getDeltaHeight()) > 8f)
            {
                currentSegmentPrefab = getTrackSegmentPrefab(Prefabs.VerticalCurve);
            }
        }

        // An explicit prefab wins, and the size is clamped to its maximum with the text field kept
        // in step. Example: size 5 with maximum 3 becomes 3.
        if (trackSegmentSettings.segmentPrefab != null)
        {
            currentSegmentPrefab = trackSegmentSettings.segmentPrefab;
            int clampedSize = Mathf.Clamp(trackSegmentSettings.size, 1, trackSegmentSettings.segmentPrefab.getMaximumSize());
            if (clampedSize != trackSegmentSettings.size)
            {
                trackSegmentSettings.size = clampedSize;
                segmentSizeInputField.text = trackSegmentSettings.size.ToString();
            }
        }
    }

    /// <summary>
    /// Removes the ghost's height mark and lets its serialized component shut down before the
    /// object is destroyed.
    /// </summary>
    private void killGhost()
    {
        if (ghost != null)
        {
            TrackSegment4 ghostSegment = ghost.GetComponent<TrackSegment4>();
            if (ghostSegment != null)
            {
                removeHeightmarkForSegment(ghostSegment);
            }

            SerializedMonoBehaviour serializedObject = ghost.GetComponent<SerializedMonoBehaviour>();
            if (serializedObject != null)
            {
                serializedObject.Kill();
            }

            UnityEngine.Object.Destroy(ghost);
        }
    }

    private TrackSegment4 getTrackSegmentPrefab(Prefabs prefab)
    {
        return ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackSegment4>(prefab);
    }
}
