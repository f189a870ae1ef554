/*
 * Behaviour-tree condition for a queueing person; SUCCESS means they must stay put and FAILED
 * means they may walk on. On each tick it also writes a speed limit to
 * WalkToPositionAction_speedLimit, from the distance to and speed of the person ahead in the
 * queue. The limit is 0 on the entrance block.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsQueueBlockedCondition : BehaviourTree.Node {
    
	const float minNextPersonDist = 0.3f;

    string inStationController;

	Person person;
	StationController stationController;

	Block nextBlock;

	public IsQueueBlockedCondition(string inStationController) {
		this.inStationController = inStationController;
	}

    public override void initialize(BehaviourTree.DataContext dataContext) {

		person = dataContext.person;
		stationController = dataContext.get<StationController>(inStationController);
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
        
		// Reset every tick, so a limit from an earlier tick never carries over.
		dataContext.set("WalkToPositionAction_speedLimit", float.MaxValue);

		int myPositionInQueue = stationController.getPositionInQueue(person);
        // Index 0 is the front of the queue, with nobody ahead.
        if (myPositionInQueue > 0) {
			Person nextPerson = stationController.queueingPeople[myPositionInQueue - 1];
            
            Queue personQueueBlock = nextPerson.currentBlock as Queue;
            Queue myQueueBlock = person.currentBlock as Queue;
            // The person is blocked when the one ahead stands on a queue block farther from the
            // entrance than their own.
            if (personQueueBlock != null && myQueueBlock != null
                && personQueueBlock.distanceToEntrance > myQueueBlock.distanceToEntrance) {
                return Result.SUCCESS;
            }
            
			Vector3 diff = nextPerson.transform.position - person.transform.position;
			float distance = diff.magnitude;

			if (distance < minNextPersonDist) {
				// Blocked when the person ahead is within 0.3 units and nearly still, with a speed
				// below about 0.22.
				if (nextPerson.velocity.sqrMagnitude < 0.05f) {
					return Result.SUCCESS;
				}
			}

			if (distance < 0.6f) {

				// Speed scales with the gap; at 0.3 units the limit is half the normal walking
				// speed.
				dataContext.set("WalkToPositionAction_speedLimit", person.getWalkingSpeed() * (distance / 0.6f));
			}

			if (nextPerson.currentBlock == person.currentBlock) {

				//special case: make people on the same Block not bump into each other (less fps demanding as I don't need to use physics)

				if (myQueueBlock != null) {

                    Queue next = myQueueBlock.getNextQueueTowardsEntrance();

                    if (next != null) {

                        Vector3 lineMiddle = person.currentBlock.centerPosition + (next.centerPosition - person.currentBlock.centerPosition) / 2;

                        Vector3 localPos1 = person.currentPosition - lineMiddle;
                        localPos1.y = 0;
                        float sqrMag1 = localPos1.sqrMagnitude;

                        Vector3 localPos2 = nextPerson.currentPosition - lineMiddle;
                        localPos2.y = 0;
                        float sqrMag2 = localPos2.sqrMagnitude;

                        // Being nearer than the person ahead to the midpoint toward the next block
                        // means this person is about to overtake them, so the limit is half that
                        // person's speed.
                        if (sqrMag1 < sqrMag2) {
							dataContext.set("WalkToPositionAction_speedLimit", nextPerson.velocity.magnitude * 0.5f); //try to adapt (one way would have been Vecor3.Lerp...)
						}
                    }

                }
            }

        }

		//if standing on entrance, stop walking and stop checking the shit
		if (person.currentBlock == stationController.getEntrance()) {
			dataContext.set("WalkToPositionAction_speedLimit", 0f);
			return Result.SUCCESS;
		}

		// A person already in the idle animation stays counted as blocked.
		if (person.animator.IsInOrTransitioningToTaggedState(Person.animationLayerIndexBase, Person.animationTagIdle)) {
			return Result.SUCCESS;
		}

		return Result.FAILED;
	}
}
