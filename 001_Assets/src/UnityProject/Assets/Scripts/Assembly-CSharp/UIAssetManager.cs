/*
 * Holds the references the user interface needs in one ScriptableSingleton asset. These include
 * window and list-entry components, world-space labels and tooltips, attraction panels, icons,
 * textures and status colours. The fields are public so they can be assigned on the asset, and
 * nothing in this class changes them at run time. LoadAsync reads Instance once after a single
 * yield, so whatever the Instance getter does happens then rather than at first use.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class UIAssetManager : ScriptableSingleton<UIAssetManager> {
    /// <summary>
    /// The window controller, plus the GUISkin used by Unity's immediate-mode OnGUI drawing.
    /// </summary>
    public UIWindowsController uiWindowsControllerGO;
    public GUISkin guiSkin;

    public UIWindowFrame uiWindowFrameGO;
    public Button titlebarRenameButtonGO;
    public Toggle titlebarFavoriteToggleGO;

    /// <summary>
    /// There is one info window per kind of selected object, and each one is typed to its own
    /// window class.
    /// </summary>
    public Button statusbarPanToButtonGO;
    public ParkInfoWindow parkInfoWindowGO;
    public ParkFinanceWindow parkFinanceWindowGo;
    public AttractionInfoWindow attractionInfoWindowGO;
    public GuestInfoWindow guestInfoWindowGO;
    public EmployeeInfoWindow employeeInfoWindowGO;
    public ShopInfoWindow shopInfoWindowGO;
    public DepotInfoWindow depotInfoWindowGO;
    public PathTextSignInfoWindow pathTextSignInfoWindowGO;

    /// <summary>
    /// These are rows for a shop's product list, for each ingredient, and for the summed ingredient
    /// cost.
    /// </summary>
    public ShopProductInfoEntry shopProductInfoEntryGO;
    public ProductIngredientEntry productIngredientEntryGO;
    public ProductTotalIngredientCostsEntry productTotalIngredientCostsEntryGO;

    public ColorPickerWindow colorPickerWindowGO;
    public ColorPickerPaletteWindow colorPickerPaletteWindowGO;
    public SizeChangerWindow sizeChangerWindowGO;
    public UIWindow trackBuilderWindowGO;
    public HeightLineDrawer heightLineDrawerGO;

    /// <summary>
    /// Both world-space text fields share the UIWorldSpaceText type. The centered one is a separate
    /// reference, not a setting on the first.
    /// </summary>
    public UIWorldSpaceText uiWorldSpaceTextGO;
    public UIWorldSpaceText uiCenteredWorldSpaceTextGO;
    public CoasterStatLabel coasterStatLabelGO;
    public OptionsMenu optionsMenuGO;
    public UIColorPickerPalettedButton uiColorPickerPalettedButton;
    public UIColorPickerButton uiColorPickerButton;
    public UIColorPaletteButton uiColorPaletteButton;
    public UISizeChangerButton uiSizeChangerButton;
    /// <summary>
    /// These are the building blocks of the finance view: month columns, balance rows, category
    /// groups and categories, and balance detail rows.
    /// </summary>
    public FinancesMonthColumn financesMonthColumnGO;
    public MoneyBalanceEntry moneyBalanceEntryGO;
    public CategoryColumnGroup categoryColumnGroupGO;
    public CategoryColumnCategory categoryColumnCategoryGO;
    public MoneyBalanceDetailsEntry moneyBalanceDetailsEntryGO;
    public CampaignEntry campaignEntryGO;

    public ZonesDrawer zonesDrawerGO;
    public ZoneVisualization zoneVisualizationGO;
    public ZoneInfoWindow zoneInfoWindowGO;
    public ZoneEntry zoneEntryGO;
    public AttractionListEntry attractionListEntryGO;
    public ShopListEntry shopListEntryGO;

    public BezierPath personPathDrawerGO;
    public SynchronizedStationsVisualization synchronizedStationsVisualizationGO;
    public ConnectionsVisualization connectionsVisualizationGO;
    public PersonExperienceTooltip personExperienceTooltipGO;
    public PersonExperienceLogEntry personExperienceLogEntryGO;
    public PersonInventoryItemMoneyEntry personInventoryItemMoneyEntryGO;
    public EmployeeEntry employeeEntryGO;
    public GuestEntry guestEntryGO;

    public TowerRideHeightHandle towerRideHeightHandleGO;
    public WorldTooltip worldTooltipGO;
    public TwoLineWorldTooltip twoLineWorldTooltipGO;
    public HeightTooltip heightTooltipGO;
    public ParkRatingEntry parkRatingGO;

    public ErrorWindow errorWindowGO;
    public StacktraceErrorWindow stacktraceErrorWindowGO;
    public FormValidationMessage formValidationErrorMessageGO;
    public PerformanceIssuesWindow performanceIssuesWindowGO;
    public ConfirmationWindow confirmationWindowGO;
    public ConfirmationBubble confirmationBubbleGO;
    public MessageBubble messageBubbleGO;
    public RenameWindow renameWindowGO;
    public PersonRenameWindow personRenameWindowGO;
    public JobEntry jobEntryGO;
    public GameObject personHighlighterGO;

    /// <summary>
    /// employeeStaffRoomEntryGO uses the same EmployeeEntry type as employeeEntryGO but is assigned
    /// separately, so the two can point at different objects.
    /// </summary>
    public StaffRoomInfoWindow staffRoomInfoWindowGO;
    public EmployeeEntry employeeStaffRoomEntryGO;

    /// <summary>
    /// The icon count must match Thought.Emotion. An emotion added without an icon leaves the two
    /// out of step.
    /// </summary>
    [Tooltip("See Thought.Emotion for proper order of this array.")]
    public Sprite[] thoughtEmotionIcons;
    public EmotiFloat emotiFloatGO;
    public PersonGhost personGhostGO;
    public MoneyLabel moneyLabelGO;
    public MoneyLabelMerger moneyLabelMergerGO;

    /// <summary>
    /// These attraction and ride panels are held as plain RectTransforms, not as typed components.
    /// </summary>
    public RectTransform attractionSettingsPanelGO;

    public RectTransform attractionStatsPanelGO;

    public RectTransform attractionFinancePanelGO;

    public RectTransform attractionTestResultsPanelGO;

    public RectTransform trackedRideColorsSettingsPanelGO;

    public RectTransform trackedRideTrainSettingsPanelGO;

    public RectTransform trackedRideLapsSettingsPanelGO;

    public RectTransform trackedRideStatsPanelGO;

    public RectTransform flatRideColorSettingsPanelGO;

    public RectTransform motionSimulatorSettingsPanelGO;

    public RectTransform cinema4DSettingsPanelGO;

    public RectTransform shopInfoPanelGO;
    public RectTransform toiletInfoPanelGO;

    /// <summary>
    /// These are the controls for single attraction settings: rounds, duration, synchronized
    /// stations, car rotation and train target velocity.
    /// </summary>
    public ConnectedShopEntry connectedShopEntryGO;
    public AttractionSettingRoundsUI attractionSettingRoundsUIGO;
    public AttractionSettingDurationUI attractionSettingDurationUIGO;
    public SynchronizedStationEntry synchronizedStationEntryGO;
    public ChangeCarRotationSettingsUI changeCarRotationSettingsUIGO;
    public ChangeTrainTargetVelocitySettingsUI changeTrainTargetVelocitySettingsUIGO;

    /// <summary>
    /// The savegame windows and the blueprint windows each have their own list-entry type.
    /// </summary>
    public NewGameWindow newGameWindowGO;
    public LoadGameWindow loadGameWindowGO;
    public SaveGameWindow saveGameWindowGO;
    public SavegameEntry savegameEntryGO;

    public LoadBlueprintWindow loadBlueprintWindowGO;
    public SaveBlueprintWindow saveBlueprintWindowGO;
    public BlueprintEntry blueprintEntryGO;
    public BlueprintBuilderEntry blueprintBuilderEntryGO;

    public ContentManagerItemEntry contentManagerItemEntryGO;
    public ContentManagerWindow contentManagerWindowGO;
    public ContentManagerSharedToEntry contentManagerSharedToEntryGO;
    public ShareItemWindow shareItemWindowGO;
    public SteamWorkshopProviderSpecificContent steamWorkshopProviderSpecificContentGO;
    public Texture2D steamWorkshopProviderIcon;

    public NotificationBarEntry notificationBarEntryGO;
    public SystemNotification systemNotificationGO;

    public TrashBinInfoWindow trashBinInfoWindowGO;

    public SettingsWindow settingsWindowGO;
    public KeyRebindEntry keyRebindEntryGO;
    public GameObject keyRebindGroupHeaderEntryGO;
    public Sprite cameraSpriteGO;

    public TutorialEntry tutorialEntryGO;

    public Texture loadingTexture;
    public Texture noImageTexture;

    [Header("Colors")]
    public Color colorStatusNeutral;

    public Color colorStatusGood;
    public Color colorStatusAttention;
    public Color colorStatusBad;
    public Color colorMessageBubbleBackgroundError;

    [Header("Scenario editor")]
    public ParkSizeSettingsWindow parkSizeSettingsWindowGO;
    public UIWindow scenarioEditorWindowGO;

    [Header("Goals")]
    public GoalNumberEditorPanel numberEditorPanelGO;
    public GoalMoneyEditorPanel moneyEditorPanelGO;
    public GoalPercentageEditorPanel percentageEditorPanelGO;
    public GoalOptionsEditorPanel optionsEditorPanelGO;
    public GoalTerrainEditorPanel terrainEditorPanelGO;
    public ParkGoalRewardText parkGoalRewardTextGO;
    public ParkGoalRewardTerrain parkGoalRewardTerrainGO;

    /// <summary>
    /// This is an iterator, so nothing runs until it is enumerated, for example by starting it as a
    /// Unity coroutine.
    /// </summary>
    public static System.Collections.IEnumerator LoadAsync() {
        // The first step yields null, so when run as a coroutine the Instance read happens a frame
        // later, not during the call that starts it.
        yield return null;
        // Instance is read only for the side effects of its getter, and the result is discarded.
        _ = Instance;
    }
}
