/*
 * Sends a worker to clean a toilet. Initialize reads the toilet from the CleanToiletJob and stores
 * it, with its center position, under the keys the tree's path and cleaning actions read.
 */
using UnityEngine;

public class CleanToiletBehaviour : ExecuteJobBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path"),
            new CleanToiletAction("toilet")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Toilet toilet = ((CleanToiletJob) job).toilet;
        dataContext.set("toilet", toilet);
        dataContext.set("targetPosition", toilet.centerPosition);
    }

    public override string getDescription()
    {
        return job.getDescription();
    }
}
