/*
 * Models anyone in the park: needs clamped to 0..1 change in tick, traits are rolled from a seed,
 * and the active PersonBehaviour component plus an optional LongTermPlan decide what the body
 * does. Awake creates the hands and experience log. Initialize rolls the character for new persons
 * and stitches the body. Start registers with the park and enters the first behaviour. triggerTick
 * runs tick at an interval that depends on visibility, and onMoved keeps the current block's
 * people count and the park's person bins in step with the position. As an IPathfindingAgent it
 * tells Pathfinding which attractions it will ride and how to scale step costs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Anyone walking around the park: needs that change over time and drive the long term plans, thoughts,
/// an experience log, an inventory carried in two hands, and the behaviour currently controlling the body.
/// </summary>
public abstract class Person : SerializedMonoBehaviour, IPathfindingAgent, IAttractionRider
{
    public enum Gender
    {
        MALE,
        FEMALE
    }

    public delegate void OnPersonChangedHandler(Person person);
    public delegate void OnNewThoughtHandler(Person person, Thought thought);
    public delegate void OnInventoryChangedHandler(Person person, Item item);

    /// <summary>
    /// Keys for hasCooldownOn and setCooldownOn; cooldowns can also be keyed by other objects, such
    /// as an attraction in canUseForPathfinding.
    /// </summary>
    public const string COOLDOWN_GET_FOOD = "getFood";
    public const string COOLDOWN_GET_MONEY = "getMoney";
    public const string COOLDOWN_GO_ON_ATTRACTION = "goOnAttraction";
    public const string COOLDOWN_GO_TO_TOILET = "goToToilet";
    public const string COOLDOWN_GO_TO_ZONE = "goToZone";
    public const string COOLDOWN_LEAVE_PARK = "leavePark";
    public const string COOLDOWN_ENTER_PARK = "enterPark";
    public const string COOLDOWN_TOO_MUCH_DIRT = "tooMuchDirt";
    public const string COOLDOWN_TOO_MUCH_VANDALISM = "tooMuchVandalism";

    /// <summary>
    /// Nausea above this counts as an unmet need in tick and gives the very sick mouth.
    /// </summary>
    public const float nauseaThresholdIsSick = 0.66f;
    public const float speedThresholdIsRunning = 0.5f;
    public const float happinessThresholdIsAngry = 0.2f;
    public const float tirednessThresholdIsTired = 0.8f;
    /// <summary>
    /// Above this, triggerLongTermPlan abandons a plan that allows it.
    /// </summary>
    public const float tirednessThresholdIsTooTiredForLongTermPlans = 0.75f;
    /// <summary>
    /// A visible person ticks every 0.1 s; an invisible one ticks at its behaviour's interval, or
    /// every 0.5 s without a behaviour.
    /// </summary>
    protected const float tickDeltaTimeVisible = 0.1f;
    protected const float tickDeltaTimeInvisible = 0.5f;
    /// <summary>
    /// Happiness change per second for each unmet need, before the grumpiness and multiplier
    /// factors applied in tick.
    /// </summary>
    protected const float happinessChangePerSec = -0.01f;
    /// <summary>
    /// think drops the oldest thought once the list grows past this count.
    /// </summary>
    private const int maxThoughts = 30;

    [NonSerialized] public static readonly int animationCheer = Animator.StringToHash("Base Layer.Cheer");
    [NonSerialized] public static readonly int animationConsumeGeneric = Animator.StringToHash("Base Layer.ConsumeGeneric");
    [NonSerialized] public static readonly int animationConsumeDrinkStraw = Animator.StringToHash("Base Layer.ConsumeDrinkStraw");
    [NonSerialized] public static readonly int animationConsumeLick = Animator.StringToHash("Base Layer.ConsumeLick");
    [NonSerialized] public static readonly int animationDrowning = Animator.StringToHash("Base Layer.Drowning");
    [NonSerialized] public static readonly int animationTagIdle = Animator.StringToHash("Idle");
    [NonSerialized] public static readonly int animationTagPathfinding = Animator.StringToHash("Pathfinding");
    [NonSerialized] public static readonly int animationTriggerConsumeWithHands = Animator.StringToHash("TriggerConsumeWithHands");
    [NonSerialized] public static readonly int animationParamWalkingSpeed = Animator.StringToHash("WalkingSpeed");
    [NonSerialized] public static readonly int animationParamHeadHorizontal = Animator.StringToHash("HeadHorizontal");
    [NonSerialized] public static readonly int animationParamHeadVertical = Animator.StringToHash("HeadVertical");
    [NonSerialized] public static readonly int animationParamIsArmsRaised = Animator.StringToHash("IsArmsRaised");
    [NonSerialized] public static readonly int animationParamIsDrowning = Animator.StringToHash("IsDrowning");
    [NonSerialized] public static readonly int animationParamIsPathfindingRunning = Animator.StringToHash("IsPathfindingRunning");
    [NonSerialized] public static readonly int animationParamTriggerIdleAnimation = Animator.StringToHash("TriggerIdleAnimation");
    [NonSerialized] public static readonly int animationParamTriggerStartPathfinding = Animator.StringToHash("TriggerStartPathfinding");
    [NonSerialized] public static readonly int animationParamIsCarryingDelivery = Animator.StringToHash("IsCarryingDelivery");
    [NonSerialized] public static readonly int animationParamIsCarryingItemInLeftHand = Animator.StringToHash("IsCarryingItemInLeftHand");
    [NonSerialized] public static readonly int animationParamIsCarryingItemInRightHand = Animator.StringToHash("IsCarryingItemInRightHand");
    [NonSerialized] public static readonly int animationParamIsCarryingToolInLeftHand = Animator.StringToHash("IsCarryingToolInLeftHand");
    [NonSerialized] public static readonly int animationParamIsCarryingToolInRightHand = Animator.StringToHash("IsCarryingToolInRightHand");
    [NonSerialized] public static readonly int animationParamSittingType = Animator.StringToHash("SittingType");
    [NonSerialized] public static readonly int animationParamIsSitting = Animator.StringToHash("IsSitting");
    /// <summary>
    /// Static, so all persons share it; each Awake with an animator sets it again.
    /// </summary>
    [NonSerialized] public static int animationLayerIndexBase;

    public Transform head;
    public Transform leftHandTransform;
    public Transform rightHandTransform;
    public Renderer bodyRenderer;
    public Renderer mouthRenderer;
    public float walkingSpeed = 1f;
    public VOContainer voiceContainer;

    /// <summary>
    /// Raw values; the properties below clamp every write to 0..1.
    /// </summary>
    [Serialized] private float happiness = 0.5f;
    [Serialized] private float hunger;
    [Serialized] private float thirst;
    [Serialized] private float tiredness;
    [Serialized] private float toiletUrgency;
    [Serialized] private float nausea;
    [Serialized] private float sugarBoost;
    [Serialized] private float money;

    [Serialized] public float Patience { get; protected set; }
    [Serialized] public float Grumpiness { get; protected set; }
    [Serialized] public float Tidiness { get; protected set; }
    [Serialized] public float Generosity { get; protected set; }
    [Serialized] public float NauseaTolerance { get; protected set; }
    [Serialized] public float MinIntensity { get; protected set; }
    [Serialized] public float MaxIntensity { get; protected set; }
    [Serialized] public int FoodConsumed { get; set; }
    [Serialized] public Gender gender { get; protected set; }

    /// <summary>
    /// 0 means not yet rolled; Initialize then picks one from 1 upward, and the same seed rebuilds
    /// the same traits and body.
    /// </summary>
    [Serialized] public int seed;
    /// <summary>
    /// A value of 0 or more makes generateCharacter and buildBody apply the matching unique
    /// person's overrides.
    /// </summary>
    [Serialized] public int uniqueID = -1;
    [Serialized] public int visits;
    [Serialized] public string forename = string.Empty;
    [Serialized] public string surname = string.Empty;
    [Serialized] public string nickname = string.Empty;
    [Serialized] public bool triggerExperienceNotifications;
    [Serialized] public bool isFavorite { get; private set; }
    [Serialized] public int parkEnterTime;
    [Serialized] public int neededMoreMoneyTimes;
    [Serialized] public float happinessBeforeEnteringAttraction;
    /// <summary>
    /// Sum and count of price satisfactions from ratePriceStatisfaction, so an average can be
    /// formed.
    /// </summary>
    [Serialized] protected float priceSatisfactionSum;
    [Serialized] protected int priceSatisfactionCount;
    /// <summary>
    /// These counts keep growing even after think drops old thoughts.
    /// </summary>
    [Serialized] protected int positiveThoughtsCount;
    [Serialized] protected int negativeThoughtsCount;
    /// <summary>
    /// Serialized, so loaded persons keep their items; Initialize re-adds them to restore hands,
    /// equipment and visibility.
    /// </summary>
    [Serialized] protected List<Item> inventory = new List<Item>();

    [NonSerialized] public Vector3 velocity;
    /// <summary>
    /// The park's bin list this person is in; onKill removes the person from it.
    /// </summary>
    [NonSerialized] public List<Person> bin;
    [NonSerialized] public Animator animator;
    /// <summary>
    /// Random offset from 0 to 999, drawn in Awake.
    /// </summary>
    [NonSerialized] public int decisionFrameOffset;

    public Block currentBlock { get; private set; }
    public Block previousBlock { get; private set; }
    public Quaternion currentRotation { get; set; }
    [SerializedReference] public PersonBehaviour currentBehaviour { get; set; }
    public LongTermPlan longTermPlan { get; private set; }
    public Seat SittingOn { get; private set; }
    public ExperienceLog experienceLog { get; private set; }
    public List<Thought> thoughts { get; private set; }
    public Hand leftHand { get; private set; }
    public Hand rightHand { get; private set; }

    /// <summary>
    /// At most one wearable per body location; equipItem replaces the one already there.
    /// </summary>
    protected Dictionary<WearableProduct.BodyLocation, WearableProduct> equippedItems = new Dictionary<WearableProduct.BodyLocation, WearableProduct>();
    protected GameObject hairstyleInstance;
    protected int tickCount;
    /// <summary>
    /// Time accumulated since the previous tick; tick scales every need change by it.
    /// </summary>
    protected float deltaTime;

    /// <summary>
    /// Maps a key to the park time at which its cooldown ends.
    /// </summary>
    private readonly Dictionary<object, int> cooldowns = new Dictionary<object, int>();
    private float timeSinceLastTick;
    private HeadLook headLook;
    /// <summary>
    /// While set, tick leaves the mouth as lockMouthTo set it.
    /// </summary>
    private bool mouthLocked;

    public event OnNewThoughtHandler OnNewThought;
    public event OnInventoryChangedHandler OnAddToInventory;
    public event OnInventoryChangedHandler OnRemoveFromInventory;
    public event OnPersonChangedHandler OnMoneyChanged;
    public event OnPersonChangedHandler OnIsFavoriteChanged;
    public event OnPersonChangedHandler OnNameChanged;

    public float Happiness { get { return happiness; } set { happiness = Mathf.Clamp01(value); } }
    public float Hunger { get { return hunger; } set { hunger = Mathf.Clamp01(value); } }
    public float Thirst { get { return thirst; } set { thirst = Mathf.Clamp01(value); } }
    public float Tiredness { get { return tiredness; } set { tiredness = Mathf.Clamp01(value); } }
    public float ToiletUrgency { get { return toiletUrgency; } set { toiletUrgency = Mathf.Clamp01(value); } }
    public float Nausea { get { return nausea; } set { nausea = Mathf.Clamp01(value); } }
    public float SugarBoost { get { return sugarBoost; } set { sugarBoost = Mathf.Clamp01(value); } }

    /// <summary>
    /// Not clamped; the event fires on every write, even when the value is unchanged.
    /// </summary>
    public float Money
    {
        get { return money; }
        set
        {
            money = value;
            if (OnMoneyChanged != null)
                OnMoneyChanged(this);
        }
    }

    /// <summary>
    /// The right hand is checked first, so a consumable there wins over one in the left hand.
    /// </summary>
    public ConsumableProduct ConsumedItem
    {
        get
        {
            ConsumableProduct item = rightHand != null ? rightHand.ItemInHand as ConsumableProduct : null;
            return item ?? (leftHand != null ? leftHand.ItemInHand as ConsumableProduct : null);
        }
    }

    public bool IsConsuming { get { return ConsumedItem != null; } }

    /// <summary>
    /// Setting the position also runs onMoved, which updates the current block and bin.
    /// </summary>
    public Vector3 currentPosition
    {
        get { return transform.position; }
        set
        {
            transform.position = value;
            onMoved();
        }
    }

    public Vector3 walkingDirection
    {
        get
        {
            Vector3 flat = velocity;
            flat.y = 0f;
            // A horizontal speed of 0.01 or less, where squared length is at most 0.0001, falls
            // back to the transform's forward.
            return flat.sqrMagnitude > 0.0001f ? flat.normalized : transform.forward;
        }
    }

    /// <summary>
    /// Without a body renderer the person counts as visible and so ticks at the fast rate.
    /// </summary>
    public bool isVisible { get { return bodyRenderer == null || bodyRenderer.isVisible; } }

    protected override void Awake()
    {
        base.Awake();
        animator = GetComponentInChildren<Animator>();
        if (animator != null)
            animationLayerIndexBase = animator.GetLayerIndex("Base Layer");
        leftHand = new Hand(leftHandTransform, this, animationParamIsCarryingItemInLeftHand, animationParamIsCarryingToolInLeftHand);
        rightHand = new Hand(rightHandTransform, this, animationParamIsCarryingItemInRightHand, animationParamIsCarryingToolInRightHand);
        thoughts = new List<Thought>();
        experienceLog = new ExperienceLog(this);
        decisionFrameOffset = Random.Range(0, 1000);
        currentRotation = transform.rotation;
    }

    public override void Initialize()
    {
        base.Initialize();
        if (!isDeserialized)
        {
            // Random.Range's upper bound is exclusive, so the seed is 1 or more and never reads as
            // unset again.
            if (seed == 0)
                seed = Random.Range(1, int.MaxValue);
            // Only new persons roll traits; loaded ones keep their serialized values.
            generateCharacter();
        }
        // The stitched body is rebuilt on both paths, from the seed.
        buildBody();
        // Each loaded item is taken out and added again through addToInventory, so it is parented,
        // equipped, put in hand or hidden; ToArray lets the loop change the list.
        if (isDeserialized) // a loaded person holds his items again as addToInventory gave them, the kept ones inactive before their Start runs
            foreach (Item item in inventory.ToArray())
            {
                inventory.Remove(item);
                addToInventory(item);
            }
    }

    public override void Start()
    {
        base.Start();
        gameController.park.addPerson(this);
        setupRequiredBehaviours();
        // A loaded person resumes the serialized behaviour; a new one starts roaming.
        PersonBehaviour startBehaviour = currentBehaviour ?? getBehaviour<RoamingBehaviour>();
        // Cleared so changeBehaviour finds no old behaviour and doesn't call
        // onChangeAwayFromThisBehaviour on the one being entered.
        currentBehaviour = null;
        changeBehaviour(startBehaviour, isDeserialized);
        // Sets the current block and bin for the starting position.
        onMoved();
    }

    // Rolls the character traits from the seed, so returning guests come back as the same person.
    private void generateCharacter()
    {
        // Every trait is drawn from one sequence in a fixed order, so reordering or adding a draw
        // changes all later traits for existing seeds.
        System.Random random = new System.Random(seed);
        UniquePerson unique = uniqueID >= 0 ? ScriptableSingleton<UniquePersonManager>.Instance.getUniquePerson(uniqueID) : null;
        gender = random.Next(0, 2) == 0 ? Gender.MALE : Gender.FEMALE;
        Patience = (float)random.NextDouble();
        Grumpiness = (float)random.NextDouble();
        Tidiness = (float)random.NextDouble();
        Generosity = (float)random.NextDouble();
        NauseaTolerance = (float)random.NextDouble();
        Money = Mathf.Lerp(Global.PERSON_SPAWN_MONEY_MIN, Global.PERSON_SPAWN_MONEY_MAX, (float)random.NextDouble());
        // The mean's position in its range comes from a normal draw around 0.5, clamped to 0..1.
        float mean = Mathf.Lerp(Global.PERSON_RIDE_INTENSITY_MEAN_MIN, Global.PERSON_RIDE_INTENSITY_MEAN_MAX, gaussian(random, 0.5f, Global.PERSON_RIDE_INTENSITY_STD_DEV));
        float width = Mathf.Lerp(Global.PERSON_RIDE_INTENSITY_BRACKET_MIN_WIDTH, Global.PERSON_RIDE_INTENSITY_BRACKET_MAX_WIDTH, (float)random.NextDouble());
        // With mean 0.5 and width 0.4 the bracket is 0.3 to 0.7; both ends are clamped to 0..1.
        MinIntensity = Mathf.Clamp01(mean - width / 2f);
        MaxIntensity = Mathf.Clamp01(mean + width / 2f);
        Hunger = (float)random.NextDouble() * 0.5f;
        Thirst = (float)random.NextDouble() * 0.5f;
        ToiletUrgency = (float)random.NextDouble() * 0.3f;
        Happiness = Mathf.Lerp(0.4f, 0.7f, (float)random.NextDouble());
        // Overrides come after all rolls, so every draw is still consumed and the sequence stays
        // the same.
        if (unique != null)
        {
            if (unique.useGender) gender = unique.gender;
            if (unique.useNauseaTolerance) NauseaTolerance = unique.nauseaTolerance;
            if (unique.useMoney) Money = unique.money;
            if (unique.usePatience) Patience = unique.patience;
            if (unique.useGrumpiness) Grumpiness = unique.grumpiness;
            if (unique.useTidiness) Tidiness = unique.tidiness;
            if (unique.useGenerosity) Generosity = unique.generosity;
            if (unique.useIntensity)
            {
                MinIntensity = unique.minIntensity;
                MaxIntensity = unique.maxIntensity;
            }
            if (unique.hasName())
            {
                forename = unique.forename;
                surname = unique.surname;
                nickname = unique.nickname;
            }
        }
        // Names are drawn only when no forename, surname or nickname is set.
        if (!hasName())
        {
            AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
            NameList forenames = gender == Gender.FEMALE ? assets.forenamesFemale : assets.forenamesMale;
            if (forenames != null) forename = forenames.getRandom();
            if (assets.surnames != null) surname = assets.surnames.getRandom();
        }
    }

    private static float gaussian(System.Random random, float mean, float stdDev)
    {
        // Box-Muller transform; 1 minus NextDouble lies in (0, 1], so the logarithm never gets 0.
        double u1 = 1.0 - random.NextDouble();
        double u2 = random.NextDouble();
        return Mathf.Clamp01(mean + stdDev * (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2)));
    }

    // Stitches head, torso and legs from the body parts container into one mesh and picks hair and voice.
    private void buildBody()
    {
        // A second Random with the same seed, so body choices repeat for the same seed whatever
        // generateCharacter draws.
        System.Random random = new System.Random(seed);
        UniquePerson unique = uniqueID >= 0 ? ScriptableSingleton<UniquePersonManager>.Instance.getUniquePerson(uniqueID) : null;
        if (unique != null && unique.voiceContainer != null)
            voiceContainer = unique.voiceContainer;
        BodyPartsContainer bodyParts = getBodyPartsContainer();
        if (bodyParts == null)
            return;
        // Head, torso and legs indices are drawn in that order from counts of at least 1.
        PersonStitcher.stitch(gameObject, bodyParts, random.Next(0, Math.Max(1, bodyParts.getHeadsCount())),
            random.Next(0, Math.Max(1, bodyParts.getTorsosCount())), random.Next(0, Math.Max(1, bodyParts.getLegsCount())));
        if (bodyRenderer == null)
            bodyRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // The hairstyle draw comes after the three body draws and only when there is a head and
        // hairstyles exist.
        if (head != null && bodyParts.getHairstylesCount() > 0)
        {
            hairstyleInstance = Instantiate(bodyParts.getHairstyle(random.Next(0, bodyParts.getHairstylesCount())));
            hairstyleInstance.transform.parent = head;
            hairstyleInstance.transform.localPosition = Vector3.zero;
            hairstyleInstance.transform.localRotation = Quaternion.identity;
        }
    }

    protected abstract BodyPartsContainer getBodyPartsContainer();

    protected virtual void setupRequiredBehaviours()
    {
    }

    /// <summary>
    /// Names of the head and hand transforms that are assigned; subclasses may extend the list.
    /// </summary>
    protected virtual List<string> getExposedTransforms()
    {
        List<string> list = new List<string>();
        if (head != null) list.Add(head.name);
        if (leftHandTransform != null) list.Add(leftHandTransform.name);
        if (rightHandTransform != null) list.Add(rightHandTransform.name);
        return list;
    }

    /// <summary>
    /// Undoes what the person registered: behaviour, seat, block count, bin, head look, carried
    /// items and the park's list.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        if (currentBehaviour != null)
            currentBehaviour.onChangeAwayFromThisBehaviour();
        if (SittingOn != null)
            SittingOn.beFreed();
        if (currentBlock != null)
            currentBlock.PeopleOnBlock--;
        if (bin != null)
            bin.Remove(this);
        stopHeadLook();
        // Loops over a copy, so changes to the inventory while items are killed don't break the
        // loop.
        foreach (Item item in inventory.ToArray())
            item.Kill();
        // Both are checked before the park's list is updated.
        if (gameController != null && gameController.park != null)
            gameController.park.removePerson(this);
    }

    public void die(DeathReason reason)
    {
        string text = reason == DeathReason.DROWNED ? I18N.GetString("{0} drowned!", getName())
            : I18N.GetString("{0} died in a coaster crash!", getName());
        // The death is announced only when a notification bar exists; the person is killed either
        // way.
        if (Parkitect.UI.NotificationBar.Instance != null)
            Parkitect.UI.NotificationBar.Instance.addNotification(new Notification(text, Notification.Type.DEFAULT, transform.position));
        Kill();
    }

    // Behaviours

    public T getBehaviour<T>() where T : PersonBehaviour
    {
        // Each behaviour type is one component on the person, added the first time it is asked
        // for.
        T behaviour = GetComponent<T>();
        if (behaviour == null)
            behaviour = gameObject.AddComponent<T>();
        return behaviour;
    }

    public virtual void changeBehaviour(PersonBehaviour newBehaviour)
    {
        changeBehaviour(newBehaviour, false);
    }

    private void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized)
    {
        PersonBehaviour oldBehaviour = currentBehaviour;
        if (oldBehaviour != null)
            oldBehaviour.onChangeAwayFromThisBehaviour();
        // Set before onChangeToThisBehaviour, so the new behaviour already sees itself as current;
        // the plan is told only afterwards.
        currentBehaviour = newBehaviour;
        newBehaviour.onChangeToThisBehaviour(oldBehaviour, isDeserialized);
        if (longTermPlan != null)
            longTermPlan.onBehaviourChange(oldBehaviour, newBehaviour);
    }

    public T instantlyChangeBehaviour<T>() where T : PersonBehaviour
    {
        T behaviour = getBehaviour<T>();
        changeBehaviour(behaviour);
        return behaviour;
    }

    public PersonStatus getStatus()
    {
        return currentBehaviour != null ? currentBehaviour.getStatus() : new PersonStatus(string.Empty);
    }

    /// <summary>
    /// Behaviours are asked in GetComponents order; the first listener that enforces the trigger
    /// handles the block and the rest are skipped.
    /// </summary>
    public void triggerOnReachedNewBlockListeners()
    {
        foreach (PersonBehaviour behaviour in GetComponents<PersonBehaviour>())
        {
            OnReachNewBlockListener listener = behaviour as OnReachNewBlockListener;
            if (listener != null && listener.enforceTriggerOnReachNewBlock(this))
            {
                listener.onReachNewBlock(this);
                return;
            }
        }
    }

    // Long term plans

    public void startLongTermPlan(LongTermPlan plan)
    {
        // a person who can despawn has left the park and is gone once the plan to leave ends on a spawn
        bool leftAtSpawn = plan == null && longTermPlan is LeaveParkPlan && canDespawn() && currentBlock != null
            && gameController.park.spawns.Exists(spawn => spawn.intPosition == currentBlock.intPosition);
        // Replaced after leftAtSpawn is computed, since that check needs the old plan.
        longTermPlan = plan;
        if (plan != null)
            plan.Initialize();
        // The spawn match compares integer block positions exactly.
        if (leftAtSpawn)
        {
            onLeavePark();
            Kill();
        }
    }

    public virtual void triggerLongTermPlan()
    {
        // A plan is given up above 0.75 tiredness only when it allows it.
        if (longTermPlan != null && Tiredness > tirednessThresholdIsTooTiredForLongTermPlans && longTermPlan.canBeAbandoned())
            longTermPlan.abandonDueToTiredness();
    }

    protected void startLeaveParkPlan()
    {
        List<Spawn> spawns = gameController.park.spawns;
        // Without spawns no leave plan is started.
        if (spawns.Count == 0)
            return;
        Spawn nearest = spawns[0];
        foreach (Spawn spawn in spawns)
        {
            // Compares squared distances; on a tie the earlier spawn in the list stays chosen.
            if ((spawn.transform.position - transform.position).sqrMagnitude < (nearest.transform.position - transform.position).sqrMagnitude)
                nearest = spawn;
        }
        startLongTermPlan(new LeaveParkPlan(this, nearest.transform.position));
    }

    // A plan that can't be abandoned (leaving the park) keeps the person busy.
    protected bool isBusy()
    {
        return longTermPlan != null && !longTermPlan.canBeAbandoned();
    }

    public virtual bool canLeavePark()
    {
        return false;
    }

    public virtual bool canDespawn()
    {
        return false;
    }

    public virtual void onLeavePark()
    {
    }

    public int getTimeSpentInPark()
    {
        // parkEnterTime 0 means not yet entered, giving 0.
        return parkEnterTime > 0 ? ParkInfo.ParkTime - parkEnterTime : 0;
    }

    public void onNewExperience(Experience experience)
    {
        if (longTermPlan != null)
            longTermPlan.onNewExperience(experience);
    }

    // Ticking

    public void triggerTick()
    {
        // Items that tick while idle run every frame, before the tick interval is checked.
        foreach (Item item in inventory.ToArray())
        {
            ITickedWhileIdleItem ticked = item as ITickedWhileIdleItem;
            if (ticked != null)
                ticked.tick(this);
        }
        timeSinceLastTick += Time.deltaTime;
        // Picks the interval: 0.1 s when visible, otherwise the behaviour's own delta or 0.5 s.
        float tickDelta = isVisible ? tickDeltaTimeVisible : (currentBehaviour != null ? currentBehaviour.getTickDelta() : tickDeltaTimeInvisible);
        if (timeSinceLastTick < tickDelta)
            return;
        // The whole accumulated time is handed to tick, so a late tick applies a larger change.
        deltaTime = timeSinceLastTick;
        timeSinceLastTick = 0f;
        tickCount++;
        tick();
    }

    protected virtual void tick()
    {
        ParkSettings settings = gameController.park.settings;
        // With both multipliers at their middle (global 1, setting 0.5 giving Lerp 1), hunger
        // rises from 0 to 1 in 1200 s; thirst below takes 900 s.
        Hunger += deltaTime / 1200f * Global.PERSON_HUNGER_MULTIPLICATOR * Mathf.Lerp(0f, 2f, settings.hungerMultiplicator);
        Thirst += deltaTime / 900f * Global.PERSON_THIRST_MULTIPLICATOR * Mathf.Lerp(0f, 2f, settings.thirstMultiplicator);
        // Toilet urgency ignores the park settings and fills in 2400 s.
        ToiletUrgency += deltaTime / 2400f;
        // Nausea falls to 0 in 300 s at tolerance 0.5, faster with higher tolerance (factor 0.5 to
        // 1.5).
        Nausea -= deltaTime / 300f * Global.PERSON_NAUSEA_MULTIPLICATOR * Mathf.Lerp(0.5f, 1.5f, NauseaTolerance);
        SugarBoost -= deltaTime / 120f;
        // Counts needs past their thresholds, from 0 to 5.
        int unmetNeeds = (Hunger > 0.75f ? 1 : 0) + (Thirst > 0.75f ? 1 : 0) + (Tiredness > tirednessThresholdIsTired ? 1 : 0)
            + (ToiletUrgency > 0.75f ? 1 : 0) + (Nausea > nauseaThresholdIsSick ? 1 : 0);
        // Two unmet needs over a 0.1 s tick at grumpiness 0.5 and neutral multipliers lower
        // happiness by 0.01 × 0.1 × 2 = 0.002.
        if (unmetNeeds > 0)
            Happiness += deltaTime * happinessChangePerSec * unmetNeeds * Mathf.Lerp(0.5f, 1.5f, Grumpiness)
                * Global.PERSON_HAPPINESS_MULTIPLICATOR * Mathf.Lerp(0f, 2f, settings.happinessMultiplicator);
        ConsumableProduct consumed = ConsumedItem;
        if (consumed != null)
            consumed.tick(this, deltaTime);
        if (!mouthLocked)
            updateMouth();
        // The behaviour ticks last, after needs and the mouth have been updated.
        if (currentBehaviour != null)
            currentBehaviour.tick(deltaTime);
    }

    // Movement

    public virtual void onMoved()
    {
        Park park = gameController.park;
        Block block = park.blockData.getBlockForPerson(transform.position);
        // The park's bin is updated on the first call and whenever the integer x or z cell
        // changes.
        if (bin == null || Mathf.FloorToInt(transform.position.x) != lastBinX || Mathf.FloorToInt(transform.position.z) != lastBinZ)
        {
            lastBinX = Mathf.FloorToInt(transform.position.x);
            lastBinZ = Mathf.FloorToInt(transform.position.z);
            park.updatePersonBin(this);
        }
        // Staying on the same block leaves counts and listeners untouched.
        if (block == currentBlock)
            return;
        // previousBlock is only set when leaving a real block.
        if (currentBlock != null)
        {
            currentBlock.PeopleOnBlock--;
            previousBlock = currentBlock;
        }
        currentBlock = block;
        // Arriving on no block decrements the old count but runs no arrival logic.
        if (block != null)
        {
            block.PeopleOnBlock++;
            onReachedNewBlock();
        }
    }

    /// <summary>
    /// Integer x and z cell last used for the bin.
    /// </summary>
    private int lastBinX = -1, lastBinZ = -1;

    // A person free to be interrupted (roaming) lets the behaviours listening for new blocks take over (sweep, queue, shop...).
    protected virtual void onReachedNewBlock()
    {
        if (currentBehaviour == null)
            return;
        currentBehaviour.onReachedNewBlock();
        // Listeners can only take over from a behaviour that allows being interrupted.
        if (currentBehaviour.canBeInterrupted())
            triggerOnReachedNewBlockListeners();
    }

    public void setPosition(Vector3 position)
    {
        currentPosition = position;
    }

    public void setRotation(Quaternion rotation)
    {
        currentRotation = rotation;
        transform.rotation = rotation;
    }

    // Turns the body towards currentRotation at a limited speed, so rotations set between ticks look smooth.
    public void interpolateMovement()
    {
        // Turns at most 540 degrees per second, using the longer of the tick and frame time; a 0.5
        // s tick allows 270 degrees.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, currentRotation, 540f * Mathf.Max(deltaTime, Time.deltaTime));
    }

    public void lerpRotation()
    {
        // At a 0.1 s tick the factor is 1, so the rotation is reached in one call.
        transform.rotation = Quaternion.Slerp(transform.rotation, currentRotation, Mathf.Clamp01(deltaTime * 10f));
    }

    public float getWalkingSpeed()
    {
        // At tiredness 0.5 and full sugar boost: 1 × 0.8 × 1.5 = 1.2.
        float speed = walkingSpeed * Mathf.Lerp(1f, 0.6f, Tiredness) * (1f + SugarBoost * 0.5f);
        // The behaviour's minimum is applied before the global speed multiplier.
        if (currentBehaviour != null)
            speed = Mathf.Max(speed, currentBehaviour.getMinWalkingSpeed());
        return speed * Global.PERSON_SPEED_MULTIPLICATOR;
    }

    public void setAnimationSpeedFromWalkingSpeed(float speed)
    {
        if (animator != null)
            animator.SetFloat(animationParamWalkingSpeed, speed);
    }

    // a guest walking (1 unit/s) through the 600 s a visit lasts without spending (Guest.wantsToLeavePark) ends it tired;
    // sooner or later as the park's guest settings and the debug menu scale tiredness, as hunger and thirst in tick
    public virtual int getUnitsToWalkUntilTired()
    {
        float multiplicator = Global.PERSON_TIREDNESS_MULTIPLICATOR * Mathf.Lerp(0f, 2f, gameController.park.settings.tirednessMultiplicator);
        // A multiplier of 0 means the person never tires from walking; at setting 1 and global 1
        // the limit is 600 / 2 = 300 units.
        return multiplicator > 0f ? Mathf.RoundToInt(600f / multiplicator) : int.MaxValue;
    }

    public virtual bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        // A missing block can't be wandered onto.
        return toBlock != null && toBlock.canBeWanderedOn(fromBlock, this);
    }

    public virtual bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        return false;
    }

    // Moves a person who lost their place (seat gone, block removed) onto the nearest path, or back to a spawn.
    public void teleportToValidPosition()
    {
        Park park = gameController.park;
        Vector3 position = transform.position;
        // Checks squares of growing radius up to 7 around the person, each x, then z, then heights
        // 2 below to 2 above; the first wanderable Path in that order wins.
        for (int radius = 0; radius < 8; radius++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                for (int z = -radius; z <= radius; z++)
                {
                    for (int y = -2; y <= 2; y++)
                    {
                        Block block = park.blockData.getBlock(position + new Vector3(x, y, z));
                        if (block is Path && canWanderOnto(null, block))
                        {
                            transform.parent = park.transform;
                            setPosition(block.centerPosition);
                            instantlyChangeBehaviour<RoamingBehaviour>();
                            return;
                        }
                    }
                }
            }
        }
        // With no path found the person goes to the first spawn, or stays put if there is none,
        // and roams either way.
        if (park.spawns.Count > 0)
        {
            transform.parent = park.transform;
            setPosition(park.spawns[0].transform.position);
        }
        instantlyChangeBehaviour<RoamingBehaviour>();
    }

    // Seats

    public void sitDownOn(Seat seat)
    {
        SittingOn = seat;
        velocity = Vector3.zero;
        // Parented to the seat with zero offset and rotation, so the person moves with the seat.
        transform.parent = seat.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        setSittingTypeFromSeat(seat);
    }

    public void setSittingTypeFromSeat(Seat seat)
    {
        if (animator == null)
            return;
        animator.SetBool(animationParamIsSitting, true);
        animator.SetInteger(animationParamSittingType, (int)seat.sittingType);
    }

    public void standUp()
    {
        SittingOn = null;
        // Parented back to the park, undoing the seat parenting.
        transform.parent = gameController.park.transform;
        if (animator != null)
            animator.SetBool(animationParamIsSitting, false);
    }

    /// <summary>
    /// With a plan whose next expected experience is leaving an attraction, only that station is
    /// the one to leave at; in every other case the person leaves.
    /// </summary>
    public bool shouldLeaveTrackedRide(StationController stationController)
    {
        if (longTermPlan != null)
        {
            ExpectedExperience? next = longTermPlan.getNextExpectedExperience();
            LeftAttractionExperience leftAttraction = next.HasValue ? next.Value.experience as LeftAttractionExperience : null;
            if (leftAttraction != null)
                return leftAttraction.stationController == stationController;
        }
        return true;
    }

    // Face and head

    public void startHeadLook()
    {
        // Only one HeadLook is added, and only when the global setting allows it and a head
        // exists.
        if (Global.PERSON_HEADLOOK_ENABLED && headLook == null && head != null)
            headLook = head.gameObject.AddComponent<HeadLook>();
    }

    public void stopHeadLook()
    {
        if (headLook != null)
        {
            headLook.Kill();
            headLook = null;
        }
    }

    public void lockMouthTo(PeopleFaceMaterialManager.MouthType mouthType)
    {
        mouthLocked = true;
        setMouth(mouthType);
    }

    public void unlockMouth()
    {
        mouthLocked = false;
        // Unlocking recomputes the mouth at once instead of waiting for the next tick.
        updateMouth();
    }

    private void updateMouth()
    {
        PeopleFaceMaterialManager.MouthType mouth = PeopleFaceMaterialManager.MouthType.NEUTRAL;
        // Nausea is checked before happiness; nausea 0.55 with happiness 0.9 shows the sick mouth.
        if (Nausea > nauseaThresholdIsSick) mouth = PeopleFaceMaterialManager.MouthType.VERY_SICK;
        else if (Nausea > 0.5f) mouth = PeopleFaceMaterialManager.MouthType.SICK;
        else if (Happiness < happinessThresholdIsAngry) mouth = PeopleFaceMaterialManager.MouthType.ANGRY;
        else if (Happiness < 0.35f) mouth = PeopleFaceMaterialManager.MouthType.SAD;
        else if (Happiness > 0.85f) mouth = PeopleFaceMaterialManager.MouthType.VERY_HAPPY;
        else if (Happiness > 0.6f) mouth = PeopleFaceMaterialManager.MouthType.HAPPY;
        setMouth(mouth);
    }

    private void setMouth(PeopleFaceMaterialManager.MouthType mouthType)
    {
        Material[] materials = ScriptableSingleton<PeopleFaceMaterialManager>.Instance.mouthMaterials;
        // The enum value indexes the material array; a missing renderer, array or index leaves the
        // mouth unchanged.
        if (mouthRenderer != null && materials != null && (int)mouthType < materials.Length)
            mouthRenderer.sharedMaterial = materials[(int)mouthType];
    }

    // Thoughts

    public void think(Thought thought)
    {
        thought.setLocation(transform.position);
        thoughts.Add(thought);
        // Only one thought is removed per call, keeping the list at 30.
        if (thoughts.Count > maxThoughts)
            thoughts.RemoveAt(0);
        // Only happy, sad and angry emotions are counted.
        if (thought.emotion == Thought.Emotion.HAPPY)
            positiveThoughtsCount++;
        else if (thought.emotion == Thought.Emotion.SAD || thought.emotion == Thought.Emotion.ANGRY)
            negativeThoughtsCount++;
        if (OnNewThought != null)
            OnNewThought(this, thought);
    }

    public void thinkSpecialThought()
    {
        if (uniqueID < 0)
            return;
        UniquePerson unique = ScriptableSingleton<UniquePersonManager>.Instance.getUniquePerson(uniqueID);
        if (unique == null || unique.specialThoughts == null || unique.specialThoughts.Length == 0)
            return;
        UniquePerson.SpecialThoughtEntry entry = unique.specialThoughts[Random.Range(0, unique.specialThoughts.Length)];
        think(new Thought(entry.text, entry.emotion));
    }

    public bool hasCooldownOn(object key)
    {
        int until;
        // A cooldown set at park time 100 for 30 s ends at 130: active at 129, over at 130; a null
        // key has none.
        return key != null && cooldowns.TryGetValue(key, out until) && ParkInfo.ParkTime < until;
    }

    public void setCooldownOn(object key, int seconds)
    {
        if (key != null)
            cooldowns[key] = ParkInfo.ParkTime + seconds;
    }

    // Money and prices

    public virtual void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        // Deducts the cost from this person and records the same amount in the park's
        // transactions.
        Money -= cost;
        gameController.park.parkInfo.moneyTransaction(cost, transaction);
    }

    public virtual float calculateNeedForMoreMoney()
    {
        return 0f;
    }

    protected float getMoneyLimit()
    {
        // Generosity 0 to 1 scales the limit from 0.75 to 1.25 times the global amount.
        return Global.PERSON_MAX_MONEY_SPENT_AMOUNT * getGenerosityMultiplicator();
    }

    // 0 = ridiculously overpriced, 0.5 = just right, 1 = a steal.
    public float calculatePriceStatisfaction(float price, float worth)
    {
        // A free item is fully satisfying; a priced item worth nothing gives no satisfaction.
        if (price <= 0f)
            return 1f;
        if (worth <= 0f)
            return 0f;
        float ratio = price / worth;
        // Price 10 for worth 10 gives 0.5, price 15 gives 0.25, price 30 gives -0.5; cheaper than
        // worth rises above 0.5.
        float satisfaction = ratio <= 1f ? 0.5f + (1f - ratio) : 0.5f - (ratio - 1f) * 0.5f;
        // Grumpiness 1 subtracts 0.05 and grumpiness 0 adds 0.05, before clamping to 0..1.
        return Mathf.Clamp01(satisfaction - (Grumpiness - 0.5f) * 0.1f);
    }

    public float ratePriceStatisfaction(float price, float worth)
    {
        float satisfaction = calculatePriceStatisfaction(price, worth);
        // Unlike calculatePriceStatisfaction, this call records the result in the running sum and
        // count.
        priceSatisfactionSum += satisfaction;
        priceSatisfactionCount++;
        return satisfaction;
    }

    public float getGenerosityMultiplicator()
    {
        return Mathf.Lerp(0.75f, 1.25f, Generosity);
    }

    public float getPatienceMultiplicator()
    {
        return Mathf.Lerp(0.5f, 1.5f, Patience);
    }

    public float getGenerosity()
    {
        return Generosity;
    }

    public float getMinIntensity()
    {
        return MinIntensity;
    }

    public float getMaxIntensity()
    {
        return MaxIntensity;
    }

    // A ride that was liked makes the person a bit more adventurous, up to the widest bracket.
    public void widenIntensityBracket(float rating)
    {
        // Ratings of 0.5 or less don't widen it, nor does a bracket already at the maximum width.
        if (rating <= 0.5f || MaxIntensity - MinIntensity >= Global.PERSON_RIDE_INTENSITY_BRACKET_MAX_WIDTH)
            return;
        // A rating of 0.75 gives half the maximum increase, split equally between both ends.
        float increase = Global.PERSON_RIDE_INTENSITY_BRACKET_MAX_INCREASE * (rating - 0.5f) * 2f;
        MinIntensity = Mathf.Clamp01(MinIntensity - increase / 2f);
        MaxIntensity = Mathf.Clamp01(MaxIntensity + increase / 2f);
    }

    public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
    {
        previousVisitsCount = 0;
        lastVisitTime = 0;
        // Counts every entry into any station of the attraction; lastVisitTime ends up as the
        // timestamp of the last matching experience in log order.
        foreach (Experience experience in experienceLog.getExperiences())
        {
            EnteredAttractionExperience entered = experience as EnteredAttractionExperience;
            if (entered != null && entered.stationController != null && entered.stationController.getAttraction() == attraction)
            {
                previousVisitsCount++;
                lastVisitTime = entered.timeStamp;
            }
        }
    }

    // Pathfinding agent

    public virtual bool isEmployee()
    {
        return false;
    }

    public virtual bool canUseForPathfinding(Attraction attraction)
    {
        // The cooldown is keyed by the attraction object itself.
        return attraction.entranceFee <= Money && !hasCooldownOn(attraction);
    }

    public virtual float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        // Steps the person should avoid cost ten times as much, so the search takes them only when
        // much shorter.
        return shouldAvoidSteppingOnto(fromBlock, toBlock) ? 10f : 1f;
    }

    // Inventory

    public virtual void addToInventory(Item item)
    {
        // An item already held is ignored.
        if (inventory.Contains(item))
            return;
        inventory.Add(item);
        item.transform.parent = transform;
        item.onPickup();
        WearableProduct wearable = item as WearableProduct;
        // Wearables other than the back slot are equipped; carried items go into their hand if it
        // is free; other non-wearables are hidden; back-slot wearables are neither equipped nor
        // hidden.
        if (wearable != null && wearable.bodyLocation != WearableProduct.BodyLocation.BACK)
            equipItem(wearable);
        else if (item is CarriedItem && !getHandForSide(item.handSide).IsCarryingItemInHand)
            getHandForSide(item.handSide).ItemInHand = item;
        else if (!(wearable != null))
            item.gameObject.SetActive(false); // held out of sight: an item's Start (trash falling to the path) waits until it is dropped and shown
        if (OnAddToInventory != null)
            OnAddToInventory(this, item);
    }

    public bool removeFromInventory(Item item, bool drop = false)
    {
        // Returns false without other changes for an item that isn't held.
        if (!inventory.Remove(item))
            return false;
        // Detached from a hand without hiding, since a dropped item is shown again below.
        if (leftHand.ItemInHand == item)
            leftHand.detachItemWithoutHiding();
        if (rightHand.ItemInHand == item)
            rightHand.detachItemWithoutHiding();
        // Stops after the first match, leaving the dictionary unchanged while it is iterated.
        foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> pair in equippedItems)
        {
            if (pair.Value == item)
            {
                unequipItem(pair.Key);
                break;
            }
        }
        if (drop)
        {
            item.transform.parent = gameController.park.transform;
            // Dropped half a unit above the person's position and parented to the park.
            item.transform.position = transform.position + Vector3.up * 0.5f;
            item.show();
            item.onDrop();
        }
        if (OnRemoveFromInventory != null)
            OnRemoveFromInventory(this, item);
        return true;
    }

    public bool isInInventory(Item item)
    {
        return inventory.Contains(item);
    }

    public bool isInInventory<T>() where T : Item
    {
        return getFromInventoryFirst<T>() != null;
    }

    public List<T> getFromInventory<T>() where T : Item
    {
        List<T> items = new List<T>();
        foreach (Item item in inventory)
        {
            if (item is T)
                items.Add((T)item);
        }
        return items;
    }

    public T getFromInventoryFirst<T>() where T : Item
    {
        foreach (Item item in inventory)
        {
            if (item is T)
                return (T)item;
        }
        return null;
    }

    // any trash: it goes into a bin the person passes (ThrowAwayTrashBehaviour), or on the path once carried too long
    public virtual bool doesCarryTrash()
    {
        return isInInventory<Trash>();
    }

    protected void equipItem(WearableProduct item)
    {
        // Any wearable already at that location is hidden and unequipped but stays in the
        // inventory.
        unequipItem(item.bodyLocation);
        equippedItems.Add(item.bodyLocation, item);
        item.show();
        // Head and face items follow the head; all others are parented to the person.
        Transform parent = item.bodyLocation == WearableProduct.BodyLocation.HEAD || item.bodyLocation == WearableProduct.BodyLocation.FACE ? head : transform;
        item.transform.parent = parent;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.identity;
        // A head item hides the hair unless it allows the hair to show.
        if (item.bodyLocation == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
            hairstyleInstance.SetActive(item.dontHideHair);
    }

    protected void unequipItem(WearableProduct.BodyLocation bodyLocation)
    {
        WearableProduct item;
        if (!equippedItems.TryGetValue(bodyLocation, out item))
            return;
        equippedItems.Remove(bodyLocation);
        if (item != null)
            item.hide();
        // Removing a head item shows the hair again.
        if (bodyLocation == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
            hairstyleInstance.SetActive(true);
    }

    public Hand getHandForSide(Hand.Side side)
    {
        return side == Hand.Side.LEFT ? leftHand : rightHand;
    }

    public void PutItemInHand(GameObject prefab)
    {
        // A hand-only item that isn't saved and isn't added to the inventory.
        Item item = Instantiate(prefab).GetComponent<Item>();
        item.dontSerialize = true;
        item.Initialize();
        Hand hand = getHandForSide(item.handSide);
        // A previous hand-only item is killed; an inventory item in that hand is only replaced in
        // the hand.
        if (hand.ItemInHand != null && !inventory.Contains(hand.ItemInHand))
            hand.ItemInHand.Kill();
        hand.ItemInHand = item;
    }

    public virtual void onChangeCarriedItem(Hand hand)
    {
        Item item = hand.ItemInHand;
        if (item != null)
        {
            item.show();
            item.positionToHandle(hand.transform);
            item.onPutInHand(hand);
        }
        if (animator != null)
        {
            animator.SetBool(hand.animationParamIsCarryingItem, hand.IsCarryingItemInHand);
            // The tool flag is set only when the hand's item is a ToolItem.
            animator.SetBool(hand.animationParamIsCarryingTool, item is ToolItem);
        }
    }

    // Names

    public bool hasName()
    {
        return !string.IsNullOrEmpty(forename) || !string.IsNullOrEmpty(surname) || !string.IsNullOrEmpty(nickname);
    }

    public bool hasName(string forename, string surname)
    {
        return this.forename == forename && this.surname == surname;
    }

    public override string getName()
    {
        if (!hasName())
            return base.getName();
        // Nickname is left out; trimming removes the space when one part is empty.
        return (forename + " " + surname).Trim();
    }

    public string getNameForUI()
    {
        if (string.IsNullOrEmpty(nickname))
            return getName();
        // With forename A, nickname B and surname C the result is A "B" C.
        return (forename + " \"" + nickname + "\" " + surname).Trim();
    }

    public virtual string getJobAndName()
    {
        return getName();
    }

    public void setName(string forename, string nickname, string surname)
    {
        this.forename = forename;
        this.nickname = nickname;
        this.surname = surname;
        // The event fires on every call, even when the names are unchanged.
        if (OnNameChanged != null)
            OnNameChanged(this);
    }

    public void setIsFavorite(bool isFavorite)
    {
        // The event fires only on an actual change.
        if (this.isFavorite == isFavorite)
            return;
        this.isFavorite = isFavorite;
        if (OnIsFavoriteChanged != null)
            OnIsFavoriteChanged(this);
    }

    protected virtual string getDebugInfo()
    {
        return getName() + "\n" + (currentBehaviour != null ? currentBehaviour.GetType().Name : "-")
            + (longTermPlan != null ? "\n" + longTermPlan.getDescription() : string.Empty)
            + string.Format("\nhappy {0:0.00} hunger {1:0.00} thirst {2:0.00} tired {3:0.00} toilet {4:0.00} nausea {5:0.00} money {6:0.00}",
                Happiness, Hunger, Thirst, Tiredness, ToiletUrgency, Nausea, Money);
    }
}
