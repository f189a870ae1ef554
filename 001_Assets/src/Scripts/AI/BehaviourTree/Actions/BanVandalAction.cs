/*
 * Behaviour-tree action in which a person bans a nearby guest or, if no guest was stored or it is
 * not within goalRange, plays a look-for-vandal animation and then fails. initialize chooses the
 * case and starts the matching animation once. run waits for the animator to enter that state and
 * then leave it before it decides the result.
 */
using UnityEngine;

public class BanVandalAction : BehaviourTree.Node {

	string inVandal;

	Person person;
	Guest vandal;

	float goalRange;

	bool canBan;

	bool startedAnimation;

	int animation;

    public BanVandalAction(string inVandal, float goalRange) {
        this.inVandal = inVandal;
		this.goalRange = goalRange;
    }

	public override void initialize(BehaviourTree.DataContext dataContext) {
		base.initialize(dataContext);
		
		vandal = dataContext.get<Guest>(inVandal);

		person = dataContext.person;

		startedAnimation = false;

		// The range test uses the distance at initialize only; a guest that moves away later is
		// still banned.
		canBan = (vandal != null) && (Vector3.Distance(vandal.currentPosition, person.currentPosition) < goalRange);

		if (canBan) {

			animation = Security.animationBanVandal;

		} else {

			animation = Security.animationLookForVandal;

		}

		person.animator.Play(animation);
		person.setAnimationSpeedFromWalkingSpeed(0f);

	}
	
	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {

		if (person.animator.IsInOrTransitioningToState(Person.animationLayerIndexBase, animation)) {

			startedAnimation = true;

			return Result.RUNNING;
		}

		// Without this, run would act in the frames before the animator begins the transition, and
		// the ban would come before the clip plays.
		if (!startedAnimation) {
			return Result.RUNNING;
		}

		if (!canBan || vandal == null) {

			return Result.FAILED;

		}
				
		vandal.setIsBanned(true);

		Security security = person as Security;

		if (security != null) {

			security.raiseVandalsCaught();
		}

        return Result.SUCCESS;
    }
}
