/*
 * The default behaviour others return to. It loops forever: pick the next block, turn it into a
 * position, walk there, and let the long-term plan take over. It can be interrupted, and the
 * on-reach-block triggers of other behaviours only fire while it is current.
 */
using UnityEngine;

public class RoamingBehaviour : TreeBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Loop(
            new BehaviourTree.Sequence(
                new DecideNextWalkToBlockAction("block"),
                new TurnBlockIntoWalkToPositionAction("block", "position"),
                new WalkToPositionAction("position"),
                new TriggerLongTermPlanAction()
            )
        );
    }

    protected override void onFailed()
    {
        // Not standing on any block (anymore), so walk over the terrain until reaching one.
        person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
    }

    public override bool canBeInterrupted()
    {
        return true;
    }

    public override string getDescription()
    {
        return I18N.GetString("Walking around");
    }
}
