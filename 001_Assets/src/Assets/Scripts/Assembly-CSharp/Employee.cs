/*
 * Picks a costume before base initialization, registers with the park on Start and unregisters
 * when killed. On each tick, an employee that is roaming with no plan and is tired switches
 * straight to TakeBreakBehaviour, provided the park has a staff room. Costume colors come from the
 * park's per-costume choices, falling back to the costume's own. Zone assignment raises an event
 * and makes pathfinding avoid steps that leave the zone.
 */
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A person hired by the park: paid a wage, wears one of its costumes, may be confined to a zone and works on jobs
/// handed out by the JobAgency.
/// </summary>
public abstract class Employee : Person
{
    public delegate void OnEmployeeChangedHandler();

    public float wage = 5f;
    public EmployeeCostume[] costumes;

    [SerializedReference]
    public EmployeeCostume costume { get; private set; }

    [SerializedReference]
    public Zone assignedToZone { get; private set; }

    public event OnEmployeeChangedHandler OnAssignedToZoneChanged;
    public event OnEmployeeChangedHandler OnCompletedTasksStatChanged;

    public override void Initialize()
    {
        // Defaults to the first costume before base.Initialize, so getBodyPartsContainer already
        // has one; a costume applied earlier is kept.
        if (costume == null && costumes != null && costumes.Length > 0)
            costume = costumes[0];
        base.Initialize();
        // Runs after base.Initialize; a costume applied before initialization gets its colors only
        // here.
        updateCustomColors();
    }

    public override void Start()
    {
        base.Start();
        gameController.park.addEmployee(this);
    }

    protected override void onKill()
    {
        base.onKill();
        gameController.park.removeEmployee(this);
    }

    // Worn out with nothing to do: a break in the closest staff room it can reach (TakeBreakBehaviour) rests it for new jobs.
    protected override void tick()
    {
        base.tick();
        if (canTakeBreak())
            instantlyChangeBehaviour<TakeBreakBehaviour>();
    }

    private bool canTakeBreak()
    {
        // Mirrors canWorkOnJob, except that tiredness must be at or above
        // tirednessThresholdIsTired.
        if (!(currentBehaviour is RoamingBehaviour) || longTermPlan != null || Tiredness < tirednessThresholdIsTired)
            return false;
        // Only checks that the park has at least one StaffRoom among its utility buildings.
        foreach (UtilityBuilding building in gameController.park.getUtilityBuildings())
            if (building is StaffRoom)
                return true;
        return false;
    }

    public override void onOpenInfoWindow()
    {
        EmployeeInfoWindow employeeInfoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<EmployeeInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.employeeInfoWindowGO, this);
        employeeInfoWindow.setObject(this);
    }

    protected override BodyPartsContainer getBodyPartsContainer()
    {
        return costume != null ? costume.bodyPartsContainer : null;
    }

    public void applyCostume(EmployeeCostume costume)
    {
        this.costume = costume;
        // Before initialization, Initialize applies the colors itself.
        if (hasBeenInitialized)
            updateCustomColors();
    }

    // Colors picked by the player for this costume, or the costume's defaults.
    public void updateCustomColors()
    {
        CustomColors customColors = GetComponent<CustomColors>();
        if (customColors == null || costume == null)
            return;
        Color[] colors;
        // Keyed by the costume's reference name, so every employee wearing that costume shares the
        // player's colors.
        if (!gameController.park.employeeCostumeNameColorAssoc.TryGetValue(costume.getReferenceName(), out colors))
            colors = costume.customColors;
        // A missing or empty color array leaves the current colors unchanged.
        if (colors != null && colors.Length > 0)
            customColors.setColors(colors);
    }

    public void setAssignedToZone(Zone zone)
    {
        // Assigning the same zone again raises no event.
        if (assignedToZone == zone)
            return;
        assignedToZone = zone;
        if (OnAssignedToZoneChanged != null)
            OnAssignedToZoneChanged();
    }

    protected void raiseOnCompletedTasksStatChanged()
    {
        if (OnCompletedTasksStatChanged != null)
            OnCompletedTasksStatChanged();
    }

    // Free for a new job: wandering around, no plan, not worn out.
    public virtual bool canWorkOnJob()
    {
        return currentBehaviour is RoamingBehaviour && longTermPlan == null && Tiredness < tirednessThresholdIsTired;
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        // Only a step from inside the zone, or from no block, to a block outside it is avoided; an
        // employee already outside may move freely and so can walk back in.
        return assignedToZone != null && toBlock != null && !assignedToZone.contains(toBlock.centerPosition)
            && (fromBlock == null || assignedToZone.contains(fromBlock.centerPosition));
    }

    public override bool isEmployee()
    {
        return true;
    }

    public override bool canUseForPathfinding(Attraction attraction)
    {
        // Employees may use no attraction for pathfinding.
        return false;
    }

    public override string getJobAndName()
    {
        // The job name and the name, joined by a single space.
        return getJobName() + " " + getName();
    }

    public virtual RectTransform getSettingsUIPanel()
    {
        return null;
    }

    public abstract string getJobName();

    public abstract string getCompletedTasksString();
}
