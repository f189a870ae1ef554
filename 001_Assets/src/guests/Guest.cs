/*
 * Models a park visitor's whole visit: arrival at the park entrance, paying or being turned away,
 * roaming, riding and planning, and leaving with ratings that feed the park's averages. Movement
 * hooks (onReachedNewBlock, onMoved) and tick update dirt and vandalism impressions, nausea,
 * umbrella use and the anger and tiredness timers. triggerLongTermPlan reads those timers through
 * wantsToLeavePark to decide when to head home; otherwise it picks a money, toilet, food or
 * attraction plan. visitingState moves from ENTERING_PARK to IN_PARK in onEnterPark and to
 * LEFT_PARK in onLeavePark, and most park bookkeeping checks it first.
 */
using System;
using System.Collections.Generic;
using Fabric;
using Parkitect.UI;
using UnityEngine;

public class Guest : Person
{
    public delegate void OnFavoriteAttractionChangedHandler();

    [NonSerialized]
    public static readonly int animationVomit = Animator.StringToHash("Base Layer.Vomit");

    [NonSerialized]
    public static readonly int animationVomitViolent = Animator.StringToHash("Base Layer.VomitViolent");

    [NonSerialized]
    public static readonly int animationParamOwnsMap = Animator.StringToHash("OwnsMap");

    [NonSerialized]
    public static readonly int animationSmash = Animator.StringToHash("Base Layer.Smash");

    [NonSerialized]
    public static readonly int animationActingInnocent = Animator.StringToHash("Base Layer.ActingInnocent");

    [NonSerialized]
    public static readonly int animationParamIsActingInnocent = Animator.StringToHash("IsActingInnocent");

    private const int scenicRideLongTermPlanStartDurationBoost = 60;

    private const float tooMuchDirtThreshold = 2.5f;

    private const float tooMuchVandalismThreshold = 2.5f;

    /// <summary>
    /// Running total of path dirt over every path block stepped on; getCleanlinessRating divides it
    /// by groups of eight tiles walked.
    /// </summary>
    [NonSerialized]
    [Serialized]
    public float dirtEncountered;

    /// <summary>
    /// Rises by the dirt of each dirty path block and decays by a factor of 0.75 on clean ones, so
    /// only recent dirt can push it past the complaint threshold.
    /// </summary>
    private float dirtRunningAverage;

    [NonSerialized]
    public float vandalismRunningAverage;

    /// <summary>
    /// Reset by makePurchase; wantsToLeavePark sends the guest home when too much ParkTime has
    /// passed since this.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    private float lastMoneySpentTime;

    /// <summary>
    /// Kept at the current ParkTime by tick while the guest is below the tired threshold, so the
    /// gap to ParkTime measures how long they have stayed tired.
    /// </summary>
    [Serialized]
    private float tiredStartTime;

    /// <summary>
    /// Kept at the current ParkTime by tick while Happiness is above the angry threshold, so the
    /// gap to ParkTime measures continuous anger.
    /// </summary>
    [Serialized]
    private float angryStartTime;

    [NonSerialized]
    [Serialized]
    public VisitingState visitingState;

    /// <summary>
    /// Tracks whether an umbrella is in the left hand; onChangeCarriedItem uses its changes to hide
    /// or restore big equipped items.
    /// </summary>
    private bool umbrellaOpened;

    /// <summary>
    /// Time left before the next nausea check in onMoved; setPukeCountdown draws a new value each
    /// time it runs out.
    /// </summary>
    private float pukeCountdown;

    [Serialized]
    public int tilesWalked { get; private set; }

    [Serialized]
    public int guestNumber { get; private set; }

    [SerializedReference]
    public Attraction favoriteAttraction { get; private set; }

    [Serialized]
    public float favoriteAttractionSatisfaction { get; private set; }

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public float moneySpent { get; private set; }

    public float lastEntertainedTime;

    public float entertainerInfluence;

    public bool isBanned { get; private set; }

    public bool ownsParkMap { get; private set; }

    public bool ownsUmbrella { get; private set; }

    /// <summary>
    /// ParkTime when the guest last left a scenic ride; triggerLongTermPlan doubles the plan chance
    /// within 60 units of this.
    /// </summary>
    private int lastScenicRideLeaveTime;

    /// <summary>
    /// A value of -1 means no entrance fee has been paid yet; addParkTicketItem does nothing while
    /// it stays negative.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] private float parkEntranceFeePaid = -1f;

    public Transform spine;

    public event OnFavoriteAttractionChangedHandler OnFavoriteAttractionChanged;

    /// <summary>
    /// Only fresh guests, not deserialized ones, get their timers set to the current ParkTime, a
    /// one-in-four chance of a backpack and a guest-added event.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        if (!isDeserialized)
        {
            lastMoneySpentTime = ParkInfo.ParkTime;
            angryStartTime = ParkInfo.ParkTime;
            tiredStartTime = ParkInfo.ParkTime;
            // The backpack roll is skipped if the inventory already holds a Backpack. Odds: home
            // backpack 1/2, park backpack 2/5, the third kind 1/10.
            if (UnityEngine.Random.Range(0, 4) == 0 && !this.isInInventory<Backpack>())
            {
                var prefab = Prefabs.BackpackHome;
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    if (UnityEngine.Random.Range(0, 5) == 0)
                    {
                        prefab = Prefabs.BackpackPuglie;
                    }
                    else
                    {
                        prefab = Prefabs.BackpackPark;
                    }
                }

                var backPack = AssetManager.Instance.instantiatePrefab<Backpack>(prefab);
                backPack.Initialize();
                addToInventory(backPack);
            }
            EventManager.Instance.RaiseOnGuestAdded(this);
        }
    }

    /// <summary>
    /// Registers the guest with the park only when they are IN_PARK, so entering and departed
    /// guests don't count toward park guests.
    /// </summary>
    public override void Start()
    {
        base.Start();
        var landPatch = gameController.park.getTerrain(transform.position);
        if (landPatch == null)
            Debug.LogError("Got a guest outside the terrain bounds for some reason! " + transform.position);
        // For data deserialized with a savegame version below 15, visitingState is derived here:
        // standing on owned land means IN_PARK, otherwise a positive parkEnterTime means
        // LEFT_PARK.
        if (deserializedFromContext != null && deserializedFromContext.header.savegameVersion < 15)
        {
            if (landPatch != null && landPatch.Ownership == LandPatch.OwnershipState.OWNED)
                visitingState = VisitingState.IN_PARK;
            else if (parkEnterTime > 0)
                visitingState = VisitingState.LEFT_PARK;
        }
        if (visitingState == VisitingState.IN_PARK)
            gameController.park.addGuest(this);
    }

    /// <summary>
    /// Favorite guests and guests that trigger experience notifications are queued as returning
    /// guests on removal, whatever their ratings were.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        EventManager.Instance.RaiseOnGuestRemoved(this);
        if (isFavorite || triggerExperienceNotifications)
        {
            gameController.park.returningGuests.addReturningGuest(this);
        }
    }

    protected override void setupRequiredBehaviours()
    {
        getBehaviour<UseToiletBehaviour>();
        getBehaviour<QueueingBehaviour>();
        getBehaviour<BuyProductBehaviour>();
        getBehaviour<ThrowAwayTrashBehaviour>();
        getBehaviour<UseCashMachineBehaviour>();
        getBehaviour<VandalizePathAttachmentBehaviour>();
    }

    protected override List<string> getExposedTransforms()
    {
        List<string> exposedTransforms = base.getExposedTransforms();
        exposedTransforms.Add(spine.name);
        return exposedTransforms;
    }

    /// <summary>
    /// Besides storing the item, this mounts back wearables on the spine and raises the map or
    /// umbrella flags. ownsParkMap also drives an animator parameter and lets triggerLongTermPlan
    /// skip its random gate.
    /// </summary>
    public override void addToInventory(Item inventoryItem)
    {
        base.addToInventory(inventoryItem);
        if (inventoryItem is WearableProduct && ((WearableProduct) inventoryItem).bodyLocation == WearableProduct.BodyLocation.BACK)
            setBackItem((WearableProduct) inventoryItem);


        if (inventoryItem is ParkMap)
        {
            ownsParkMap = true;
            animator.SetBool(animationParamOwnsMap, ownsParkMap);
        }
        else if (inventoryItem is Umbrella)
        {
            ownsUmbrella = true;
        }
    }

    public override void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        base.makePurchase(transaction, cost);
        moneySpent += cost;
        lastMoneySpentTime = ParkInfo.ParkTime;
    }

    /// <summary>
    /// Checked in a fixed order, so the first reason that applies sets the thought and later
    /// reasons are never evaluated. Nothing applies before canLeavePark allows it, except being
    /// banned or the park closing.
    /// </summary>
    public bool wantsToLeavePark()
    {
        if (!canLeavePark())
        {
            return false;
        }

        if (isBanned)
        {
            think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY));
            return true;
        }

        if (gameController.park.isClosedSendGuestsHome())
        {
            think(new Thought(I18N.GetString("Oh, looks like the park is closing!"), Thought.Emotion.NEUTRAL, gameController.park));
            return true;
        }

        // Example: Patience 0, Happiness 0.5 gives 7200 * 1 * 1.0 = 7200; with an overall park
        // rating of 0.5 the limit below becomes Lerp(900, 7200, 0.5) = 4050. Mathf.Lerp clamps its
        // factor to 0..1.
        var maxTimeSpentInPark = 7200f * Mathf.Lerp(1.0f, 1.25f, Patience) * Mathf.Lerp(0.9f, 1.1f, Happiness);

        // While it rains, the maximum time is multiplied by speedThresholdIsRunning.
        if (GameController.Instance.park.weatherController.IsRaining)
        {
            maxTimeSpentInPark *= speedThresholdIsRunning;
        }

        if (getTimeSpentInPark() > Mathf.Lerp(900f, maxTimeSpentInPark, gameController.park.parkInfo.getOverallRating()))
        {
            think(new Thought(I18N.GetString("Time to go home!"), Thought.Emotion.NEUTRAL));
            return true;
        }

        int time = ParkInfo.ParkTime;
        // Each idle limit (600 for no spending, 480 for tiredness, 300 for anger) is stretched by
        // up to 25% for the most patient guests.
        if (time - lastMoneySpentTime > 600f * Mathf.Lerp(1.0f, 1.25f, Patience))
        {
            think(new Thought(I18N.GetString("I guess I've seen everything there is to see? Well then, time to go home."), Thought.Emotion.NEUTRAL, gameController.park));
            return true;
        }

        if (moneySpent > getMoneyLimit())
        {
            think(new Thought(I18N.GetString("I should go home or I'll go broke!"), Thought.Emotion.NEUTRAL));
            return true;
        }

        if (time - tiredStartTime > 480f * Mathf.Lerp(1.0f, 1.25f, Patience))
        {
            think(new Thought(I18N.GetString("I'm so tired, I just want to go home..."), Thought.Emotion.SAD, gameController.park));
            return true;
        }

        if (time - angryStartTime > 300f * Mathf.Lerp(1.0f, 1.25f, Patience))
        {
            think(new Thought(I18N.GetString("Alright, I've really had enough of this park!"), Thought.Emotion.ANGRY, gameController.park));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns at once unless the guest is IN_PARK, so a second call after visitingState turns
    /// LEFT_PARK does not count the visit twice.
    /// </summary>
    public override void onLeavePark()
    {
        if(visitingState != VisitingState.IN_PARK) return;
        
        // Each rating getter also reports its value to parkInfo when it has data, so these three
        // calls feed the park-wide ratings.
        float cleanlinessRating = getCleanlinessRating();
        float priceSatisfactionRating = getPriceSatisfactionRating();
        float experiencesRating = getExperiencesRating();
        List<Experience> experiences = experienceLog.getExperiences();
        int ridesVisited = 0;
        // Every EnteredAttractionExperience in the log counts as a ride visited, including repeat
        // rides on the same attraction.
        for (int i = 0; i < experiences.Count; i++)
        {
            if (experiences[i] is EnteredAttractionExperience)
            {
                ridesVisited++;
            }
        }
        gameController.park.parkInfo.addTimeInParkToAverage(ParkInfo.ParkTime - parkEnterTime);
        gameController.park.parkInfo.addMoneySpentToAverage(moneySpent);
        gameController.park.parkInfo.addRidesVisitedToAverage(ridesVisited);
        gameController.park.parkInfo.addFoodConsumedToAverage(FoodConsumed);
        EventManager.Instance.RaiseOnParkRatingChanged();
        GameController.Instance.park.parkInfo.addParkRatingThought(this, cleanlinessRating, priceSatisfactionRating, experiencesRating);
        visitingState = VisitingState.LEFT_PARK;
        gameController.park.removeGuest(this);
        experienceLog.addExperience(new LeftParkExperience(transform.position));
        // The same three ratings plus Happiness give the chance to return; for example a result of
        // 0.7 means a 70% chance of joining returningGuests.
        float chanceToReturn = ParkInfo.calculateOverallRating(priceSatisfactionRating, experiencesRating, cleanlinessRating, Happiness);
        if (UnityEngine.Random.value < chanceToReturn)
        {
            gameController.park.returningGuests.addReturningGuest(this);
        }
    }

    /// <summary>
    /// Example: 3 positive and 1 negative thought give 0.75. With no thoughts it returns a neutral
    /// 0.5 and reports nothing to parkInfo.
    /// </summary>
    public float getExperiencesRating()
    {
        int thoughtsCount = positiveThoughtsCount + negativeThoughtsCount;
        float positiveRatio = 0.5f;
        if (thoughtsCount > 0)
        {
            positiveRatio = (float) positiveThoughtsCount / (float) thoughtsCount;
            gameController.park.parkInfo.rateExperiences(positiveRatio);
        }
        return positiveRatio;
    }

    public float getCleanlinessRating()
    {
        float cleanliness = 0.5f;
        // Dirt is judged per group of 8 tiles: 40 tiles walked and 2.0 dirt encountered give 1 -
        // 2/5 = 0.6. Fewer than 8 tiles give a neutral 0.5 with no report.
        int walkedTileGroups = tilesWalked / 8;
        if (walkedTileGroups > 0)
        {
            cleanliness = Mathf.Clamp01(1f - dirtEncountered / (float) walkedTileGroups);
            gameController.park.parkInfo.rateCleanliness(cleanliness);
        }
        return cleanliness;
    }

    public float getPriceSatisfactionRating()
    {
        float priceSatisfaction = 0.5f;
        if (priceSatisfactionCount > 0)
        {
            // Average of all recorded price reactions; 0.5 when no price has been rated yet.
            priceSatisfaction = priceSatisfactionSum / priceSatisfactionCount;
            gameController.park.parkInfo.ratePriceSatisfaction(priceSatisfaction);
        }
        return priceSatisfaction;
    }

    /// <summary>
    /// Called only from onReachedNewBlock once the guest is accepted at the entrance. The guest
    /// number counts current guests, this guest and all guests who already left.
    /// </summary>
    private void onEnterPark()
    {
        guestNumber = gameController.park.getGuests().Count + 1 + gameController.park.parkInfo.guestsLeftCount;
        float cost = gameController.park.parkInfo.parkEntranceFee;
        // Guests number 50, 100 and 250, and every multiple of 500, enter for free; the purchase
        // is still recorded so lastMoneySpentTime and the ticket price are set.
        if (guestNumber == 50 || guestNumber == 100 || guestNumber == 250 || (guestNumber % 500) == 0)
        {
            think(new Thought(I18N.GetString("I'm guest number {0}!", guestNumber), Thought.Emotion.HAPPY));
            cost = 0.0f;
        }
        makePurchase(MonthlyTransactions.Transaction.PARK_ADMISSION, cost);
        parkEntranceFeePaid = cost;

        parkEnterTime = ParkInfo.ParkTime;
        visitingState = VisitingState.IN_PARK;
        visits++;
        if (visits > 1)
        {
            think(new Thought(I18N.GetString("It's great to be here again!"), Thought.Emotion.HAPPY));
        }
        gameController.park.enter(this);
        experienceLog.addExperience(new EnteredParkExperience(transform.position));
        // Rates the price actually paid, so a free entry is judged at zero cost.
        ratePriceStatisfaction(parkEntranceFeePaid, gameController.park.calculateValueFor(this));

        addParkTicketItem();
    }

    /// <summary>
    /// Hides balloons and big wearables and empties both hands for the ride; the Happiness snapshot
    /// lets other code compare mood before and after.
    /// </summary>
    public void onEnterAttraction(Attraction attraction)
    {
        foreach (var balloon in this.getFromInventory<Balloon>())
        {
            balloon.gameObject.SetActive(false);
        }

        hideBigEquippedItems();
        leftHand.dontCarryAnyItemInHand();
        rightHand.dontCarryAnyItemInHand();
        happinessBeforeEnteringAttraction = Happiness;
    }

    public void onExitAttraction(Attraction attraction)
    {
        foreach (var balloon in this.getFromInventory<Balloon>())
        {
            balloon.gameObject.SetActive(true);
        }

        restoreBigEquippedItems();
        // The first consumable goes back into the right hand only while the guest is not sick.
        if (Nausea < nauseaThresholdIsSick)
            rightHand.ItemInHand = this.getFromInventoryFirst<ConsumableProduct>();
        happinessBeforeEnteringAttraction = 0f;
        if (attraction.isScenicRide)
            lastScenicRideLeaveTime = ParkInfo.ParkTime;
    }

    /// <summary>
    /// Hides every wearable marked hideOnRides. When a head item is hidden, the hairstyle is shown
    /// so the head isn't left bare.
    /// </summary>
    private void hideBigEquippedItems()
    {
        foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> pair in equippedItems)
        {
            if (pair.Value.hideOnRides)
            {
                pair.Value.hide();
                if(pair.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null) hairstyleInstance.gameObject.SetActive(true);
            }
        }
    }

    private void restoreBigEquippedItems()
    {
        foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> pair in equippedItems)
        {
            if (pair.Value.hideOnRides)
            {
                pair.Value.show();
                // Restoring a head item sets hair visibility back to that item's dontHideHair
                // flag.
                if(pair.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null) hairstyleInstance.gameObject.SetActive(pair.Value.dontHideHair);
            }
        }
    }

    /// <summary>
    /// Runs once per new block; tilesWalked counts every block, path or not, which is what
    /// getCleanlinessRating divides by.
    /// </summary>
    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();
        tilesWalked++;
        if (currentBlock is Path)
        {
            Path path = (Path)currentBlock;
            float dirtCount = path.dirtCount;
            dirtEncountered += dirtCount;
            if (dirtCount > 0f)
            {
                dirtRunningAverage += dirtCount;
            }
            else
            {
                dirtRunningAverage *= 0.75f;
            }

            // The threshold is 2.5 * Lerp(1.5, 1, Tidiness): 3.75 for untidy guests and 2.5 for
            // the tidiest. The random draw against tickDeltaTimeVisible and the 180 cooldown keep
            // complaints rare.
            if (dirtRunningAverage > 2.5f * Mathf.Lerp(1.5f, 1f, Tidiness) && UnityEngine.Random.value < tickDeltaTimeVisible && !hasCooldownOn(COOLDOWN_TOO_MUCH_DIRT))
            {
                think(new Thought(I18N.GetString("This path is really disgusting!"), Thought.Emotion.SAD, gameController.park));
                setCooldownOn(COOLDOWN_TOO_MUCH_DIRT, 180);
            }

            if (path.vandalizedObjectsCount > 0)
            {
                vandalismRunningAverage += (float) path.vandalizedObjectsCount;
            }
            else
            {
                // With no vandalized objects on this path, the average is multiplied by
                // tirednessThresholdIsTooTiredForLongTermPlans.
                vandalismRunningAverage *= tirednessThresholdIsTooTiredForLongTermPlans;
            }

            if (vandalismRunningAverage > 2.5f * Mathf.Lerp(1.5f, 1f, Tidiness) && UnityEngine.Random.value < tickDeltaTimeVisible && !hasCooldownOn(COOLDOWN_TOO_MUCH_VANDALISM))
            {
                think(new Thought(I18N.GetString("The vandalism over here is really bad..."), Thought.Emotion.SAD, gameController.park));
                setCooldownOn(COOLDOWN_TOO_MUCH_VANDALISM, 180);
            }
        }

        // Entrance handling only runs for idle guests. A busy guest who is IN_PARK is taken to be
        // on the way out and leaves here.
        if (currentBlock is GuestEntrance)
        {
            if (!isBusy())
            {
                if (visitingState == VisitingState.ENTERING_PARK)
                {
                    // Refusals turn the guest around. Being banned or unable to pay sets a 60
                    // cooldown, a price judged too high sets 120, and both of the latter count as
                    // park rejections.
                    if (gameController.park.isClosed() || hasCooldownOn(COOLDOWN_ENTER_PARK))
                    {
                        instantlyChangeBehaviour<TurnAroundBehaviour>();
                    }
                    else if (isBanned)
                    {
                        instantlyChangeBehaviour<TurnAroundBehaviour>();
                        think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY, gameController.park));
                        setCooldownOn(COOLDOWN_ENTER_PARK, scenicRideLongTermPlanStartDurationBoost);
                    }
                    else
                    {
                        float parkEntranceFee = gameController.park.parkInfo.parkEntranceFee;
                        if (parkEntranceFee > Money)
                        {
                            instantlyChangeBehaviour<TurnAroundBehaviour>();
                            think(new Thought(I18N.GetString("I can't afford the park entrance fee!"), Thought.Emotion.SAD, gameController.park));
                            setCooldownOn(COOLDOWN_ENTER_PARK, scenicRideLongTermPlanStartDurationBoost);
                            gameController.park.onGuestReject();
                        }
                        else
                        {
                            if (parkEntranceFee > 0f)
                            {
                                // Reactions above 0.75 produce a happy thought but still enter;
                                // below 0.25 the guest refuses and returns early; anything between
                                // enters silently.
                                float reaction = calculatePriceStatisfaction(parkEntranceFee, gameController.park.calculateValueFor(this));
                                if (reaction > 0.75f)
                                {
                                    think(new Thought(I18N.GetString("The park entrance fee is a good deal!"), Thought.Emotion.HAPPY, gameController.park));
                                }
                                else if (reaction < 0.25f)
                                {
                                    think(new Thought(I18N.GetString("I'm not paying that much park entrance fee!"), Thought.Emotion.ANGRY, gameController.park));
                                    
                                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                                    setCooldownOn(COOLDOWN_ENTER_PARK, 120);
                                    gameController.park.onGuestReject();
                                    return;
                                }
                            }
                            onEnterPark();
                        }
                    }
                }
                else if (previousBlock != null)
                {
                    LandPatch landPatch = gameController.park.getTerrain(previousBlock.centerPosition);
                    if (landPatch != null)
                    {
                        if (visitingState == VisitingState.IN_PARK && landPatch.BelongsToPark || visitingState == VisitingState.LEFT_PARK && !landPatch.BelongsToPark)
                        {
                            instantlyChangeBehaviour<TurnAroundBehaviour>();
                        }
                    }
                }
                else
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
            }
            else if (visitingState == VisitingState.IN_PARK)
                onLeavePark();
        }
    }

    /// <summary>
    /// Acts only while roaming, resting or queueing. In rain, the first umbrella from the inventory
    /// goes into the left hand; when dry, only an opened umbrella is put away.
    /// </summary>
    public void decideOpenCloseUmbrella()
    {
        if (!(currentBehaviour is RoamingBehaviour) && !(currentBehaviour is RestingBehaviour) && !(currentBehaviour is QueueingBehaviour))
        {
            return;
        }
        if (GameController.Instance.park.weatherController.IsRaining)
        {
            if (!(leftHand.ItemInHand is Umbrella))
            {
                leftHand.ItemInHand = this.getFromInventoryFirst<Umbrella>();
            }
        }
        else if (umbrellaOpened && leftHand.ItemInHand is Umbrella)
        {
            leftHand.ItemInHand = null;
        }
    }

    /// <summary>
    /// Compares umbrella state before and after the change, so big equipped items are hidden once
    /// on opening and restored once on closing, not on every hand change.
    /// </summary>
    public override void onChangeCarriedItem(Hand hand)
    {
        base.onChangeCarriedItem(hand);
        if (hand == leftHand)
        {
            var last = umbrellaOpened;
            umbrellaOpened = hand.ItemInHand is Umbrella;
            if (last && !umbrellaOpened)
            {
                restoreBigEquippedItems();
            }
            else if (!last && umbrellaOpened)
            {
                hideBigEquippedItems();
            }
        }
    }

    protected override void tick()
    {
        base.tick();
        // Happiness gains 0.0033333334 per second while entertainerInfluence lasts; the influence
        // is drained by the same amount and capped at 0.0033333334.
        if (entertainerInfluence > 0f)
        {
            float happinessGain = 0.0033333334f * deltaTime;
            entertainerInfluence = Mathf.Clamp(entertainerInfluence - happinessGain, 0f, 0.0033333334f);
            Happiness += happinessGain;
        }

        if (Happiness > happinessThresholdIsAngry)
            angryStartTime = ParkInfo.ParkTime;
        if (Tiredness < tirednessThresholdIsTired)
            tiredStartTime = ParkInfo.ParkTime;

        // Umbrella owners reconsider every 40 ticks, offset by decisionFrameOffset so guests don't
        // all decide on the same tick; guests without one instead take a rain-driven Happiness
        // change scaled by the park's happiness setting.
        if (ownsUmbrella)
        {
            if ((tickCount + decisionFrameOffset) % 40 == 0)
            {
                decideOpenCloseUmbrella();
            }
        }
        else if (GameController.Instance.park.weatherController.IsRaining)
        {
            Happiness +=
                deltaTime
                * happinessChangePerSec
                * 0.1f * Global.PERSON_HAPPINESS_MULTIPLICATOR * Mathf.Lerp(0f, 2f, GameController.Instance.park.settings.happinessMultiplicator);
        }
    }

    /// <summary>
    /// Nausea is only acted on while roaming on an ordinary path, never on the entrance. Once the
    /// countdown expires it is redrawn before the check, so a vomit is followed by a fresh wait.
    /// </summary>
    public override void onMoved()
    {
        base.onMoved();
        if (!(currentBlock is Path) || currentBlock is GuestEntrance || !(currentBehaviour is RoamingBehaviour))
        {
            return;
        }
        if (pukeCountdown > 0f)
        {
            pukeCountdown -= deltaTime;
        }
        else
        {
            setPukeCountdown();
            if (Nausea > nauseaThresholdIsSick && visitingState == VisitingState.IN_PARK)
            {
                instantlyChangeBehaviour<VomitBehaviour>();
            }
        }
    }

    public void setPukeCountdown()
    {
        // sicknessLevel is 0 at the sick threshold and 1 at 0.33999997 above it, so the
        // expovariate argument moves from 40 down to 10 as nausea grows.
        float sicknessLevel = (Nausea - Person.nauseaThresholdIsSick) / 0.33999997f;
        pukeCountdown = Utility.expovariate(10f + 30f * (1f - sicknessLevel));
    }

    public override bool doesCarryTrash()
    {
        return base.doesCarryTrash() && visitingState == VisitingState.IN_PARK;
    }

    /// <summary>
    /// The current back item is unequipped first so the back slot holds one item; the new one is
    /// parented to the spine at a fixed rotation.
    /// </summary>
    protected void setBackItem(WearableProduct item)
    {
        unequipItem(WearableProduct.BodyLocation.BACK);
        equippedItems.Add(WearableProduct.BodyLocation.BACK, item);
        item.show();
        item.transform.parent = spine.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);
    }

    /// <summary>
    /// A guest may leave only after more than 60 units of ParkTime inside, unless banned or the
    /// park is sending guests home.
    /// </summary>
    public override bool canLeavePark()
    {
        return getTimeSpentInPark() > scenicRideLongTermPlanStartDurationBoost || isBanned || gameController.park.isClosedSendGuestsHome();
    }

    public override bool canDespawn()
    {
        return true;
    }

    /// <summary>
    /// An existing plan from the base class always wins. Otherwise leaving is checked first, then a
    /// new plan is chosen in priority order: money, toilet, food, attraction.
    /// </summary>
    public override void triggerLongTermPlan()
    {
        base.triggerLongTermPlan();
        if (longTermPlan != null)
        {
            return;
        }

        if (!hasCooldownOn(COOLDOWN_LEAVE_PARK) && wantsToLeavePark())
        {
            startLeaveParkPlan();
        }
        else
        {
            if (visitingState != VisitingState.IN_PARK) return;
            if (currentBlock is Queue || currentBlock is EmployeePath) return;
            float planChance = tickDeltaTimeVisible;
            if (ParkInfo.ParkTime - lastScenicRideLeaveTime < 60)
            {
                planChance *= 2f;
            }
            // Guests without a map start a plan only when no pathfinding jobs are pending and a
            // random draw passes; map owners skip this gate.
            if (!ownsParkMap && (PathfindingScheduler.Instance.getCurrentJobCount() > 0 || UnityEngine.Random.value > planChance))
            {
                return;
            }
            if (!hasCooldownOn(COOLDOWN_GET_MONEY) && UnityEngine.Random.value < calculateNeedForMoreMoney())
            {
                startLongTermPlan(new GetMoneyPlan(this));
            }
            else if (!hasCooldownOn(COOLDOWN_GO_TO_TOILET) && ToiletUrgency > 0.75f)
            {
                startLongTermPlan(new GoToToiletPlan(this));
            }
            else if (!hasCooldownOn(COOLDOWN_GET_FOOD) && !IsConsuming && (Hunger > 0.75f || Thirst > 0.75f))
            {
                startLongTermPlan(new GetFoodPlan(this));
            }
            else if (!hasCooldownOn(COOLDOWN_GO_ON_ATTRACTION) && Happiness < speedThresholdIsRunning)
            {
                startLongTermPlan(new GoOnAttractionPlan(this));
            }
        }
    }

    /// <summary>
    /// Returns if no fee was paid or a ticket is already held. The ticket is flagged dontSerialize
    /// while parkEntranceFeePaid is serialized, so the call from onOpenInfoWindow can recreate it
    /// later.
    /// </summary>
    private void addParkTicketItem()
    {
        if (parkEntranceFeePaid < 0f) return;
        if(this.isInInventory<ParkTicket>()) return;

        ParkTicket ticket = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ParkTicket>(Prefabs.ParkTicket);
        ticket.dontSerialize = true;
        ticket.pricePaid = parkEntranceFeePaid;
        addToInventory(ticket);

        // let tickets be the first inventory item
        inventory.Remove(ticket);
        inventory.Insert(0, ticket);
    }

    /// <summary>
    /// Access paths that belong to a station can only be entered from another access path, so
    /// guests don't wander onto them from ordinary paths.
    /// </summary>
    public override bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        if (toBlock is PathToAttraction)
        {
            return ((PathToAttraction)toBlock).getStationController() == null || fromBlock is PathToAttraction;
        }
        return base.canWanderOnto(fromBlock, toBlock);
    }

    /// <summary>
    /// A valid uniqueID with its own body parts overrides the gender-based default set.
    /// </summary>
    protected override BodyPartsContainer getBodyPartsContainer()
    {
        if (uniqueID >= 0)
        {
            UniquePerson uniquePerson = ScriptableSingleton<UniquePersonManager>.Instance.getUniquePerson(uniqueID);
            if (uniquePerson.bodyPartsContainer != null)
            {
                return uniquePerson.bodyPartsContainer;
            }
        }
        if (gender == Gender.FEMALE)
        {
            return ScriptableSingleton<AssetManager>.Instance.femaleGuestBodyparts;
        }
        return ScriptableSingleton<AssetManager>.Instance.maleGuestBodyparts;
    }

    public void setFavoriteAttraction(Attraction attraction, float satisfaction)
    {
        favoriteAttraction = attraction;
        favoriteAttractionSatisfaction = satisfaction;
        if (OnFavoriteAttractionChanged != null)
        {
            OnFavoriteAttractionChanged();
        }
    }

    /// <summary>
    /// Repeated calls with the same value do nothing. A change clears the current plan and re-runs
    /// planning; when banned, wantsToLeavePark then sends the guest home.
    /// </summary>
    public void setIsBanned(bool isBanned)
    {
        if (this.isBanned == isBanned) return;

        this.isBanned = isBanned;
        startLongTermPlan(null);
        triggerLongTermPlan();
        if (isBanned && voiceContainer.disappointed != null)
            Fabric.EventManager.Instance.PostEvent(voiceContainer.disappointed.name, gameObject);
    }

    /// <summary>
    /// Returns a 0..1 chance of planning a cash machine visit. Example: Money 4 with no earlier
    /// shortfalls gives (10 - 4) / 10 = 0.6; two earlier shortfalls give 0.5 whatever the cash. It
    /// is 0 once cash plus spending exceeds the money limit.
    /// </summary>
    public override float calculateNeedForMoreMoney()
    {
        if (Money + moneySpent > getMoneyLimit())
        {
            return 0f;
        }
        if (Money <= 0f)
        {
            return 1f;
        }
        if (neededMoreMoneyTimes > 0)
        {
            return Mathf.Clamp01(neededMoreMoneyTimes / 4f);
        }
        if (Money > 10f)
        {
            return 0f;
        }
        return (10f - Money) / 10f;
    }

    public override bool isEmployee()
    {
        return false;
    }

    public override void onOpenInfoWindow()
    {
        addParkTicketItem();
        GuestInfoWindow guestInfoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<GuestInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.guestInfoWindowGO, this);
        guestInfoWindow.setObject(this);
    }

    protected override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\n" + visitingState;
        return debugInfo;
    }

    /// <summary>
    /// Order of a visit: ENTERING_PARK until onEnterPark, IN_PARK until onLeavePark, then
    /// LEFT_PARK.
    /// </summary>
    public enum VisitingState
    {
        ENTERING_PARK,
        IN_PARK,
        LEFT_PARK
    }
}
