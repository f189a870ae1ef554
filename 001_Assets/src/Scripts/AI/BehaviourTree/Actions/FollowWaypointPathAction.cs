/*
 * Loop that pops positions from a stored waypoint path and walks to each within goalRange,
 * optionally avoiding people, until a child fails.
 */
using UnityEngine;

public class FollowWaypointPathAction : BehaviourTree.LoopUntilFail {

	string inPath;

    public FollowWaypointPathAction(string inPath, float goalRange, bool avoidPeople = true) : base(new BehaviourTree.Node[] {
        new PopPositionFromWaypointPath(inPath, "FollowWaypointPathAction_walkToPosition"),
        new WalkToPositionAction("FollowWaypointPathAction_walkToPosition", goalRange, false).setAvoidPeople(avoidPeople)
    }) {
		this.inPath = inPath;
    }
}
