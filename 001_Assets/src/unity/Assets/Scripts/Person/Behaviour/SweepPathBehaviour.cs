/*
 * A janitor on roaming who reaches a dirty path is switched here. The loop picks and reserves the
 * next trash on that path, walks to it, and sweeps it for sweepDuration. It ends once no trash is
 * left, and a successful end raises the swept-footpaths statistic.
 */
using UnityEngine;

/// <summary>
/// A janitor sweeps up all the trash and vomit lying on the path he's standing on.
/// </summary>
public class SweepPathBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private const float sweepDuration = 1.5f;

    private Path path;
    private Trash trash;

    protected override BehaviourTree.Node setupTree()
    {
        float remainingTime = 0f;
        return new BehaviourTree.LoopUntilFail(
            new DelegateAction((deltaTime, dataContext) => {
                // With no trash left, this node fails and ends the loop.
                trash = (path != null) ? path.getTrash() : null;
                if (trash == null)
                    return BehaviourTree.Node.Result.FAILED;
                trash.reservedForCleaning = true;
                dataContext.set("trashPosition", path.makeValidWalkToPosition(person.transform.position, trash.transform.position));
                return BehaviourTree.Node.Result.SUCCESS;
            }),
            new WalkToPositionAction("trashPosition", 0.2f),
            new DelegateAction((deltaTime, dataContext) => {
                remainingTime -= deltaTime;
                if (remainingTime > 0f)
                    return BehaviourTree.Node.Result.RUNNING;
                // The animation flag is lowered before the trash is removed.
                person.animator.SetBool(Janitor.animationParamIsSweepingPath, false);
                path.removeTrash(trash);
                // Clearing the field keeps a later leave from releasing a removed trash.
                trash = null;
                return BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                // The sweep countdown is 1.5 seconds, six ticks at 0.25-second steps.
                remainingTime = sweepDuration;
                person.velocity = Vector3.zero;
                person.setAnimationSpeedFromWalkingSpeed(0f);
                person.animator.SetBool(Janitor.animationParamIsSweepingPath, true);
            })
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // The path is fixed at the start, so only trash on this path is swept.
        path = person.currentBlock as Path;
        ((Janitor) person).enableBroom();
    }

    protected override void onFinished()
    {
        ((Janitor) person).raiseFootpathsSwept();
        base.onFinished();
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // If the person leaves mid-sweep, the reservation is released and the sweeping flag
        // cleared.
        if (trash != null)
            trash.reservedForCleaning = false;
        trash = null;
        person.animator.SetBool(Janitor.animationParamIsSweepingPath, false);
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        // Requires the path to be dirty and to have trash to pick.
        return path != null && person.currentBehaviour is RoamingBehaviour && path.isDirty() && path.getTrash() != null;
    }

    public void onReachNewBlock(Person person)
    {
        if (enforceTriggerOnReachNewBlock(person))
            person.instantlyChangeBehaviour<SweepPathBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Sweeping the footpath");
    }
}
