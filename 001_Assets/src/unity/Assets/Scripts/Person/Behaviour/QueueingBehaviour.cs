/*
 * Keeps a guest in an attraction's queue. As a listener, onReachNewBlock runs when the guest steps
 * onto a path to an attraction. It checks crowding, intensity, breakdown, safety, price, money,
 * rain and capacity in order, and any failure turns the guest around with a cooldown on the
 * attraction. Otherwise it records the station controller and switches into queueing, whose
 * Initialize registers the guest with that controller. Each tick checks that the guest is still on
 * that queue and not moving backwards, handles impatience, then runs a tree that walks block by
 * block and idles while the queue ahead is blocked. Leaving unregisters the guest and reports the
 * waiting time.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class QueueingBehaviour : TreeBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private const float minNextPersonDist = 0.3f;
	
    /// <summary>
    /// The time, in ParkTime, when the person started queueing.
    /// </summary>
    [Serialized]
    private int startedQueueingAt;      //should always use ParkTime here, so don't need to Only serialize if IsSensorSimulation
    /// <summary>
    /// Seconds until the next idle animation; it starts at zero, so the first idle plays as soon as
    /// impatience begins.
    /// </summary>
    private float idleCooldown;

    /// <summary>
    /// Set by onReachNewBlock before switching in; Initialize and tick fail the behaviour when it
    /// is null.
    /// </summary>
    [SerializedReference]
    public StationController StationController;

    /// <summary>
    /// Ensures the "worth the long queue" thought is spoken at most once per queue visit.
    /// </summary>
    private bool hasComplainedAboutWaitingTime = false;

    /// <summary>
    /// Last seen distance to the entrance; it stays -1 until a PathToAttraction block has been
    /// seen, which disables the backward check.
    /// </summary>
    private int previousDistanceToEntrance = -1;

    protected override BehaviourTree.Node setupTree()
    {
        // setFailIfNoBlockFound makes the sequence fail when no next block exists. Otherwise the
        // Selector walks toward the block while the queue isn't blocked; when the inverted blocked
        // condition fails the Parallel, it falls back to idling.
        return new BehaviourTree.Loop(
            new BehaviourTree.Sequence(
                // I know this is longer than AbstractPersonGoToState.initialize...
                new DecideNextWalkToBlockAction("block").setFailIfNoBlockFound(true),
                new TurnBlockIntoWalkToPositionAction("block", "position"),
                new BehaviourTree.Selector(
                    new BehaviourTree.Parallel(
                        BehaviourTree.Parallel.Fail.IfOneNodeFails,
                        BehaviourTree.Parallel.Succeed.IfAllNodesSucceed,
                        new BehaviourTree.Inverter(
                            new IsQueueBlockedCondition("stationController")
                        ),
                    new WalkToPositionAction("position", false).setAvoidPeople(false)),
                    new IdleAction()
                )
            )
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // Check Station for null
        if (StationController == null)
        {
            // A behaviour without a station fails before registering the guest anywhere.
            onFailed();
            return;
        }

        // Now add the person so others know there is someone in queue.
        StationController.addQueueingGuest((Guest)person);

        // Setting here instead of using a default value makes the value serializable.
        if (!isDeserialized)
        {
            // Kept on deserialize, so a loaded guest's queue time continues from the saved start.
            startedQueueingAt = ParkInfo.ParkTime;
        }

        // Exposes the controller to IsQueueBlockedCondition under the "stationController" key.
        dataContext.set("stationController", StationController);

        // Setup distance to entrance;
        var path = person.currentBlock as PathToAttraction;
        if (path != null)
        {
            previousDistanceToEntrance = path.distanceToEntrance;
        }
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // Remove person from queue.
        if (StationController != null)
        {
            StationController.removeQueueingGuest((Guest)person);
            // Waiting time is reported in elapsed ParkTime; e.g. starting at 1000 and leaving at
            // 1300 adds 300.
            StationController.addWaitingTime(ParkInfo.ParkTime - startedQueueingAt);
        }

        // Clears a pending idle trigger so it can't fire during the next behaviour.
        person.animator.ResetTrigger(Person.animationParamTriggerIdleAnimation);
    }

    public override void tick(float deltaTime)
    {
        // Fails if the guest has left the queue's path blocks, if the controller or its attraction
        // is gone, or if the block belongs to another station.
        if (!(person.currentBlock is PathToAttraction) || (StationController == null) ||
            (StationController.getAttraction() == null) ||
            !ReferenceEquals(((PathToAttraction) person.currentBlock).getStationController(),
                StationController))
        {
            onFailed();
            return;
        }

        int distanceToEntrance = ((PathToAttraction)person.currentBlock).distanceToEntrance;
        // Moving away from the entrance, e.g. from distance 4 to 5, means the guest left the line,
        // and the behaviour fails.
        if (previousDistanceToEntrance >= 0 && distanceToEntrance > previousDistanceToEntrance)
        {
            onFailed();
            return;
        }
        previousDistanceToEntrance = distanceToEntrance;

        float maxQueueTime = StationController.getAttraction().calculateMaxQueueingTime(person, StationController);
        int time = ParkInfo.ParkTime - startedQueueingAt;

        // Impatience starts at 75% of the maximum queue time: with a maximum of 400, idles begin
        // after 300.
        if (time > (maxQueueTime * 0.75f))
        {
            // Idle
            idleCooldown -= deltaTime;
            if (idleCooldown <= 0f)
            {
                person.animator.SetTrigger(Person.animationParamTriggerIdleAnimation);
                // The int overload of Random.Range gives a whole number of seconds from 8 to 19.
                idleCooldown = Random.Range(8, 20);

                // Leaving is only checked when an idle plays, so it can happen up to one cooldown
                // after the maximum has passed.
                if (time > maxQueueTime)
                {
                    person.think(new Thought(I18N.GetString("I'm not going to wait any longer to get on {0}!", StationController.getAttraction().getCustomizedName()), Thought.Emotion.ANGRY, StationController.getAttraction()));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    // Leaving the queue gives the attraction a zero rating as well as a rejection.
                    StationController.getAttraction().receiveRating(0);
                    person.experienceLog.addExperience(new LeftQueueExperience(person.transform.position, StationController, time));
                    StationController.getAttraction().onGuestReject();
                } else if (!hasComplainedAboutWaitingTime)
                {
                    person.think(
                        new Thought(
                            I18N.GetString("I hope {0} will be worth the long queue time!",
                                StationController.getAttraction().getCustomizedName()), Thought.Emotion.SAD,
                            StationController.getAttraction()));
                    hasComplainedAboutWaitingTime = true;
                }
            }
        }

        // The tree only advances once the validation above has passed.
        base.tick(deltaTime);
    }

    /// <summary>
    /// Scores only path-to-attraction blocks. Queue blocks that aren't the end score 0, and a guest
    /// who is already queueing scores 1. Otherwise the attraction's own interest applies, unless
    /// the queue can't be entered or the guest has a cooldown on the attraction.
    /// </summary>
    public float calculateInterest(Block block, Person person)
    {
        var pathToAttraction = block as PathToAttraction;
        if (pathToAttraction == null)
            return 0;

        var queue = block as Queue;
        if ((queue != null) && (!queue.isEndOfQueue))
            return 0;

        // Already queueing
        if (person.currentBehaviour is QueueingBehaviour)
            return 1f;

        StationController stationController = ((PathToAttraction) block).getStationController();
        if (stationController == null)
            return 0f;

        Attraction attraction = stationController.getAttraction();
        if (attraction == null)
            return 0f;

        if (!attraction.queueCanBeEntered())
            return 0;

        if (person.hasCooldownOn(attraction))
            return 0;

        return attraction.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        // we are not switching the block if we are queueing...
        if (person.currentBehaviour is QueueingBehaviour)
            return false;

        // Triggers only on entry from a block that isn't a path to an attraction, so moving within
        // a queue doesn't re-run the checks.
        var currentBlock = person.currentBlock;
        if (currentBlock is PathToAttraction)
        {
            if (person.previousBlock is PathToAttraction) // make sure we are not entering from a different PathToAttraction
                return false;

            var queue = currentBlock as Queue;
            // Of the queue blocks, only the end of the queue triggers.
            if ((queue != null) && (!queue.isEndOfQueue))
                // Queue wont trigger on reach new block if it is the end of the queue
                return false;

            return true;
        }
        return false;
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person))
            return;

        StationController stationController = ((PathToAttraction) person.currentBlock).getStationController();
        if (stationController == null)
            return;

        Attraction attraction = stationController.getAttraction();

        if (attraction == null)
            return;

        //Person thats may have walked the whole queue?
        var currentBlock = person.currentBlock;
        // Crowding: with more than 3 people on the block and someone already queueing, the guest
        // is turned away if the last queuer is nearly still (speed under 0.1) or the block holds
        // more than 5.
        if((person.currentBlock.PeopleOnBlock > 3) && (stationController.queueingPeople.Count > 0))
        {
            if(stationController.queueingPeople[stationController.queueingPeople.Count-1].velocity.sqrMagnitude < 0.01f || currentBlock.PeopleOnBlock > 5)
            {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 60);
                return;
            }
        }

        // Take effect on queue attractivity?
        if (attraction.calculateIntensityBracketMatch(person) < 0.33f)
        {
            if (attraction.getIntensityRating() < person.MinIntensity)
            {
                person.think(new Thought(I18N.GetString("I want to go on something a bit more intense than {0}...", attraction.getCustomizedName()), Thought.Emotion.NEUTRAL, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 10*60);
                return;
            }

            if (attraction.getIntensityRating() > person.MaxIntensity)
            {
                person.think(new Thought(I18N.GetString("{0} looks too scary for me!", attraction.getCustomizedName()), Thought.Emotion.NEUTRAL, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 10*60);
                return;
            }
        }

        // Broken, unsafe, overpriced and unaffordable rides also count a rejection for the
        // attraction; intensity, rain, capacity and crowding refusals do not.
        if(attraction.isBroken())
        {
            person.think(new Thought(I18N.GetString("Too bad {0} is broken...", attraction.getCustomizedName()), Thought.Emotion.SAD, attraction));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(attraction, 180);
            attraction.onGuestReject();
            return;
        }

        if (attraction.getSafety() < 0.2f)
        {
            person.think(
                new Thought(I18N.GetString("I'm not going to risk my life on {0}!", attraction.getCustomizedName()), Thought.Emotion.ANGRY,
                    attraction));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(attraction, 300);
            attraction.onGuestReject();
            return;
        }
        
        // Take effect on price?
        float pricestatisfaction = person.calculatePriceStatisfaction(
            attraction.entranceFee,
            attraction.calculateValueFor(person));
        if (pricestatisfaction < 0.2f)
        {
            person.think(new Thought(I18N.GetString("I'm not paying that much for {0}!", attraction.getCustomizedName()),
                Thought.Emotion.ANGRY, attraction));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(attraction, 120);
            attraction.onGuestReject();
            return;
        }

        // Check money
        if (attraction.entranceFee > person.Money)
        {
            person.think(new Thought(I18N.GetString("I can't afford {0}.", attraction.getCustomizedName()),
                Thought.Emotion.NEUTRAL, attraction));
            person.neededMoreMoneyTimes++;
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(attraction, 60);
            attraction.onGuestReject();
            return;
        }

        Guest guest = person as Guest;
        if (GameController.Instance.park.weatherController.IsRaining)
        {
            // The chance to go anyway is the larger of 0.125 (0.2 with an umbrella) and the ride's
            // rain protection; e.g. a protection of 0.5 turns away half the guests, and an
            // umbrella with no protection turns away 80%.
            if ((Random.value > Mathf.Max(0.125f + (guest.ownsUmbrella ? 0.075f : 0f), attraction.getRainProtection())))
            {
                person.think(
                    new Thought(I18N.GetString("I'm not going on {0} while it's raining!", attraction.getCustomizedName()),
                        Thought.Emotion.NEUTRAL, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 120);
                return;
            }
        }

        if (!attraction.queueCanBeEntered())
        {
            // Products can be nonaccessible because there are too many people in the queue
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(attraction, 60);
            return;
        }
        
        // Assigned before the switch; Initialize calls onFailed when this field is null.
        StationController = stationController;

        // Start queueing then.
        person.instantlyChangeBehaviour<QueueingBehaviour>();
    }

    public override float getMinWalkingSpeed()
    {
	    // Queueing guests walk at no less than 1.75 times the base minimum speed.
	    return base.getMinWalkingSpeed() * 1.75f;
    }

    public override string getDescription()
    {
        // Elapsed queue time is formatted from ParkTime since startedQueueingAt.
        return I18N.GetString("Queueing for {0} since {1}", StationController.getAttraction().getCustomizedName(), TextUtility.formatTime(ParkInfo.ParkTime - startedQueueingAt));
    }

    public override float getTickDelta()
    {
        // Reports a fixed tick delta of 0.125 for this behaviour.
        return 0.125f;
    }
}
