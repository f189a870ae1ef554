/*
 * A mechanic walks to the exit chosen by the AttractionJob, opens its gate, runs the maintenance
 * action and closes the gate. Initialize sets every key these actions read.
 */
using UnityEngine;

/// <summary>
/// A mechanic walks to an attraction's exit and inspects the attraction there.
/// </summary>
public class MaintainAttractionBehaviour : ExecuteJobBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path"),
            new OpenAttractionGateAction("exit"),
            new MaintainAttractionAction("attraction"),
            new CloseAttractionGateAction("exit")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        AttractionJob attractionJob = (AttractionJob) job;
        // The exit must not be null, since its center position is read below.
        Exit exit = attractionJob.getAttractionExitForRepair();
        dataContext.set("attraction", attractionJob.attraction);
        dataContext.set("exit", exit);
        dataContext.set("targetPosition", exit.centerPosition);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // The flag is reset however the behaviour ends, so an interrupted maintenance does not
        // keep the animation playing.
        person.animator.SetBool(Mechanic.animationIsMaintainingAttraction, false);
    }

    public override string getDescription()
    {
        return job.getDescription();
    }
}
