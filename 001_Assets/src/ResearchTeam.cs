/*
 * Runs one research team as a timed state machine driven each frame by update. The team waits in
 * PRE_RESEARCH, picks a random researchable item from its category and advances progress at a
 * speed set by its budget. It then rolls for failure and either reports completion to the
 * controller or fails, and after a cleanup wait it starts over. When nothing is left it sits in
 * NO_RESEARCH until setCategory finds new items. Spending accrues in budgetAccumulator and is
 * billed through a nested payment processor. Those payments raise budgetUsed and so lower the
 * failure chance.
 */
using UnityEngine;

public class ResearchTeam : SerializedRawObject
{
    public enum State
    {
        PRE_RESEARCH,
        IN_RESEARCH,
        POST_RESEARCH,
        NO_RESEARCH,
        FAILED
    }

    public delegate void OnStatusUpdatedEventHandler();

    /// <summary>
    /// getDuration is shortest at this budget: the speed factor reaches 1 here and is clamped above
    /// it.
    /// </summary>
    public const float BUDGET_MAX = 2000f;
    /// <summary>
    /// Park-time waits before picking an item and after finishing or failing, counted from
    /// lastStateUpdate.
    /// </summary>
    private const float TIME_PREPARE = 30f;
    private const float TIME_CLEANUP = 90f;
    /// <summary>
    /// The failure chance runs from FAILURE_MAX when nothing has been spent down to zero once
    /// budgetUsed reaches FAILURE_NONE_AFTER.
    /// </summary>
    private const float FAILURE_MAX = 0.05f;
    private const float FAILURE_NONE_AFTER = 7000f;

    [Serialized] private float budget;
    /// <summary>
    /// Spending accrued since the last bill; the payment processor reads it, multiplies it by 4 and
    /// resets it.
    /// </summary>
    [Serialized] public float budgetAccumulator = 0f;
    [Serialized] public ResearchCategoryType categoryType;
    [Serialized] public int teamNumber;
    [Serialized] private ResearchTeam.ResearchPaymentProcessor paymentProcessor;
    [Serialized] private float progress;

    /// <summary>
    /// Park time of the last state entry or budget switch; the prepare and cleanup waits count from
    /// here.
    /// </summary>
    [Serialized] private float lastStateUpdate;
    [Serialized] private State state = State.PRE_RESEARCH;
    [Serialized] public int hiredTime;
    [Serialized] public float budgetUsed;
    /// <summary>
    /// Items are stored by reference name and resolved through the controller on each read.
    /// </summary>
    [Serialized] private string researchItemName;
    [Serialized] private string previousResearchItemName;

    /// <summary>
    /// Not serialized; set in initialize, so every property that reads it needs initialize first.
    /// </summary>
    private ResearchController researchController;

    public ResearchTeam()
    {
    }

    public ResearchItem researchItem
    {
        // Returns null when no item is set, since getItem treats a null name as missing.
        get { return this.researchController.getItem(this.researchItemName); }
        set { this.researchItemName = value == null ? null : value.referenceName; }
    }

    public ResearchItem previousResearchItem
    {
        get { return this.researchController.getItem(this.previousResearchItemName); }
        set { this.previousResearchItemName = value == null ? null : value.referenceName; }
    }

    public ResearchCategory category
    {
        get { return this.researchController.getCategory(this.categoryType); }
    }

    public event OnStatusUpdatedEventHandler onStatusUpdated;

    public string getName()
    {
        return I18N.GetString("Team #{0}", this.teamNumber);
    }

    public float getProgress()
    {
        switch (this.state)
        {
            case State.IN_RESEARCH:
                return this.progress;
            case State.POST_RESEARCH:
                return 1f;
            default:
                return 0f; // State.NO_RESEARCH, State.FAILED, State.PRE_RESEARCH
        }
    }

    public string getStatus()
    {
        // A zero budget shows On hold whatever the state, matching update, which makes no state
        // changes then.
        if (this.budget <= 0f)
            return I18N.GetString("On hold");

        switch (this.state)
        {
            case State.NO_RESEARCH:
                return I18N.GetString("Nothing left to research");
            case State.IN_RESEARCH:
                var researchItemCategory = this.researchController.getCategory(this.researchItem.category);
                // The stage is floor(progress * stage count): progress 0.6 with four stages gives
                // index 2. update leaves IN_RESEARCH as soon as progress reaches 1.
                var stage = (int) (this.progress*researchItemCategory.stages.Length);
                return researchItemCategory.stages[stage];
            case State.FAILED:
                return I18N.GetString("Research failed! Cleaning up research lab");
            case State.POST_RESEARCH:
                return I18N.GetString("Cleaning up research lab");
            case State.PRE_RESEARCH:
                return I18N.GetString("Preparing to start research");
            default:
                return "?";
        }
    }

    public void initialize()
    {
        researchController = GameController.Instance.park.scenario.research;

        // A deserialized processor is reused. Its back reference is reassigned every time because
        // that field is not serialized.
        if (this.paymentProcessor == null) this.paymentProcessor = new ResearchPaymentProcessor();
        this.paymentProcessor.team = this;
        this.paymentProcessor.initialize();

        // Only a fresh team is reset; a loaded team keeps its saved state and timers.
        if (!this.isDeserialized)
            this.setState(State.PRE_RESEARCH);
    }

    public void update()
    {
        // Spending accrues at budget / 300 per second in every state except NO_RESEARCH, including
        // the prepare and cleanup waits; a budget of 600 adds 2 per second.
        var time = ParkInfo.ParkTime;
        var deltaTime = Time.deltaTime;

        // accumulate budget
        if (this.state != State.NO_RESEARCH)
            this.budgetAccumulator += this.budget/300f*deltaTime;

        // don't change state if no budget
        if (this.state == State.NO_RESEARCH || this.budget <= 0f)
            return;

        switch (this.state)
        {
            case State.PRE_RESEARCH:
                // Waits TIME_PREPARE of park time since the state was entered or the budget last
                // switched to or from zero.
                if (time - this.lastStateUpdate < TIME_PREPARE)
                    return;

                var reserachableItems = this.researchController.getReserachableItems(this.categoryType);
                if (reserachableItems.Count == 0)
                {
                    this.setState(State.NO_RESEARCH);
                    return;
                }

                // Random.Range with int arguments excludes the upper bound, so every index it
                // returns is valid for the list.
                this.researchItem = reserachableItems[Random.Range(0, reserachableItems.Count)];

                this.progress = 0f;
                this.setState(State.IN_RESEARCH);
                break;

            case State.IN_RESEARCH:
                var researchItemCategory = this.researchController.getCategory(this.researchItem.category);
                // The stage before this step is compared with the stage after the increment, so
                // listeners hear of each stage change.
                var priorStage = (int) (this.progress*researchItemCategory.stages.Length);
                // Each step adds deltaTime / duration, capped at 1. At a budget of 1000, the 600
                // base duration stretches to about 847 seconds.
                this.progress += Mathf.Clamp01(deltaTime/this.getDuration(researchItemCategory));

                if (this.progress < 1f)
                {
                    var currentStage = (int) (this.progress*researchItemCategory.stages.Length);
                    // Re-entering IN_RESEARCH restamps lastStateUpdate and raises onStatusUpdated
                    // so the shown stage refreshes.
                    if (currentStage != priorStage)
                        this.setState(State.IN_RESEARCH);
                }
                else
                {
                    // Failure clears the item without calling the controller, so its rule stays
                    // locked and the item can be picked again.
                    if (Random.value < this.getFailureRate())
                    {
                        this.researchItem = null;
                        this.progress = 0f;
                        this.setState(State.FAILED);
                    }
                    else
                    {
                        this.researchController.handleResearchCompleted(this, this.researchItem);
                        // researchItem is read before it is cleared; after clearing, its getter
                        // returns null.
                        this.previousResearchItem = this.researchItem;
                        this.researchItem = null;
                        this.progress = 1f;
                        this.setState(State.POST_RESEARCH);
                    }
                }
                break;

            case State.POST_RESEARCH:
            case State.FAILED:
                // Both outcomes wait TIME_CLEANUP; then progress resets and a new item is chosen
                // after the next prepare wait.
                if (time - this.lastStateUpdate < TIME_CLEANUP)
                    return;
                this.progress = 0f;
                this.setState(State.PRE_RESEARCH);
                break;
        }
    }

    public void kill()
    {
        this.paymentProcessor.kill();
    }

    public float getBudget()
    {
        return this.budget;
    }

    public void setBudget(float value)
    {
        // Only a switch to or from zero counts: 0 to 500 restamps lastStateUpdate and notifies,
        // while 500 to 800 does not. Restamping restarts any prepare or cleanup wait.
        var changed = (!this.budget.Equals(value) && (this.budget.Equals(0f) || value.Equals(0f)));
        this.budget = value;

        if (changed)
        {
            this.lastStateUpdate = ParkInfo.ParkTime;
            if (this.onStatusUpdated != null) this.onStatusUpdated();
        }
    }

    public float getFailureRate()
    {
        // InverseLerp gives 1 with nothing spent and 0 at 7000 or more, clamped between. For
        // example, 3500 spent yields 0.5 * 0.05 = 0.025.
        return Mathf.InverseLerp(FAILURE_NONE_AFTER, 0f, this.budgetUsed) *
               FAILURE_MAX;
    }

    public State getState()
    {
        return this.state;
    }

    private void setState(State newState)
    {
        this.state = newState;
        // Every state entry restamps the wait clock and notifies listeners.
        this.lastStateUpdate = ParkInfo.ParkTime;
        if (this.onStatusUpdated != null) this.onStatusUpdated();
    }

    private float getDuration(ResearchCategory category)
    {
        var budgett = this.budget/BUDGET_MAX;
        float time = category.duration;
        // The cubic maps the budget share b to a speed factor. It is 1 at b = 1, about 0.71 at b =
        // 0.5 (600 becomes about 847) and about 0.5 at b = 0.25. update never calls this with a
        // zero budget, where the factor would be 0.
        var duration = time/Mathf.Clamp01(2.08333f*budgett*budgett*budgett - 3.95833f*budgett*budgett + 2.875f*budgett);
        return duration;
    }

    public void setCategory(ResearchCategoryType newCategory)
    {
        this.categoryType = newCategory;
        // Sets state directly rather than through setState, so lastStateUpdate is not restamped
        // and onStatusUpdated is not raised.
        if (this.state == State.NO_RESEARCH)
        {
            // check if team can start researching now
            var list = this.researchController.getReserachableItems(categoryType);
            if (list.Count > 0)
                this.state = State.PRE_RESEARCH;
        }
    }

    private class ResearchPaymentProcessor : PaymentProcessor
    {
        public ResearchTeam team;

        protected override float getMonthlyDueAmount()
        {
            // Each call drains the accumulator: the amount due is four times what accrued, and the
            // accumulator goes back to zero.
            var cost = this.team.budgetAccumulator * 4f;
            this.team.budgetAccumulator = 0; // reset here
            return cost;
        }

        protected override void onPaid(float amount)
        {
            // Paid amounts build up budgetUsed, which lowers getFailureRate.
            this.team.budgetUsed += amount;
        }

        protected override MonthlyTransactions.Transaction getTransactionType()
        {
            return MonthlyTransactions.Transaction.RESEARCH;
        }
    }
}
