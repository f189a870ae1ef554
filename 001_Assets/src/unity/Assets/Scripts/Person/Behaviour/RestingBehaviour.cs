/*
 * The tree only walks the guest to a reserved seat. onFinished then seats them and sets sitting,
 * after which tick bypasses the tree and drains tiredness until the guest leaves for roaming.
 */
using UnityEngine;

/// <summary>
/// A tired guest walks to a free seat of a bench on the current path and sits there until rested.
/// </summary>
public class RestingBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private const float tirednessThresholdWantsToRest = 0.6f;
    /// <summary>
    /// Tiredness drops by 1/60 per second while sitting.
    /// </summary>
    private const float restingDuration = 60f;
    private const float maxRestingDuration = 120f;

    private Seat seat;
    private bool sitting;
    private float restedFor;

    protected override BehaviourTree.Node setupTree()
    {
        return new WalkToPositionAction("seatPosition", 0.1f);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        seat = (path != null) ? path.getFreeSeat() : null;
        if (seat == null)
        {
            onFailed();
            return;
        }

        // The seat is reserved before walking and freed in onChangeAwayFromThisBehaviour on every
        // exit.
        seat.reserve();
        sitting = false;
        restedFor = 0f;
        dataContext.set("seatPosition", path.makeValidWalkToPosition(person.transform.position, seat.transform.position));
    }

    public override void tick(float deltaTime)
    {
        if (!sitting)
        {
            // The tree runs only while walking to the seat.
            base.tick(deltaTime);
            return;
        }

        restedFor += deltaTime;
        person.Tiredness -= deltaTime / restingDuration;
        // Leaves once tiredness is at most 0.05 after more than 10 seconds, or after 120 seconds
        // regardless. Starting at 0.3, tiredness hits 0.05 after 15 seconds.
        if ((person.Tiredness <= 0.05f && restedFor > 10f) || restedFor > maxRestingDuration)
        {
            person.experienceLog.addExperience(new RestedExperience(person.transform.position));
            person.instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    protected override void onFinished()
    {
        // Reached the seat.
        seat.beOccupied(person);
        // base.onFinished is not called, so the person stays in this behaviour and sits.
        person.sitDownOn(seat);
        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
        sitting = true;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // The field is cleared before beFreed runs, so the seat cannot be freed twice.
        Seat leftSeat = seat;
        seat = null;
        sitting = false;
        if (leftSeat != null)
            leftSeat.beFreed();
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        // Only guests on roaming with no long-term plan, tiredness above 0.6 and a path that
        // allows resting qualify.
        return path != null && person.currentBehaviour is RoamingBehaviour && person.longTermPlan == null &&
               person.Tiredness > tirednessThresholdWantsToRest && path.canRestOn();
    }

    public void onReachNewBlock(Person person)
    {
        // Without a free seat the guest keeps roaming.
        if (!enforceTriggerOnReachNewBlock(person) || ((Path) person.currentBlock).getFreeSeat() == null)
            return;

        person.instantlyChangeBehaviour<RestingBehaviour>();
    }

    public override bool canBeInterrupted()
    {
        return true;
    }

    public override string getDescription()
    {
        return I18N.GetString("Resting");
    }
}
