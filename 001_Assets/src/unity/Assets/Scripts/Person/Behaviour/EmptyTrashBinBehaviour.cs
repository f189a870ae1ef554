/*
 * When a person on roaming reaches a path with a bin to empty, onReachNewBlock switches them here.
 * Initialize picks the bin and reserves it; the tree walks there, stands still for
 * emptyingDuration, then empties the bin and drops a trash bag. The reservation lasts until the
 * behaviour is left.
 */
using UnityEngine;

/// <summary>
/// A janitor empties a full trash bin on his path and leaves the trash bag there for transport out of the park.
/// </summary>
public class EmptyTrashBinBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private const float emptyingDuration = 2f;

    private TrashBin trashBin;

    protected override BehaviourTree.Node setupTree()
    {
        // Both delegates capture this variable. The start delegate resets it to 2 seconds; the run
        // delegate counts it down. At 0.25-second ticks, the first seven runs return RUNNING and
        // the eighth empties the bin.
        float remainingTime = 0f;
        return new BehaviourTree.Sequence(
            new WalkToPositionAction("binPosition", 0.2f),
            new DelegateAction((deltaTime, dataContext) => {
                remainingTime -= deltaTime;
                if (remainingTime > 0f)
                    return BehaviourTree.Node.Result.RUNNING;
                emptyTrashBin();
                return BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                remainingTime = emptyingDuration;
                person.velocity = Vector3.zero;
                person.setAnimationSpeedFromWalkingSpeed(0f);
            })
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        trashBin = (path != null) ? path.getTrashBinForEmptying() : null;
        if (trashBin == null)
        {
            // Returning here skips the reservation and leaves the data context without a bin
            // position.
            onFailed();
            return;
        }

        trashBin.reservedForEmptying = true;
        dataContext.set("binPosition", path.makeValidWalkToPosition(person.transform.position, trashBin.transform.position));
    }

    private void emptyTrashBin()
    {
        // A missing bin, or empty() reporting zero or less, produces neither the statistic nor a
        // bag.
        if (trashBin == null || trashBin.empty() <= 0f)
            return;

        ((Janitor) person).raiseTrashBinsEmptied();

        // The bag appears at the person's feet with a random rotation about the vertical axis.
        TrashBag trashBag = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrashBag>(Prefabs.TrashBag,
            person.transform.position, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
        trashBag.Initialize();
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        if (trashBin != null)
            trashBin.reservedForEmptying = false;
        // Clearing the field keeps a later leave from releasing the same bin twice.
        trashBin = null;
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        // The trigger only fires out of roaming, and only when this path has a bin ready for
        // emptying.
        return path != null && path.hasTrashBins() && person.currentBehaviour is RoamingBehaviour && path.getTrashBinForEmptying() != null;
    }

    public void onReachNewBlock(Person person)
    {
        if (enforceTriggerOnReachNewBlock(person))
            person.instantlyChangeBehaviour<EmptyTrashBinBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Emptying a trash bin");
    }
}
