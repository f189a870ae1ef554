/*
 * Base plan that moves a person to the target vector, riding transport attractions along the way
 * when the path uses them. setupExpectedExperiences runs pathfinding once and turns each station
 * enter or exit node into an expected experience. LongTermPlan steps through that queue, and once
 * it is empty onNoExpectedExperiencesLeft walks the person to target. Subclasses set target in
 * setupPreconditions before this runs. Reaching it calls onReachedFinalDestination, and a
 * can't-reach report calls onPlanFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoToPlan : LongTermPlan {
    protected Vector3 target;

    public GoToPlan(Person person) : base(person) {}

    public GoToPlan(Person person, Vector3 target) : this(person) {
        this.target = target;
    }

    protected override Queue<ExpectedExperience> setupExpectedExperiences() {
        var expectedExperiences = new Queue<ExpectedExperience>();

        var pathfinding = new Pathfinding(person.transform.position, target, person);
        pathfinding.canUseTransportRides = true;
        pathfinding.run();

        // A null path fails the plan. onPlanFailed marks the plan failed, so Initialize ignores
        // the empty queue returned here.
        if (pathfinding.path == null) {
            onPlanFailed();
            return expectedExperiences;
        }

        // Iterates from the last index down to 0, so the queue holds station nodes in reverse
        // index order. Other nodes add nothing, so a walking-only path gives an empty queue.
        for (int i = pathfinding.path.Count - 1; i >= 0; --i) {
            Pathfinding.PathNode node = pathfinding.path[i];
            if (node is Pathfinding.SpecialPathNode && node is Pathfinding.StationPathNode) {
                Pathfinding.StationPathNode stationNode = node as Pathfinding.StationPathNode;
                if (stationNode.enter) {
                    var goToAttractionEnterPos = new ExpectedExperience();
                    // Adding 0.5 on x and z moves to the tile center: a node at (3, 1, 7) gives
                    // (3.5, 1, 7.5).
                    Vector3 enterPosition = new Vector3(stationNode.x + 0.5f, stationNode.y, stationNode.z + 0.5f);
                    goToAttractionEnterPos.experience = new EnteredAttractionExperience(enterPosition, stationNode.stationController);
                    // stationNode and enterPosition are declared inside the loop, so each closure
                    // captures its own values. On start the person walks to the entrance; on
                    // arrival it switches to queueing at that station controller and advances the
                    // plan.
                    goToAttractionEnterPos.onStartedTakeAction = () => {
                        var goToPositionBehaviour = person.getBehaviour<GoToLocationBehaviour>();
                        goToPositionBehaviour.targetPosition = enterPosition;
                        person.changeBehaviour(goToPositionBehaviour);
                        goToPositionBehaviour.addOnReachedLocationHandler((Vector3 location) => {
                            var queueingBehaviour = person.getBehaviour<QueueingBehaviour>();
                            queueingBehaviour.StationController = stationNode.stationController;
                            person.changeBehaviour(queueingBehaviour);
                            advance();
                        });
                    };
                    expectedExperiences.Enqueue(goToAttractionEnterPos);
                }
                else {  // from ride
                    var leftAttraction = new ExpectedExperience();
                    Vector3 exitPosition = Vector3.zero;
                    leftAttraction.experience = new LeftAttractionExperience(exitPosition, stationNode.stationController);
                    // While this exit is the expected step, any behaviour change to something
                    // other than roaming, or one that leaves the person off the station's exit
                    // block, fails the plan.
                    leftAttraction.OnBehaviourChanged = (PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour) => {
                        if (!(newBehaviour is RoamingBehaviour)) {
                            onPlanFailed();
                        }
                        if (person.currentBlock != stationNode.stationController.getExit()) {
                            onPlanFailed();
                        }
                    };
                    expectedExperiences.Enqueue(leftAttraction);
                }
            }
        }
        return expectedExperiences;
    }

    protected override void onNoExpectedExperiencesLeft() {
        var goToPositionBehaviour = person.getBehaviour<GoToLocationBehaviour>();
        goToPositionBehaviour.targetPosition = target;
        person.changeBehaviour(goToPositionBehaviour);
        goToPositionBehaviour.addOnReachedLocationHandler(onReachedFinalDestination);
        goToPositionBehaviour.addOnCantReachLocationHandler(onPlanFailed);
    }

    public override string getDescription() {
        return I18N.GetString("Heading somewhere...");
    }

    public override PersonStatus getStatus() {
        var status = base.getStatus();
        status.buttons = new PersonStatusButton[] { new PersonStatusButton(
            ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToTarget) };
        return status;
    }

    private void panToTarget() {
        GameController.Instance.cameraController.panTo(target);
    }

    protected virtual void onReachedFinalDestination(Vector3 targetPosition) {
        onPlanFinished();
    }
}
