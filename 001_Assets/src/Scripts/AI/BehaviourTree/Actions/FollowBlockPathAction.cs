/*
 * Loop that walks a stored block path. Each pass pops the next block, turns it into a position and
 * walks there.
 */
using UnityEngine;

public class FollowBlockPathAction : BehaviourTree.Loop {

    string inPath;

    public FollowBlockPathAction(string inPath) : base(new BehaviourTree.Node[] {
        new PopBlockFromBlockPathAction(inPath, "FollowBlockPathAction_walkToBlock"),
        new TurnBlockIntoWalkToPositionAction("FollowBlockPathAction_walkToBlock", "FollowBlockPathAction_walkToPosition"),
        new WalkToPositionAction("FollowBlockPathAction_walkToPosition", false)
    }) {
        this.inPath = inPath;
    }

    protected override Result getLoopResult(Result currentNodeResult) {
        if (currentNodeResult == Result.FAILED) {

            // A failed pop means the path is used up, so the loop succeeds; a failure in the
            // conversion or the walk fails it. Any other result keeps it running.
            if (!(actionSequence[currentAction] is PopBlockFromBlockPathAction)) {

                return Result.FAILED;
            }

            return Result.SUCCESS;
        }

        return Result.RUNNING;
    }
}
