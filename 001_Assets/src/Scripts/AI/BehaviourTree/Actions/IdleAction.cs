/*
 * Behaviour-tree action that stops a person and waits a short time.
 */
using UnityEngine;

public class IdleAction : BehaviourTree.Node {

	float standingStartTime;
	float standingTimer;

	Person person;

    public IdleAction() {
    }

    public override void initialize(BehaviourTree.DataContext dataContext) {

		person = dataContext.person;

        // The start time is reset only when the person was moving, so repeated idles keep the time
        // they first stopped.
        if (person.velocity != Vector3.zero) { //person JUST stopped
			standingStartTime = ParkInfo.ParkTime;
        }

        person.velocity = Vector3.zero;
		person.setAnimationSpeedFromWalkingSpeed(0.0f);

		standingTimer = 20 * 0.01f; //no "standing still" exists, workaround

		float standingTimeBetweenActions = ParkInfo.ParkTime - standingStartTime;
        // After more than 2 units of park time standing, each idle lasts 1/3 instead of 0.2.
        if (standingTimeBetweenActions > 2) {
			standingTimer = 1.0f / 3.0f;
        }
    }

    protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
        standingTimer -= deltaTime;

		if (standingTimer > 0) {
			return Result.RUNNING;
		}

		return Result.SUCCESS;
    }
}
