using System;
using UnityEngine;

/// <summary>
/// Base for an employee doing one job. A finished job is reported to the job agency; a failure
/// rejects it.
/// </summary>
public abstract class ExecuteJobBehaviour : TreeBehaviour
{
    /// <summary>
    /// The job this person is going to do.
    /// </summary>
    [NonSerialized, SerializedReference]
    public Job job;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // Failing here skips base setup, so no removal handler is registered and the job is not
        // marked as being worked on.
        if (job == null || job.hasBecomeIrrelevant() || !job.canBeWorkedOn())
        {
            onFailed();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);

        // Event registering can't be set to a serialized method so we need to fix it after deserialization.
        job.OnRemoved += onJobRemoved;

        job.setBeingWorkedOnBy(person as Employee);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        if (job != null)
        {
            job.OnRemoved -= onJobRemoved;
            job.onNotBeingWorkedOnAnymore();
        }
    }

    private void onJobRemoved(bool finished)
    {
        // A finished removal is ignored here; onFinished reports completion.
        if (!finished)
        {
            // The job was cancelled externally. (This is not called if the person stopped working on it itself.)
            onFailed();
        }
    }

    protected override void onFinished()
    {
        base.onFinished();

        gameController.park.jobAgency.onJobFinished(job);
    }

    protected override void onFailed()
    {
        base.onFailed();

        // Every failure, including the entry checks above, rejects the job as IMPOSSIBLE.
        gameController.park.jobAgency.rejectJob((Employee) person, job,
            JobAgency.RejectionReason.IMPOSSIBLE);
    }
}
