/*
 * Abstract base for every buildable ride. It holds the ride's open, testing or closed state, its
 * breakdown condition, safety and maintenance figures, fee, wait-time limits, customer statistics
 * and music, plus the scoring guests use to judge how attractive it is. Subclasses supply ratings,
 * seat counts, seat configurations and builders; stations live in a list that this class
 * initializes, numbers by index and ticks every frame. Each Update ticks the stations and, while
 * opened and not a preview, checks inspection timing and random breakdowns, which go through
 * setCondition into safety loss, repair jobs, notifications and music pitch coroutines. Awake
 * subscribes to month and week events that roll counters and the budget average, onKill
 * unsubscribes, and Initialize must run after deserialization so that defaults are applied only to
 * newly built rides.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Parkitect.UI;

/// <summary>
/// Implements several park interfaces; the name, advertising and research members near the end
/// satisfy them by delegating to getCustomizedName, getReferenceName and getName.
/// </summary>
public abstract class Attraction : BuildableObject, IOpinionableObject, ICustomizableName, IAdvertisable, IResearchable, ISerialized
{
	/// <summary>
	/// CLOSED stops the music and evicts riders in setState. Only OPENED lets canBreakDown return
	/// true, so a ride in TESTING never breaks down.
	/// </summary>
	public enum State
	{
		CLOSED = 0,
		TESTING, 
		OPENED
	}

    /// <summary>
    /// OPERATIONAL must stay first with value 0, because maintenanceAndBreakdowns draws a random
    /// index from 1 to Length-1 of Enum.GetValues. Every other member is therefore a possible
    /// breakdown, and a new member becomes a new breakdown kind.
    /// </summary>
    public enum Condition
    {
        OPERATIONAL = 0,
        RESTRAINTS_STUCK_OPEN,
        RESTRAINTS_STUCK_CLOSED,
        STRUCK_BY_LIGHTNING
    }

	/// <summary>
	/// getFillAmountWaitPercentage maps these to 0, 0.5 and 1, and the order must match the labels
	/// in GetFillAmountWaitStrings.
	/// </summary>
	public enum FillAmountWait {
		ANY = 0,
		HALF = 1,
		FULL = 2
	}

	// Serialized
	[Serialized]
	public FillAmountWait fillAmountWait = FillAmountWait.ANY;

	// Operation modes
	[Header("Operation Modes")]
	public bool canChangeFillAmountWait = true;
	/// <summary>
	/// Awake copies these defaults into minimumWaitTime and maximumWaitTime. FormerlySerializedAs
	/// keeps older assets that stored the minimum under its previous field name loading correctly.
	/// </summary>
	public bool canHaveMinimumWaitTime = true;
	[OnlyVisibleIf("canHaveMinimumWaitTime", true)]
	[FormerlySerializedAs("defaultWaitTime")]
	public int defaultMinimumWaitTime = 10;
	public bool canHaveMaximumWaitTime = true;
	[OnlyVisibleIf("canHaveMaximumWaitTime", true)]
	public int defaultMaximumWaitTime = 30;

	/// <summary>
	/// A value of approximately 1 exempts the ride from stopping in storms (see needsToStop). When
	/// it rains, gaugeInterest scales interest by Lerp(0.1, 2, value), so 0 gives 0.1x and 0.5
	/// gives 1.05x.
	/// </summary>
	[Tooltip("How much protection does this ride offer against rain?")]
	[Range(0f, 1f)]
	public float rainProtection;
	[Tooltip("Does this ride become more popular during cold/hot temperatures?")]
	public TemperaturePreference temperaturePreference;
	/// <summary>
	/// When true, the low end of the temperature lerp in gaugeInterest becomes 0.75 instead of 1,
	/// so a missed preference can lower interest rather than only fail to raise it.
	/// </summary>
	[Tooltip("Does this ride become more unpopular if the temperature is the opposite of the preferred one?")]
	[OnlyVisibleIfNot("temperaturePreference", TemperaturePreference.NONE)]
	public bool temperaturePreferencePenalizeMiss;

    // Test mode
    public bool hasTestMode = true;

	// Ride Inspections
	[System.NonSerialized]
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public int maintenanceInterval = 2700;

	/// <summary>
	/// Multiplies the base maintenance cost in getMaintenanceCost and feeds the weekly average
	/// below. System.NonSerialized keeps Unity's serializer off the field while the custom
	/// Serialized attribute still saves it.
	/// </summary>
	[System.NonSerialized]
	[Serialized]
	public float maintenanceBudget = 1f;

	/// <summary>
	/// A weekly moving average of maintenanceBudget, computed in updateBudgetAverage. repair uses
	/// this average rather than the current budget to size the safety gain.
	/// </summary>
	[System.NonSerialized]
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public float averageMaintenanceBudget = 1f;
	
    // Attraction parameters
    public bool isScenicRide;
	/// <summary>
	/// needsToStop checks this together with rain protection, so a fully covered ride keeps running
	/// in storms even when this is false.
	/// </summary>
	public bool canOperateDuringThunderstorms;		// Can this ride operate during a Thunderstorm?
	/// <summary>
	/// Copied into entranceFee only for rides that were not deserialized, so loaded rides keep
	/// their saved fee.
	/// </summary>
	public float defaultEntranceFee;

	// Attraction breakdowns
	[Header("Attraction Settings")]
	[Range(0f, 1f)]
	public float reliability = 1f;

	/// <summary>
	/// Any value other than OPERATIONAL means broken. Change it only through setCondition so that
	/// breakdown, repair, event and job side effects run.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	protected Attraction.Condition condition = Condition.OPERATIONAL;
		
    /// <summary>
    /// Kept within 0 to 1 by triggerOnSafetyChanged. Each breakdown lowers it and each repair
    /// raises it. It also lengthens the breakdown interval and lowers guest interest when low.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    protected float safety = 1f;					// 1 = safe
	
	/// <summary>
	/// Park-time deadline set by resetBreakdownTimer. Once ParkTime passes it, an opened ride
	/// breaks down.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextBreakdownTime;					// Timer of next breakdown
	/// <summary>
	/// Measured in Time.unscaledTime rather than park time, so the 600-second throttle on
	/// broken-ride notifications ignores the time scale.
	/// </summary>
	private float lastRepairNotificationTime;

    public bool guestsCanRaiseArms = true;
	
	public Entrance entranceGO;
	public Exit exitGO;
	/// <summary>
	/// The list order defines each station's stationIndex. Add and remove through
	/// addStationController and removeStationController so the numbering is rebuilt.
	/// </summary>
	[Serialized]
	protected List<StationController> stationControllers = new List<StationController>();

	/// <summary>
	/// addGuestOnRide keeps this free of duplicates. It includes guests walking to seats or to the
	/// exit, not only those riding.
	/// </summary>
	protected IList<Guest> guestsOnRide = new List<Guest>();

	// Attraction Statistics
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float satisfactionRate = 0.5f;

	/// <summary>
	/// Lifetime total that is never reset. The current-month counter below is rolled over by
	/// updateCustomersCount.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersCount { get; private set; }

    /// <summary>
    /// While true, calculateIntensityBracketMatch floors the match at 0.33 and calculateValueFor
    /// floors excitement at 0.5, so an unmeasured ride is judged as moderate.
    /// </summary>
    [System.NonSerialized]
    [Serialized]
    [DontSerializeIfValue(true)]
    public bool statsAreOutdated = true;

    /// <summary>
    /// Holds the previous month's value of customersCurrentMonthCount. It is copied over and the
    /// current count reset to zero on each month change.
    /// </summary>
    [Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersLastMonthCount { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int customersCurrentMonthCount { get; private set; }

	/// <summary>
	/// Filled from missedCustomersCurrentMonthCount at each month change, in the same way as the
	/// customer counts.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersLastMonthCount { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int missedCustomersCurrentMonthCount { get; private set; }

	/// <summary>
	/// Incremented in onBreakDown, once per broken condition that setCondition enters.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public int breakdowns { get; private set; }

	[Serialized]
	public float entranceFee { get; private set; }

	/// <summary>
	/// Set only through setState, which does the station resets, music changes and rider eviction.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	public State state { get; private set; }

	/// <summary>
	/// setMinimumWaitTime and setMaximumWaitTime keep minimum &lt;= maximum by dragging the other
	/// bound along.
	/// </summary>
	[Serialized]
	public int minimumWaitTime { get; private set; }
	
	[Serialized]
	public int maximumWaitTime { get; private set; }

	/// <summary>
	/// Park time of the last repair or opening. It drives when inspection jobs are scheduled and
	/// how strongly breakdowns and repairs change safety.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int lastInspectionTime { get; private set; }

    /// <summary>
    /// Together with the seat count, gives the ride cycle length in getMaxCustomersPerMonth.
    /// </summary>
    [Serialized]
    public float duration { get; set; }

    /// <summary>
    /// Zeroed in onBreakDown.
    /// </summary>
    public float startedRunningAtTime { get; set; }

	/// <summary>
	/// Null means no custom name, and getCustomizedName falls back to getName.
	/// </summary>
	[Serialized]
	private string customizedName = null;

	public float SatisfactionRate {
		get { return this.satisfactionRate; }
	}

	/// <summary>
	/// Subclasses register entries through addAttractionSetting, and each entry contributes one UI
	/// panel in getSettingsUIPanels.
	/// </summary>
	protected IList<AttractionSetting> attractionSettings = new List<AttractionSetting> ();

	/// <summary>
	/// The last entry is the current, unfinished month, which getRevenueLastMonth and
	/// getProfitLastMonth skip.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
	public AttractionTransactionHistories transactionHistories = new AttractionTransactionHistories();

	/// <summary>
	/// Null when there is no song. startRideMusic resets it to null if the jukebox has no song
	/// under this name.
	/// </summary>
	[Serialized]
	public string rideMusicReferenceName { get; private set; }

	[RideMusic]
	public string defaultRideMusicReferenceName;
	
	#region Delegate Classes
	/// <summary>
	/// Handler types for the events below. Every raise site checks the event for null first, and
	/// OnStateChanged receives the state that was just left.
	/// </summary>
	public delegate void OnConditionChangedHandler ();
	public delegate void OnStateChangedHandler (State previousState);
	public delegate void OnCustomersCountChangedHandler();
	public delegate void OnMissedCustomersCountChangedHandler();
	public delegate void OnCustomersLastMonthCountChangedHandler();
	public delegate void OnGuestsOnRideChangedHandler();
	public delegate void OnStatsChangedHandler();
	public delegate void OnMinimumWaitTimeChangedHandler(int newMinimumWaitTime);
	public delegate void OnMaximumWaitTimeChangedHandler(int newMaximumWaitTime);
	public delegate void OnGuestEnteredHandler(Guest guest);
	public delegate void OnGuestLeftHandler(Guest guest);
	public delegate void OnSynchronizedStationsChangedHandler();
	public delegate void OnSafetyChangedHandler();
	public delegate void OnEntranceFeeChangedHandler();
	#endregion
	#region Delegate instances
	/// <summary>
	/// Raised synchronously from the setters and counters in this class, so handlers run before the
	/// setter returns.
	/// </summary>
	public event OnConditionChangedHandler OnConditionChanged;
	public event OnStateChangedHandler OnStateChanged;
	public event OnCustomersCountChangedHandler OnCustomersCountChanged;
	public event OnMissedCustomersCountChangedHandler OnMissedCustomersLastMonthCountChanged;
	public event OnCustomersLastMonthCountChangedHandler OnCustomersLastMonthCountChanged;
	public event OnGuestsOnRideChangedHandler OnGuestsOnRideChanged;
	public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;
	public event EventHandlers.OnSatisfactionRateChangedHandler OnSatisfactionRateChanged;
	public event OnGuestEnteredHandler OnGuestEntered;
	public event OnGuestLeftHandler OnGuestLeft;
	public event OnStatsChangedHandler OnStatsChanged;
	public event OnMinimumWaitTimeChangedHandler OnMinimumWaitTimeChanged;
	public event OnMaximumWaitTimeChangedHandler OnMaximumWaitTimeChanged;
	public event OnSynchronizedStationsChangedHandler OnSynchronizedStationsChanged;
	public event OnSafetyChangedHandler OnSafetyChanged;
	public event OnEntranceFeeChangedHandler OnEntranceFeeChanged;	
	#endregion
	
	#region Abstract methods
	/// <summary>
	/// The rating, seat and maintenance members supplied by subclasses feed interest, value,
	/// capacity and cost calculations here.
	/// </summary>
	public abstract float getExcitementRating();
	public abstract float getIntensityRating();
	public abstract float getNauseaRating();
	/// <returns>Number of people that can fit on this attraction, maximum.</returns>
	public abstract int getSeatCount();
    /// <summary>
    /// getMaintenanceCost scales this by maintenanceBudget and cuts it to 10% while the ride is
    /// closed.
    /// </summary>
    protected abstract float getBaseMaintenanceCost();
	/// <summary>
	/// requiresEntrance and requiresExit returning true block canOpen and make isOperational false.
	/// </summary>
	public abstract bool requiresEntrance();
    public abstract bool requiresExit();
	public abstract bool canHaveAdditionalEntrance();
	public abstract bool canHaveAdditionalExit();
	public abstract void demolish();
    public abstract ResearchCategoryType getResearchCategory();
	public abstract StationController getNewStationControllerInstance();
	public abstract Builder getNewEntranceBuilderInstance();
	public abstract Builder getNewExitBuilderInstance();
	/// <summary>
	/// Must return at least one entry, because getSeatConfigurationFor starts from element 0 as its
	/// fallback.
	/// </summary>
	protected abstract AttractionSeatConfiguration[] getSeatConfigurations();
	#endregion
	
	/// <summary>
	/// Deserialized when saved. Initialize creates it only if missing and always relinks it to this
	/// ride.
	/// </summary>
	[Serialized]
	private AttractionMaintenancePaymentProcessor maintenancePaymentProcessor;
	
	/// <summary>
	/// Builds a new localized array on each access. The index order matches FillAmountWait's
	/// values.
	/// </summary>
	public static string[] GetFillAmountWaitStrings {
		get {
			return new string[] {
				I18N.GetString("Any"),
                I18N.GetString("Half Full"),
				I18N.GetString("Full")
			};
		}
	} 

    /// <summary>
    /// Wait-time defaults are applied here, before Initialize, so deserialization can overwrite
    /// them with saved values afterwards.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        this.minimumWaitTime = this.defaultMinimumWaitTime;
        this.maximumWaitTime = this.defaultMaximumWaitTime;
        // Subscriptions on the global EventManager; onKill removes both, otherwise the manager
        // would keep calling a destroyed ride.
        EventManager.Instance.OnMonthChanged += this.updateCustomersCount;
        EventManager.Instance.OnWeekChanged += this.updateBudgetAverage;
    }

	/// <summary>
	/// Runs after deserialization, so isDeserialized separates newly built rides from loaded ones.
	/// </summary>
	public override void Initialize() {
		base.Initialize();
		
		if (maintenancePaymentProcessor == null) {
			maintenancePaymentProcessor = new AttractionMaintenancePaymentProcessor();
		}
		// Assigned even for a deserialized processor so its back reference points at this instance
		// before initialize runs.
		maintenancePaymentProcessor.attraction = this;
		maintenancePaymentProcessor.initialize();
		
		// Only new rides get the default fee, default music, the current time as last inspection,
		// and a fresh breakdown timer; loaded rides keep their saved values.
		if (!this.isDeserialized) {
			this.entranceFee = this.defaultEntranceFee;
			this.rideMusicReferenceName = this.defaultRideMusicReferenceName;
            this.lastInspectionTime = ParkInfo.ParkTime;
            this.resetBreakdownTimer();
		} else {
			// Loaded stations must be re-linked to this ride and renumbered, because no
			// addStationController call happens for them.
			for (int i = 0; i < stationControllers.Count; i++) {
				stationControllers[i].initialize(this);
			}
			updateStationControllerNumbers ();
		}
		
		// Previews are never parented to or registered with the park.
		if (!isPreview) {
			this.transform.parent = this.gameController.park.transform;
			this.gameController.park.addAttraction(this);
		}
		
		// Returns early while the ride is closed, so a new ride stays silent until it is opened or
		// tested.
		startRideMusic ();
	}
	
	/// <summary>
	/// Closing first, via setState, evicts riders, stops music and notifies stations while the ride
	/// is still registered with the park.
	/// </summary>
	protected override void onKill() {
		base.onKill();
		
		if (maintenancePaymentProcessor != null) {
			maintenancePaymentProcessor.kill();
		}
		
		setState (State.CLOSED);
		
		this.gameController.park.removeAttraction(this);

		// Breaks synchronization links from both sides so other rides do not keep references to
		// these stations.
		foreach(StationController station in this.stationControllers)
		{
			station.removeAllSynchronizedStations();		
		}		

        EventManager.Instance.OnMonthChanged -= this.updateCustomersCount;
        EventManager.Instance.OnWeekChanged -= this.updateBudgetAverage;
	}	
	
	public override bool requiresDestroyConfirmation() {
		return true;
	}
	
	/// <summary>
	/// Adds each station's entrance and exit objects after the base objects, so they are handled
	/// together with the ride.
	/// </summary>
	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis (objectsBelongingToThis);
		
		for (int i = 0; i < stationControllers.Count; i++) {
			if (stationControllers[i].getEntrance () != null) {
				stationControllers[i].getEntrance ().retrieveObjectsBelongingToThis (objectsBelongingToThis);
			}
			if (stationControllers[i].getExit () != null) {
				stationControllers[i].getExit ().retrieveObjectsBelongingToThis (objectsBelongingToThis);
			}
		}
	}
	
	/// <summary>
	/// Stations tick every frame before the breakdown check, including on previews and closed
	/// rides.
	/// </summary>
	protected void Update () {
		
		for (int i = 0; i < stationControllers.Count; i++) {
			stationControllers[i].tick();
		}
		
		// Set a timer for checking the ride
		if (canBreakDown()) {
			maintenanceAndBreakdowns ();
        }
	}

    /// <summary>
    /// Virtual so subclasses can add conditions; the base allows breakdowns only for opened,
    /// non-preview rides.
    /// </summary>
    protected virtual bool canBreakDown() {
        return !this.isPreview && this.isOpened();
    }

	/// <summary>
	/// Empties the list directly, without the unsynchronizing and renumbering that
	/// removeStationController does.
	/// </summary>
	public void clearStationControllers() {
		this.stationControllers.Clear();
	}
	
	public ReadOnlyCollection<StationController> getStationControllers() {
		return this.stationControllers.AsReadOnly();
	}
	
	public int getStationControllersCount() {
		return this.stationControllers.Count;
	}

	/// <summary>
	/// Scans every guest in the park on each call, so the cost grows with the guest count.
	/// </summary>
	public int getFavoritesCount() {
		IList<Guest> guests = this.gameController.park.getGuests();
		int favorites = 0;

		for (int i = 0; i < guests.Count; i++) {
			if(guests[i].favoriteAttraction == this) {
                favorites++;
            }
		}
		return favorites;
	}

	/// <summary>
	/// Example: 20 seats and a duration of 60 give a cycle of 60 + 5 = 65, so 300 / 65 * 20 rounds
	/// to 92. The zero guard only triggers when both the duration and the seat count are zero.
	/// </summary>
	public int getMaxCustomersPerMonth() {
		float queueingDelayAssumption = 0.25f * this.getSeatCount();
		float rideCycleWithQueueingTime = this.duration + queueingDelayAssumption;
		if(rideCycleWithQueueingTime == 0)
			return 0;

		return Mathf.RoundToInt((300f / rideCycleWithQueueingTime)*this.getSeatCount());
	}
	
	public float getMaxRevenuePerMonth() {
		return this.getMaxCustomersPerMonth() * this.entranceFee;
	}
	
	/// <summary>
	/// Unlike getMaxRevenuePerMonth, this subtracts the current maintenance cost, so a closed ride
	/// shows its reduced cost.
	/// </summary>
	public float getMaxProfitPerMonth() {
		return this.getMaxCustomersPerMonth() * this.entranceFee - this.getMaintenanceCost();
	}

	/// <summary>
	/// With fewer than two history entries there is no finished month, and the method returns 0.
	/// </summary>
	public float getRevenueLastMonth() {
		ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		if (histories.Count >= 2) {
			// Second to last month is last month, because current month would be the last one and not finished yet.
			AttractionTransactionHistories.HistoryEntry lastMonth = histories [histories.Count - 2];
			return lastMonth.totalIncome;
		}
        return 0f;
    }

	public float getProfitLastMonth() {
		ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
		if (histories.Count >= 2) {
			// Second to last month is last month, because current month would be the last one and not finished yet.
			AttractionTransactionHistories.HistoryEntry lastMonth = histories [histories.Count - 2];
			return lastMonth.totalProfit;
		}
        return 0f;
    }

	/// <summary>
	/// Sums every entry, including the unfinished current month.
	/// </summary>
	public float getTotalProfit() {
		float totalProfit = 0;
		foreach (AttractionTransactionHistories.HistoryEntry historyEntry in transactionHistories.getHistories()) {
			totalProfit += historyEntry.totalProfit;
		}
		return totalProfit;
	}

	public float getTotalRevenue() {
		float totalRevenue = 0;
		foreach (AttractionTransactionHistories.HistoryEntry historyEntry in transactionHistories.getHistories()) {
			totalRevenue += historyEntry.totalIncome;
		}
		return totalRevenue;
	}

	/// <summary>
	/// Stations without an entrance are left out of both the sum and the count. Integer division
	/// truncates, so averages of 30 and 45 give 37. Returns 0 when no station has an entrance.
	/// </summary>
	public int getAverageWaitingTime() {
		int total = 0; 
		int denominator = 0;
		for (int i = 0; i < stationControllers.Count; i++) {
			if (stationControllers[i].getEntrance() == null)
				continue;
			
			total += stationControllers[i].getAverageWaitingTime();
			denominator++;
		}
		
		if (denominator > 0)
			return (total / denominator);
		else
			return 0;
	}
	
	/// <summary>
	/// The index is advanced before the first check, so the scan starts one past the random pick
	/// and visits every station once. With 3 stations and a pick of 2, it checks 0, 1, then 2.
	/// Returns null if no station has an entrance.
	/// </summary>
	public Entrance getRandomEntrance() {
		if(this.stationControllers.Count <= 0)
            return null;

        int randomIndex = UnityEngine.Random.Range(0, this.stationControllers.Count);
		
		for (int i = 0; i < this.stationControllers.Count; i++) {
			randomIndex = (randomIndex + 1) % this.stationControllers.Count;
			Entrance randomEntrance = this.stationControllers[randomIndex].getEntrance();
			
			if (randomEntrance != null)
				return randomEntrance;
		}
		return null;
	}

	/// <summary>
	/// Same wrap-around scan as getRandomEntrance, applied to exits.
	/// </summary>
	public Exit getRandomExit() {
		if(this.stationControllers.Count <= 0)
			return null;

		int randomIndex = UnityEngine.Random.Range(0, this.stationControllers.Count);
		
		for (int i = 0; i < this.stationControllers.Count; i++) {
			randomIndex = (randomIndex + 1) % this.stationControllers.Count;
			Exit randomExit = this.stationControllers[randomIndex].getExit();
			
			if (randomExit != null)
				return randomExit;
		}

		return null;
	}

	public virtual float getRainProtection(){
		return this.rainProtection;
	}

	public virtual float getSafety(){
		return this.safety;
	}
	
	protected void triggerOnStatsChanged() {
		if(this.OnStatsChanged != null) {
			this.OnStatsChanged();
		}
	}
	
	public void triggerOnSynchronizedStationsChanged() {
		if(this.OnSynchronizedStationsChanged != null) {
			this.OnSynchronizedStationsChanged();
		}
	}
	
	/// <summary>
	/// Callers change safety directly and then call this, so the clamp to 0 to 1 is applied before
	/// listeners read the value.
	/// </summary>
	private void triggerOnSafetyChanged() {
		this.safety = Mathf.Clamp01(this.safety);
		if(this.OnSafetyChanged != null) {
			this.OnSafetyChanged();
		}
	}
	
	/// <summary>
	/// Synchronized-station counts are summed over all of this ride's stations and capped at 4. The
	/// curve gives 1, 1.05, 1.085, 1.105 and 1.11 for counts 0 to 4, so the outer clamp to 1.15 is
	/// never reached.
	/// </summary>
	public float getExcitementBonusMultiplier() {
		float totalBonusMultiplier = 1f;

		// Add multiplier based on number of synchronized rides
		int synchronizedRidesCount = 0;
		for (int i = 0; i < stationControllers.Count; i++) {
			synchronizedRidesCount += stationControllers [i].getSynchronizedStationsCount ();
		}
		
		//not simple linear growth (1 => 1.05, 2 => 1.1, ...), instead f(x) = -0.0075x^2 + 0.0575x + 1 for x = [0 ... 4]
		synchronizedRidesCount = Mathf.Clamp (synchronizedRidesCount, 0, 4);
		totalBonusMultiplier *= Mathf.Clamp((-0.0075f * synchronizedRidesCount * synchronizedRidesCount) + 0.0575f*synchronizedRidesCount + 1f, 1f, 1.15f);
		
		return totalBonusMultiplier;
	}
	
	public virtual string getResearchReferenceName() {
		return getReferenceName();
	}

	public virtual string getResearchName() {
		return getName();
	}

	/// <summary>
	/// Example: a base of 100 with budget 1.5 costs 150 per period, and 15 while closed. Testing
	/// and opened pay the full amount.
	/// </summary>
	public float getMaintenanceCost() {
		float cost = this.getBaseMaintenanceCost() * this.maintenanceBudget;

		if(this.state == State.CLOSED) {
			cost *= 0.1f;
		}

		return cost;
	}

    /// <summary>
    /// Outside sandbox mode, a scenario locks the ride until its research reference name is
    /// unlocked.
    /// </summary>
    public override bool isAvailable() {
        return base.isAvailable() && (GameController.Instance.park.scenario == null || GameController.Instance.park.scenario.research.isUnlocked(getResearchReferenceName()) || GameController.Instance.park.isSandbox);
    }

	/// <summary>
	/// True only during a storm for rides that are not allowed to run in thunderstorms and are not
	/// fully covered.
	/// </summary>
	private bool needsToStop() {
		return GameController.Instance.park.weatherController.IsStorming && !this.canOperateDuringThunderstorms && !Mathf.Approximately(this.getRainProtection(), 1f);
	}

	public virtual bool canLetMoreGuestsIn() {
		return !this.needsToStop();
	}
	
	/// <summary>
	/// Broken rides always count. During a storm the ride only counts once no one is still riding,
	/// so a cycle in progress is not cut off.
	/// </summary>
	public bool canCurrentlyNotOperate() {
		return this.isBroken() || (this.needsToStop() && !this.isAnyoneCurrentlyRiding());
	}

	public virtual void onAddEntrance(Entrance entrance) {}
	public virtual void onAddExit(Exit exit) {}

	public virtual void onRemoveEntrance(Entrance entrance) {}
	public virtual void onRemoveExit(Exit exit) {}
	
	/// <summary>
	/// Ignores duplicates, so the event fires only when the list actually grows.
	/// </summary>
	public void addGuestOnRide(Guest guest) {
		if(!this.guestsOnRide.Contains(guest)) {
			this.guestsOnRide.Add(guest);
			
			if(this.OnGuestsOnRideChanged != null) {
				this.OnGuestsOnRideChanged();
			}
		}
	}
	
	/// <summary>
	/// The event fires only when the guest was in the list.
	/// </summary>
	public void removeGuestOnRide(Guest guest) {
		if(this.guestsOnRide.Remove(guest)) {
			if(this.OnGuestsOnRideChanged != null) {
				this.OnGuestsOnRideChanged();
			}
		}
	}
	
	public int getGuestsOnRideCount() {
		return this.guestsOnRide.Count;
	}
	
	/// <summary>
	/// Counts only guests whose behaviour is OnAttractionBehaviour, not those still walking to a
	/// seat or to the exit.
	/// </summary>
	public bool isAnyoneCurrentlyRiding() {
		for (int i = 0; i < guestsOnRide.Count; i++) {
			if (guestsOnRide [i].currentBehaviour is OnAttractionBehaviour) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The gain is 15% of the missing safety, scaled by the average budget and by how recently the
	/// ride was inspected. The lerp factor is 1 at or below the ideal interval and 0 at four times
	/// it or beyond. Example: safety 0.6, average budget 1, elapsed within the ideal interval gives
	/// 0.6 + 0.4 * 0.15 = 0.66. lastInspectionTime is updated only after the gain is computed.
	/// </summary>
	public void repair() {
		this.safety += ((1f - this.safety) * 0.15f * this.averageMaintenanceBudget * Mathf.InverseLerp(this.idealMaintenanceInterval()*4, this.idealMaintenanceInterval(), ParkInfo.ParkTime - this.lastInspectionTime));
		this.triggerOnSafetyChanged();
		
		this.setCondition(Attraction.Condition.OPERATIONAL);
        this.lastInspectionTime = ParkInfo.ParkTime;
    }

	/// <summary>
	/// Returns without side effects if the condition is unchanged, so repairing an operational ride
	/// does nothing here. Changing from one broken condition to another runs onBreakDown again and
	/// counts another breakdown.
	/// </summary>
	public void setCondition(Attraction.Condition condition) {
		Attraction.Condition previousCondition = this.condition;
		if(previousCondition == condition) {
			return;
		}
		
		this.condition = condition;
		
		if(this.isBroken()) {
			this.onBreakDown();
		} else {
			this.resetBreakdownTimer();
		}
		
		// onRepaired, which restores the music pitch, runs only on a transition from broken to
		// operational.
		if(previousCondition != Attraction.Condition.OPERATIONAL && condition == Attraction.Condition.OPERATIONAL) {
			this.onRepaired();
		}
		
		if(this.OnConditionChanged != null) {
			this.OnConditionChanged();
		}

		// Runs after the condition change so that a newly broken ride gets its repair job queued
		// immediately.
		this.updateRepairAttractionJob();
	}
	
	/// <summary>
	/// While broken, the repair-job check and notification run every frame; otherwise the breakdown
	/// deadline is tested against park time.
	/// </summary>
	private void maintenanceAndBreakdowns() {
		checkAddMaintainAttractionJob ();
		if (!isBroken()) {
            if (ParkInfo.ParkTime > this.nextBreakdownTime) {
                // Random.Range with int bounds excludes the upper bound, so index 0 (OPERATIONAL)
                // is never drawn. With four members, each of the three breakdown kinds is equally
                // likely.
                var conditions = System.Enum.GetValues(typeof(Attraction.Condition));
                this.setCondition((Attraction.Condition)conditions.GetValue(Random.Range(1, conditions.Length)));
            }
		} else {
			updateRepairAttractionJob ();
		}
	}

    /// <summary>
    /// The mean interval lerps from 1800 to 3600 with reliability times safety, for example
    /// reliability 1 and safety 0.5 give 2700, and it is passed to Utility.expovariate for a random
    /// delay. During the ride's first 900 units of park time, a draw under 900 gets 900 added, for
    /// example 300 becomes 1200, which delays early breakdowns.
    /// </summary>
    void resetBreakdownTimer()
    {
        float meanTimeBetweenBreakdowns = Mathf.Lerp(1800f, 3600f, this.reliability * this.safety);
        int randomized = (int)Utility.expovariate(meanTimeBetweenBreakdowns);
        if (ParkInfo.ParkTime - this.spawnedAtTime < 900 && randomized < 900) {
        	randomized += 900;
        }
        this.nextBreakdownTime = ParkInfo.ParkTime + randomized;
    }

    /// <summary>
    /// Shrinks from 2700 for a new ride to 1200 at an age of 14400 or more. At an age of 7200 it is
    /// 1950.
    /// </summary>
    float idealMaintenanceInterval() {
		return Mathf.Lerp(2700f, 1200f, Mathf.InverseLerp(0f, 14400f, ParkInfo.ParkTime - this.spawnedAtTime));
	}

    /// <summary>
    /// Safety drops by 25% of its value times a factor of at least 0.5, which reaches 1 once four
    /// ideal intervals have passed without inspection. Example: safety 0.8 loses 0.1 when recently
    /// inspected and 0.2 when long overdue.
    /// </summary>
    void onBreakDown() {
        this.startedRunningAtTime = 0f;

        this.breakdowns++;

		this.updateRepairAttractionJob ();

		// Set here so the first broken-ride notification appears no sooner than 600 unscaled
		// seconds after the breakdown.
		this.lastRepairNotificationTime = Time.unscaledTime;
		
		this.safety -= this.safety * 0.25f * Mathf.Max(0.5f, Mathf.InverseLerp(this.idealMaintenanceInterval(), this.idealMaintenanceInterval()*4, ParkInfo.ParkTime - this.lastInspectionTime));
		this.triggerOnSafetyChanged();
		
		// The running pitch animation is stopped first so that two coroutines do not post
		// conflicting pitch values.
		if(this.musicPitchChangeCoroutine != null){
			StopCoroutine(this.musicPitchChangeCoroutine);
		}
		this.musicPitchChangeCoroutine = StartCoroutine(this.animateBreakDownMusicPitch());
	}
	
	/// <summary>
	/// Final music pitch while broken. It is also applied when music restarts on a broken ride.
	/// </summary>
	private const float brokenMusicPitch = 1f / 3f;
	private Coroutine musicPitchChangeCoroutine;
	
	/// <summary>
	/// Two phases driven by scaled deltaTime: about a quarter second of Mathfx.Coserp from pitch 1
	/// to 3, then about two seconds of Mathfx.Sinerp from 3 down to a third. The pitch is posted
	/// per entrance object, which acts as the sound emitter, and entrances are looked up each frame
	/// so stations changing during the animation are picked up.
	/// </summary>
	private IEnumerator animateBreakDownMusicPitch() {
		var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(this.rideMusicReferenceName);

		if (song == null) {
			yield break;
		}

		float t = 0;
		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.deltaTime * 4f);
			for (int i = 0; i < stationControllers.Count; i++) {
				var entrance = stationControllers [i].getEntrance ();

				if (entrance == null) {
					continue;
				}

				Fabric.EventManager.Instance.PostEvent (song.songEvent.name, Fabric.EventAction.SetPitch, Mathfx.Coserp(1f, 3f, t), entrance.gameObject);
			}			
			
			yield return null;
		}
		
		t = 0f;
		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.deltaTime / 2f);
			for (int i = 0; i < stationControllers.Count; i++) {
				var entrance = stationControllers[i].getEntrance();

				if (entrance == null) {
					continue;
				}

				Fabric.EventManager.Instance.PostEvent(song.songEvent.name, Fabric.EventAction.SetPitch, Mathfx.Sinerp(3f, brokenMusicPitch, t), entrance.gameObject);
			}
			yield return null;
		}
	}
	
	private void onRepaired() {
		if(this.musicPitchChangeCoroutine != null){
			StopCoroutine(this.musicPitchChangeCoroutine);
		}
		this.musicPitchChangeCoroutine = StartCoroutine(this.animateRepairedMusicPitch());
	}
	
	/// <summary>
	/// Ramps each entrance's pitch from the broken value back to 1 over about four seconds using
	/// Mathfx.Hermite. If no song is set, nothing is posted.
	/// </summary>
	private IEnumerator animateRepairedMusicPitch() {
		var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(this.rideMusicReferenceName);

		if (song == null) {
			yield break;
		}

		float t = 0f;
		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.deltaTime / 4f);
			for (int i = 0; i < stationControllers.Count; i++) {
				var entrance = stationControllers [i].getEntrance ();

				if (entrance == null) {
					continue;
				}

				Fabric.EventManager.Instance.PostEvent (song.songEvent.name, Fabric.EventAction.SetPitch, Mathfx.Hermite(brokenMusicPitch, 1f, t), entrance.gameObject);
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Inspections are only considered once maintenanceInterval has passed since the last
	/// inspection and the ride is not broken. This check runs every frame after that point, so
	/// scheduleMaintenance must avoid adding duplicate jobs.
	/// </summary>
	private void checkAddMaintainAttractionJob() {
        if ((ParkInfo.ParkTime - this.lastInspectionTime < maintenanceInterval) || this.isBroken())
			return;

		// Only issue inspections every set number of ticks to avoid cluttering up the job list with too many notifications.
		// If we didn't do that, as soon as a ride gets unsafe it would add a job for inspection.
		scheduleMaintenance();
	}
	
	/// <summary>
	/// Adds a MaintainAttractionJob only if the job agency has none for this ride, so there is at
	/// most one pending inspection per ride.
	/// </summary>
	private void scheduleMaintenance ()
	{
		IEnumerable<Job> jobs = gameController.park.jobAgency.findJobs (delegate (Job job) {
			return job is MaintainAttractionJob && (job as MaintainAttractionJob).attraction == this;
		});
		
		if (!jobs.Any ()) {
			gameController.park.jobAgency.addJob (new MaintainAttractionJob (this));
		}
	}

	/// <summary>
	/// Only acts while broken: it queues one RepairAttractionJob, or for an existing job reports
	/// how long it has been waiting. Example: a job created 900 park-time units ago gives 15
	/// minutes, and a notification is posted if more than 600 unscaled seconds have passed since
	/// the last one.
	/// </summary>
	private void updateRepairAttractionJob() {
		if (isBroken()) {
			Job job = gameController.park.jobAgency.findJobs (delegate (Job j) {
				return j is RepairAttractionJob && (j as RepairAttractionJob).attraction == this;
			}).FirstOrDefault();

			if (job == null) {
				gameController.park.jobAgency.addJob (new RepairAttractionJob (this));
			} else {
				int minutesBroken = Mathf.RoundToInt((ParkInfo.ParkTime - job.createdAtTime) / 60f);
				if (minutesBroken >= 10 && Time.unscaledTime - this.lastRepairNotificationTime > 600f) {
					// only show notification for minimum 10 minutes
					NotificationBar.Instance.addNotification(new Notification(I18N.GetString("{0} has been broken for {1} minutes.\nYou should make sure that there are Mechanics who can reach the rides exit.", new object[] { this.getCustomizedName(), minutesBroken }), Notification.Type.BROKEN_RIDE, this.getCameraFocusPoint()), false);
					// only notify every ten minutes since there won't be progress in the meantime
					this.lastRepairNotificationTime = Time.unscaledTime;
				}
			}
		}
	}

	#region Publish/subscriber methods
	/// <summary>
	/// This requires that the ride is already deserialized (or in normal use, not during deserialization), and thus can't be used from Initialize()
	/// </summary>
	public void setRideMusic(string rideMusicReferenceName) {
		// The old song must be stopped while the old name is still set, because stopRideMusic
		// looks the song up by the current name.
		stopRideMusic ();
		this.rideMusicReferenceName = rideMusicReferenceName;
		startRideMusic ();
	}

	#endregion

	/// <summary>
	/// Each entrance starts the song at normal pitch. A broken ride then has its pitch set straight
	/// to the broken value, without the animation.
	/// </summary>
	protected void startRideMusic() {
		if (state == State.CLOSED) {
			return;
		}

		var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(this.rideMusicReferenceName);
		if(song == null){
			this.rideMusicReferenceName = null;
            return;
        }

		for (int i = 0; i < stationControllers.Count; i++) {
			Entrance entrance = stationControllers[i].getEntrance();
			if (entrance == null)
				continue;

			// First playback at normal pitch
			Fabric.EventManager.Instance.PostEvent(song.songEvent.name, entrance.gameObject);
			
			// If broken, override pitch to be slightly lower
			if (isBroken()) {
				Fabric.EventManager.Instance.PostEvent(song.songEvent.name, Fabric.EventAction.SetPitch, brokenMusicPitch, entrance.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Stops the song on every entrance. Entrances added after playback started are stopped as
	/// well, since they share the same song event.
	/// </summary>
	protected void stopRideMusic() {
		var song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(this.rideMusicReferenceName);

		if (song == null) {
			return;
		}
		
		for (int i = 0; i < stationControllers.Count; i++) {
			Entrance entrance = stationControllers[i].getEntrance();
			
			if (entrance == null)
				continue;

			Fabric.EventManager.Instance.PostEvent(song.songEvent.name, Fabric.EventAction.StopSound, entrance.gameObject);
		}
	}

	/// <summary>
	/// Reports only the first missing part; entrances are checked before exits.
	/// </summary>
	public virtual bool canOpen(out string errorMessage) {
		errorMessage = string.Empty;

		if (requiresEntrance()) {
			errorMessage = I18N.GetString ("This attraction needs additional entrances.");
			return false;		
		}
			
		if (requiresExit()) {
			errorMessage = I18N.GetString ("This attraction needs additional exits.");
			return false;		
		}
		
		return true;
	}
	
	public bool isOpened() {
		return this.state == State.OPENED;
	}

	/// <summary>
	/// Requires at least one station, all required entrances and exits, the OPENED state, and an
	/// operational condition.
	/// </summary>
	public bool isOperational() {
		if(this.getStationControllers().Count <= 0) {
			return false;
		}
        if (requiresEntrance() || requiresExit())
        {
			return false;
        }
		return isOpened() && !isBroken();
	}

	/// <summary>
	/// The park-wide close check comes first, so guests are turned away from every queue while the
	/// park sends guests home.
	/// </summary>
	public bool queueCanBeEntered() {
		if (this.gameController.park.isClosedSendGuestsHome ())
			return false;

		return isOperational ();
	}

	#region Getter/Setter
	/// <summary>
	/// Exact float comparison skips the event only for an identical value.
	/// </summary>
	public void setEntranceFee(float entranceFee) {
		if(this.entranceFee == entranceFee) {
			return;
		}
		
		this.entranceFee = entranceFee;
		if(this.OnEntranceFeeChanged != null) {
			this.OnEntranceFeeChanged();
		}
	}
	
	/// <summary>
	/// Stations are reset when entering TESTING or OPENED, except TESTING to OPENED, which keeps
	/// the stations as they were. CLOSED to OPENED and OPENED to TESTING both reset them.
	/// </summary>
	public void setState(State newState) {
		if(state == newState) {
			return;
		}

		State previousState = state;
		state = newState;
		
		if(state != State.CLOSED && previousState != State.TESTING) {
			for (int i = 0; i < stationControllers.Count; i++) {
				stationControllers[i].reset();
			}
		}
		
		// Music restarts only when leaving CLOSED; switching between TESTING and OPENED leaves it
		// playing.
		if(state == State.CLOSED) {
			stopRideMusic();
		} else if(previousState == State.CLOSED) {
			startRideMusic();
		}
		
		// Opening counts as an inspection and draws a fresh breakdown deadline, so a ride that was
		// closed for a while does not break down immediately.
		if(state == State.OPENED) {
			lastInspectionTime = ParkInfo.ParkTime;
	        this.resetBreakdownTimer();
		} else {
			// Entering CLOSED or TESTING takes everyone off the ride: they are moved 0.55 units
			// past the first exit found along its path direction, or to the first park spawn if no
			// station has an exit.
			Vector3 exitPosition = Vector3.zero;
			bool exitSet = false;
			
			if(this.guestsOnRide.Count > 0) {
				for (int i = 0; i < stationControllers.Count; i++) {
					Exit exit = stationControllers[i].getExit();
					if(exit == null)
						continue;

					exitPosition = exit.centerPosition + exit.getPathDirection() * 0.55f;
					exitSet = true;
					break;
				}

				// Fallback if no single Exit has been found
				if (!exitSet) {
					Debug.LogWarning("Ride has no exit that the guests on the ride could be teleported to! Teleporting to spawn.");
					exitPosition = this.gameController.park.spawns[0].centerPosition;
				}
				
				// Iterates backwards because removeGuestOnRide removes entries from this same
				// list. Null entries are skipped and stay in the list.
				for (int i = this.guestsOnRide.Count-1; i >= 0; i--) {
					Guest guest = guestsOnRide[i];
					if(guest == null)
						continue;
					
					guest.setPosition(exitPosition);
					guest.instantlyChangeBehaviour<RoamingBehaviour>();
					
					this.removeGuestOnRide(guest);
				}
			}
			
			// Stations are notified on every non-opened transition, including OPENED to TESTING.
			for (int i = 0; i < stationControllers.Count; i++) {
				stationControllers[i].onAttractionClosed();
			}
			
			
		}
		
		if(this.OnStateChanged != null) {
			this.OnStateChanged(previousState);
		}
	}
	
	/// <summary>
	/// A broken condition takes priority over the state in the label.
	/// </summary>
	public string getStateDescription() {
		if(isBroken())
            return I18N.GetString("Broken");
		else {
			switch(state) {
				case State.CLOSED:
					return I18N.GetString("Closed");
				case State.OPENED:
					return I18N.GetString("Opened");
				case State.TESTING:
					return I18N.GetString("Testing");
				default:
					return I18N.GetString("Closed");
			}
		}
	}
	
	/// <summary>
	/// Raising the minimum above the maximum drags the maximum up to match; for example, setting 40
	/// with a maximum of 30 makes both 40. The recursive call stops because the other setter then
	/// finds the values consistent.
	/// </summary>
	public void setMinimumWaitTime(int minimumWaitTime) {
		if(this.minimumWaitTime == minimumWaitTime) {
			return;
		}
		
		this.minimumWaitTime = minimumWaitTime;
		if(this.OnMinimumWaitTimeChanged != null) {
			this.OnMinimumWaitTimeChanged(minimumWaitTime);
		}
		
		if(minimumWaitTime > maximumWaitTime) {
			this.setMaximumWaitTime(minimumWaitTime);
		}
	}
	
	/// <summary>
	/// The mirror of setMinimumWaitTime: lowering the maximum below the minimum pulls the minimum
	/// down to match.
	/// </summary>
	public void setMaximumWaitTime(int maximumWaitTime) {
		if(this.maximumWaitTime == maximumWaitTime) {
			return;
		}
		
		this.maximumWaitTime = maximumWaitTime;
		if(this.OnMaximumWaitTimeChanged != null) {
			this.OnMaximumWaitTimeChanged(maximumWaitTime);
		}
		
		if(maximumWaitTime < minimumWaitTime) {
			this.setMinimumWaitTime(maximumWaitTime);
		}
	}
	
	/// <summary>
	/// True when any rider is walking to the given exit. Riders walking to other exits and riders
	/// in other behaviours are ignored.
	/// </summary>
	public bool guestsAreWalkingToExit(Exit exit) {
		for (int i = 0; i < this.guestsOnRide.Count; i++) {
			Guest guest = this.guestsOnRide[i];
			
			if(guest == null)
				continue;
			
			if(guest.currentBehaviour is WalkToAttractionExitBehaviour) {
				if((guest.currentBehaviour as WalkToAttractionExitBehaviour).stationController.getExit() != exit)
					continue;
				
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns true for an empty ride. Guests walking to seats at other stations do not count
	/// against this station.
	/// </summary>
	public bool allGuestsSitting(StationController stationController) {
		for (int i = 0; i < guestsOnRide.Count; i++) {
			Guest guest = guestsOnRide[i];
			if (guest == null) {
				continue;
			}

			if (guest.currentBehaviour is WalkToSeatBehaviour) {
				if ((guest.currentBehaviour as WalkToSeatBehaviour).StationController != stationController)
					continue;
				return false;
			}
		}
		return true;
	}
	
	public bool isBroken() {
		return this.condition != Condition.OPERATIONAL;
	}

	public Condition getCondition() {
		return this.condition;
	}

	public virtual void onStartEditing(){}
	public virtual void onStopEditing(){}
	#endregion

	/// <summary>
	/// initialize runs before renumbering, so stationIndex is not yet set to the final value during
	/// initialize.
	/// </summary>
	public void addStationController(StationController stationController) {
		this.stationControllers.Add(stationController);
		stationController.initialize(this);
		updateStationControllerNumbers ();
	}
	
	/// <summary>
	/// Synchronization links are cut before removal, and the remaining stations are renumbered so
	/// their indices stay contiguous.
	/// </summary>
	public void removeStationController(StationController stationController) {
		stationController.removeAllSynchronizedStations();
		this.stationControllers.Remove(stationController);
		updateStationControllerNumbers ();
	}
	
	void updateStationControllerNumbers() {
		for (int i = 0; i < stationControllers.Count; i++) {
			stationControllers[i].stationIndex = i;
		}
	}

	/// <summary>
	/// The event fires even if the name is unchanged. Passing null restores the default name.
	/// </summary>
	public void setCustomizedName(string attractionName) {
		this.customizedName = attractionName;
		if(this.OnCustomizedNameChanged != null) {
			this.OnCustomizedNameChanged();
		}
	}
	
	public string getCustomizedName() {
		if(customizedName != null)
			return customizedName;
		return this.getName();
	}

	public string getAdvertisingName() {
		return getCustomizedName();
	}

    public override void onOpenInfoWindow() {
        var infoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.AttractionInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.attractionInfoWindowGO, this);
        infoWindow.setObject(this);
    }

	/// <summary>
	/// The general settings panel always comes first, followed by one panel per registered setting
	/// in registration order.
	/// </summary>
	public virtual List<RectTransform> getSettingsUIPanels() {
		List<RectTransform> panels = new List<RectTransform>();
		panels.Add(MonoBehaviour.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingsPanelGO));
		foreach (var attractionSetting in attractionSettings) {
			panels.Add(attractionSetting.instantiateUI());
		}
		return panels;
	}

	/// <summary>
	/// Creates new instances on each call, so the caller owns the returned panels.
	/// </summary>
	public virtual List<RectTransform> getStatsUIPanels()
	{
		return new List<RectTransform>() { MonoBehaviour.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionTestResultsPanelGO), MonoBehaviour.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionStatsPanelGO), MonoBehaviour.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionFinancePanelGO) };
	}

	// Estimates how long a person is willing to wait in the queue of the given station.
	public float calculateMaxQueueingTime(Person person, StationController stationController) {
		// how well does this ride match the guest's intensity preference?
		float intensityBracketMatch = this.calculateIntensityBracketMatch(person);

		// Base patience before the queue-position bonus, the intensity match and the guest's
		// patience multiplier are applied.
		float weightedWaitTime = 900f;

		// guests further back in the queue are willing to wait longer
		if (stationController.queueingPeople.Contains (person)) {
			int positionInQueue = stationController.getPositionInQueue (person);
			// Count / 4 is integer division, and the result is scaled by the match to give the
			// bonus range. Example: 20 queued with a match of 1 gives a range of 5, so position 0
			// adds 450 and position 5 or later adds nothing. With fewer than 4 queued the range is
			// 0 and Unity's InverseLerp returns 0, so no bonus is added.
			float estimatedWaitTimeFromQueuedGuests = Mathf.Lerp (0, 450f, Mathf.InverseLerp (stationController.queueingPeople.Count / 4 * intensityBracketMatch, 0, positionInQueue));
			weightedWaitTime += estimatedWaitTimeFromQueuedGuests;
		}

		// Then we cap the waiting to at least 2min.
		return Mathf.Max (120f, (weightedWaitTime * intensityBracketMatch * person.getPatienceMultiplicator()));
	}

	// all series of if conditions that influence the attractiveness of a ride
	public virtual float gaugeInterest(IAttractionRider attractionRider) {
		// intensity first, because puking guests don't scale above bracket mismatch
		float intensityBracketMatch = this.calculateIntensityBracketMatch(attractionRider);// how well does this ride match the guest's intensity preference?
		// Interest starts at the lower of the intensity match and the excitement rating.
		float gaugedInterest = Mathf.Min(intensityBracketMatch, getExcitementRating());

		// newly added rides boost guest interest (is a linear function ;))
		float ageAreaSinceAddition = Mathf.InverseLerp(900f, 0f, ParkInfo.ParkTime - this.spawnedAtTime);
		// A new ride gets x1.2 interest at age 0, x1.1 at age 450, and none from age 900.
		gaugedInterest *= Mathf.Lerp(1f, 1.2f, ageAreaSinceAddition);

		// poorly maintained rides and rides with bad satisfaction rates are avoided
		// don't avoid rides after they are added, otherwise they are competing against effect mentioned above
		float maintenanceMatch = Mathf.Lerp(0.25f, 1f, safety) * Mathf.Lerp (0.5f, 1f, satisfactionRate);
		gaugedInterest *= Mathf.Lerp (maintenanceMatch, 1f, ageAreaSinceAddition);
		
		// the gauged interest in a ride lowers if guests have been on the ride X times already
		int previousVisits;
		int lastVisitTime;
		attractionRider.getPreviousVisitsInfo (this, out previousVisits, out lastVisitTime);
		// The value is 1 for 0 visits, 0.55 for 5, 0.25 for 10 and 0.1 for 15, and is fixed at 0.1
		// above 15 visits.
		float boredFactor = Mathf.Clamp01(0.003f * Mathf.Pow (previousVisits, 2) - 0.105f * previousVisits + 1f);
		if (previousVisits > 15)
			boredFactor = 0.1f;
		
		// the gauged interest lowers if the guest has not been on the ride for X minutes (inverted)
		float minutesSinceLastOnRide = (ParkInfo.ParkTime - lastVisitTime) / 60f;
		float intensityAndTimeScaled = minutesSinceLastOnRide * (1 - gaugedInterest);
		// x is minutes since the last ride times (1 - interest), so dull rides recover faster. x =
		// 0 gives 0.25, x = 10 about 0.9, and the value reaches 1 at roughly x = 10.7. The larger
		// of this and the bored factor is applied.
		float forgotBoringFactor = Mathf.Clamp01(0.0014881f * Mathf.Pow (intensityAndTimeScaled, 2) + 0.0505952f * intensityAndTimeScaled + 0.25f);

		// use whatever factor scales down the gauged interest more.
		gaugedInterest *= Mathf.Max(boredFactor, forgotBoringFactor);

		// don't let interest in a ride get zero,
		// otherwise nobody would actually visit rides with bad opinions who are close to the preference borders, regardless of their preferences
		float result = Mathf.Max(0.1f, gaugedInterest);
		
		// now add some factors from which we don't want to push the interest to 0 in the overworld, but scale them properly (rarely used ones)
		if (GameController.Instance != null) { // only if we're in a running game
			// a ride becomes more attractive in rain/less in hot and cold weather
			if (GameController.Instance.park.weatherController.IsRaining) {
				// Rain protection 0 gives x0.1, 0.5 gives x1.05 and 1 gives x2.
				result *= Mathf.Lerp(0.1f, 2.0f, getRainProtection());
			}
			if (this.temperaturePreference != TemperaturePreference.NONE) {
				float adverseMultiplicator = this.temperaturePreferencePenalizeMiss ? 0.75f : 1.0f;
				// Inside this branch the preference is never NONE, so this is always 1.25.
				float preferMultiplicator = temperaturePreference == TemperaturePreference.NONE ? 1.0f : 1.25f;
				float temperaturePreferenceMultiplicator = Utility.getTemperaturePreferenceMultiplicator (this.temperaturePreference);
				// The multiplicator is raised to the fourth power before interpolating. For
				// example, if it returns 0.5, the weight is 0.0625, which stays close to the
				// adverse end.
				result *= Mathf.Lerp(adverseMultiplicator, preferMultiplicator, temperaturePreferenceMultiplicator*temperaturePreferenceMultiplicator*temperaturePreferenceMultiplicator*temperaturePreferenceMultiplicator);
			}
		}

		if (this.rideMusicReferenceName != null) {
			// Any assigned ride music adds a flat 5% to interest.
			result *= 1.05f;
		}
		
		// extra multiplier from running advertising campaigns
		if (GameController.Instance != null && GameController.Instance.park != null) {
			// Campaign multipliers apply after the weather factors and before the final clamp to 0
			// to 1.
			result *= GameController.Instance.park.getExtraCampaignInterestMultiplier(this);
		}
		
		return Mathf.Clamp01(result);
	}
	
	/// <summary>
	/// Returns 1 when the intensity lies inside the rider's range. Otherwise diff is the distance
	/// to the violated bound and the match is exp(-30 * diff^2): diff 0.1 gives 0.74, 0.2 gives
	/// 0.30, and 0.5 gives almost 0. The global flag bypasses all of this.
	/// </summary>
	public float calculateIntensityBracketMatch(IAttractionRider attractionRider) {
		// For the sake of testing interface, let us assume every ride to be just perfect for anyone.
		if (Global.GUESTS_LIKE_EVERY_RIDE) {
			return 1f;
		}
		float rating = this.getIntensityRating();
		// deviating from the intensities the guest likes results in a loss in interest in this ride
		if (rating >= attractionRider.getMinIntensity() && rating <= attractionRider.getMaxIntensity())
			return 1f;

		// minIntensity < intensity => diff = intensity - minintensity 
		// maxIntensity > intensity => diff = maxIntensity - intensity
		float diffToMinIntensity = attractionRider.getMinIntensity() - rating; // diff = positive if negative result
		float diffToMaxIntensity = rating - attractionRider.getMaxIntensity(); // diff = positive if positive result
		
		float diff = 0f; // actual guest interest is calculated based on the biggest diff
		if (diffToMinIntensity > 0f) {
			diff = Mathf.Max(diff, diffToMinIntensity);
		}
		if (diffToMaxIntensity > 0f) {
			diff = Mathf.Max(diff, diffToMaxIntensity);
		}

		// y= e^(a x^2) -> diff = 0 -> y_max
		float match = Mathf.Exp(-30f * diff * diff);

		// if you have absolutely no idea about a rides intensity, you expect something moderate
		if (this.statsAreOutdated) {
			// The 0.33 floor only affects rides outside the range, because in-range rides already
			// returned 1.
			match = Mathf.Max(0.33f, match);
		}
		return match;
	}
	
	public float calculateValueFor(IAttractionRider attractionRider) {
		float experiencedQuality = this.getExcitementRating();
		// unknown attractions are predicted to be of average excitement, but change after test/user-interaction
		if (this.statsAreOutdated) {
			experiencedQuality = Mathf.Max (0.5f, experiencedQuality);
		}

		// Example: excitement 0.6 and interest 0.5 give 0.6 * 16 * 1.0 = 9.6. Interest moves the
		// value between 0.75x and 1.25x.
		return experiencedQuality * 16f * Mathf.Lerp(0.75f, 1.25f, this.gaugeInterest(attractionRider));
	}
	
	public float calculateValueFor(Person person) {
		// The same value as for an IAttractionRider, scaled by this person's generosity.
		return this.calculateValueFor(person as IAttractionRider) * person.getGenerosityMultiplicator();
	}

	/// <summary>
	/// satisfaction in 0f..1f
	/// </summary>
	/// <param name="satisfaction">The rating the guest gives the ride.</param>
	public void receiveRating(float satisfaction) {
		// A NaN rating is logged and dropped; otherwise it would poison the moving average
		// permanently.
		if (float.IsNaN (satisfaction)) {
			Debug.LogError ("Trying to rate attraction " + this.getCustomizedName () + " (" + this.getName () + ") with NaN!");
			return;
		}
		// Exponential moving average with 5% weight per rating; for example, 0.5 followed by a
		// rating of 1 becomes 0.525. Out-of-range ratings are clamped to 0 to 1 first.
		this.satisfactionRate = this.satisfactionRate * 0.95f + Mathf.Clamp (satisfaction, 0f, 1f) * 0.05f;
		if(this.OnSatisfactionRateChanged != null) {
			this.OnSatisfactionRateChanged();
		}
	}

	public float getSatisfactionRate() {
		return this.satisfactionRate;
	}

	/// <summary>
	/// Sums the queues of all stations, including stations without an entrance.
	/// </summary>
	public int getQueueingGuestsCount() {
		int queueingGuests = 0;
		for (int i = 0; i < stationControllers.Count; i++) {
			queueingGuests += stationControllers[i].queueingPeople.Count;
		}
		return queueingGuests;
	}

	/// <summary>
	/// Counters are updated before the local and global events fire, so handlers already see the
	/// new counts.
	/// </summary>
	public void onGuestEntered(Guest guest) {
		this.increaseCustomersCount();

		if(this.OnGuestEntered != null) {
			this.OnGuestEntered(guest);
		}
		
		EventManager.Instance.RaiseOnGuestEnteredAttraction(guest, this);
	}
	
	/// <summary>
	/// Counts a rejected guest for the current month only. No event is raised until the month rolls
	/// over.
	/// </summary>
	public void onGuestReject() {
		this.missedCustomersCurrentMonthCount++;
	}
	
	public void onGuestLeft(Guest guest) {
		if(this.OnGuestLeft != null) {
			this.OnGuestLeft(guest);
		}

		EventManager.Instance.RaiseOnGuestLeftAttraction(guest, this);
	}
	
	/// <summary>
	/// Called on every month change. Each current counter moves into its last-month field and
	/// restarts at zero; the lifetime total is untouched.
	/// </summary>
	public void updateCustomersCount(int newMonth) {
		this.missedCustomersLastMonthCount = this.missedCustomersCurrentMonthCount;
		this.missedCustomersCurrentMonthCount = 0;
		if(this.OnMissedCustomersLastMonthCountChanged != null) {
			this.OnMissedCustomersLastMonthCountChanged();
		}

		this.customersLastMonthCount = this.customersCurrentMonthCount;
		this.customersCurrentMonthCount = 0;
		if(this.OnCustomersLastMonthCountChanged != null) {
			this.OnCustomersLastMonthCountChanged();
		}
	}
	
	public void increaseCustomersCount() {
		this.customersCount++;
		this.customersCurrentMonthCount++;
		if(this.OnCustomersCountChanged != null) {
			this.OnCustomersCountChanged();
		}
	}

	// try to assign each seat a matching Sitting Type if we have Sitting Type mapping
	public void assignSittingTypesToSeats(Seats seats) {
		// SeatRabbitHole seats are skipped and keep whatever sitting type they already have.
		foreach (Seat seat in seats) {
			if (seat is SeatRabbitHole)
				continue;

			seat.sittingType = getSeatConfigurationFor (seat).sittingType;
		}
	}

	/// <summary>
	/// Picks the configuration whose transformName is the longest case-insensitive prefix of the
	/// seat's transform name. For example, with "seat" and "seatFront", a seat named "SeatFront_2"
	/// gets "seatFront". With no match it logs a warning and returns the first configuration.
	/// </summary>
	private AttractionSeatConfiguration getSeatConfigurationFor(Seat seat) {
		AttractionSeatConfiguration[] currentSeatConfigurations = getSeatConfigurations ();
		// if there is something wrong, expect default
		AttractionSeatConfiguration seatConfigurationFound = currentSeatConfigurations [0];
		int length = 0;
		foreach (AttractionSeatConfiguration seatConfiguration in currentSeatConfigurations) {
			if (seat.transform.name.StartsWith (seatConfiguration.transformName, System.StringComparison.OrdinalIgnoreCase) == true && seatConfiguration.transformName.Length > length) {
				length = seatConfiguration.transformName.Length;
				seatConfigurationFound = seatConfiguration;
			}
		}
		if (length == 0) {
			Debug.LogWarning ("This attraction has no matching seat configuration for a seat named " + seat.transform.name);
		}
		return seatConfigurationFound;
	}
	
	protected void addAttractionSetting(AttractionSetting attractionSetting) {
		this.attractionSettings.Add(attractionSetting);
	}

	protected virtual Vector3 getFallbackCameraFocusPoint() {
		return this.transform.position;
	}

	// try to focus an entrance first, then the overall attraction
	public virtual Vector3 getCameraFocusPoint() {
		for (int i = 0; i < stationControllers.Count; i++) {
			if (stationControllers [i].getEntrance () != null) {
				return stationControllers [i].getEntrance ().centerPosition;
			}
		}
		return getFallbackCameraFocusPoint ();
	}

	protected override bool isValidBuildPosition() {
		return true;
	}

	/// <summary>
	/// The default case returns 0, the same as ANY.
	/// </summary>
	public float getFillAmountWaitPercentage() {
		switch (fillAmountWait) {
			case FillAmountWait.ANY:
				return 0;
			case FillAmountWait.HALF:
				return .5f;
			case FillAmountWait.FULL:
				return 1;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Moves 12% toward the current budget each week. Raising the budget from 1 to 2 gives 1.12,
	/// then about 1.23, and needs roughly five and a half weeks to close half the gap.
	/// </summary>
	private void updateBudgetAverage(int week) {
		// Update average maintenance payment, so that players can't just set it to lowest, wait for safety to sink and then quickly hike the budget up to ensure high safety.
		// We want to punish raising the maintenance budget AFTER safety starts to suffer. This rewards being proactive :)
		this.averageMaintenanceBudget = this.averageMaintenanceBudget * 0.88f + this.maintenanceBudget * 0.12f;
	}

}
