/*
 * Behaviour-tree action in which a mechanic plays a maintenance animation for a time set by the
 * attraction's safety, repairs the attraction and credits the mechanic. It starts the animation in
 * initialize and clears its bool when the time runs out. It repairs only after the animator has
 * entered the tagged state and left it.
 */
using UnityEngine;

public class MaintainAttractionAction : BehaviourTree.Node {

    string inAttraction;

    bool startedAnimation;

    Person person;

    Attraction attraction;

    float remainingDuration;

    public MaintainAttractionAction(string inAttraction) {
        this.inAttraction = inAttraction;
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {
        base.initialize(dataContext);
		
		person = dataContext.person;
		attraction = dataContext.get<Attraction>(inAttraction);

		person.animator.SetTrigger(Mechanic.animationTriggerMaintainAttraction);
		person.animator.SetBool(Mechanic.animationIsMaintainingAttraction, true);

        // Mathf.Lerp clamps safety to 0–1. A safety of 0 gives 120 s, 1 gives 15 s and 0.5 gives
        // 67.5 s.
        remainingDuration = Mathf.Lerp(120.0f, 15.0f, attraction.getSafety());

		startedAnimation = false;
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

        if (attraction == null) {

            return Result.FAILED;
        }

        remainingDuration -= deltaTime;
        if (remainingDuration < 0) {
			// Clearing the bool lets the animator leave the maintenance state; run repairs once it
			// has done so.
			person.animator.SetBool(Mechanic.animationIsMaintainingAttraction, false);
		}

        if (person.animator.IsInOrTransitioningToTaggedState(Mechanic.animationLayerIndexOneOffAnimations, Mechanic.animationTagMaintainingAttraction)) {

            startedAnimation = true;

            return Result.RUNNING;
        }

        // Before the animator reaches the state, nothing is repaired, which stops a repair on the
        // first frames.
        if (!startedAnimation) {
            return Result.RUNNING;
        }

        attraction.repair();

        Mechanic mechanic = person as Mechanic;

        if (mechanic != null) {

            mechanic.raiseRidesMaintained();
        }

        return Result.SUCCESS;
    }
}
