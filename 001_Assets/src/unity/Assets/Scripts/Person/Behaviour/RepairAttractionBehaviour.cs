/*
 * A mechanic walks to the exit the AttractionJob gives for repair, opens its gate, repairs the
 * attraction and closes the gate. The exit must not be null, since its center position becomes the
 * walk target.
 */
using UnityEngine;

/// <summary>
/// A mechanic walks to a broken attraction's exit and repairs it there.
/// </summary>
public class RepairAttractionBehaviour : ExecuteJobBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path"),
            new OpenAttractionGateAction("exit"),
            new RepairAttractionAction("attraction"),
            new CloseAttractionGateAction("exit")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        AttractionJob attractionJob = (AttractionJob) job;
        Exit exit = attractionJob.getAttractionExitForRepair();
        dataContext.set("attraction", attractionJob.attraction);
        dataContext.set("exit", exit);
        dataContext.set("targetPosition", exit.centerPosition);
    }

    public override string getDescription()
    {
        return job.getDescription();
    }
}
