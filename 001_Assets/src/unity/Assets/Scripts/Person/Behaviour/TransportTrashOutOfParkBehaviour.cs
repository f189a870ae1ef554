/*
 * A janitor picks up the job's trash bag, takes the stack of available trash dumps and pops one.
 * The janitor then walks to that dump and drops the bag. If any step fails, a bag still carried is
 * put down where the janitor stands.
 */
using UnityEngine;

/// <summary>
/// A janitor picks up a trash bag and carries it to the closest reachable trash dump.
/// </summary>
public class TransportTrashOutOfParkBehaviour : ExecuteJobBehaviour
{
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("pickupPosition", "path"),
            new FollowBlockPathAction("path"),
            new PickupItemAction("trashBag"),
            new GetAvailableTrashDumpsStackAction("trashDumps"),
            new PopFromStackAction<Block>("trashDumps", "trashDump"),
            new TurnBlockIntoWalkToPositionAction("trashDump", "trashDumpPosition"),
            new FindBlockPathAction("trashDumpPosition", "trashDumpPath"),
            new FollowBlockPathAction("trashDumpPath"),
            new DropItemAction("trashBag")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        TrashBag trashBag = ((TransportTrashOutOfParkJob) job).trashBag;
        dataContext.set("trashBag", trashBag);
        dataContext.set("pickupPosition", trashBag.getPickupPosition());
    }

    protected override void onFailed()
    {
        // Don't walk away with the trash bag.
        TrashBag trashBag = dataContext != null ? dataContext.get<TrashBag>("trashBag") : null;
        if (trashBag != null && person.isInInventory(trashBag))
            person.removeFromInventory(trashBag, true);

        base.onFailed();
    }

    public override string getDescription()
    {
        return job.getDescription();
    }
}
