/*
 * A roaming mechanic on a path with vandalized objects is switched here by onReachNewBlock.
 * Initialize picks one attachment on the current path. The tree walks next to it, plays the repair
 * animation for repairDuration seconds, then repairs the attachment and raises the mechanic's
 * statistic.
 */
using UnityEngine;

/// <summary>
/// A mechanic repairs a vandalized object standing on the path he's walking on.
/// </summary>
public class RepairVandalizedPathAttachmentBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private const float repairDuration = 3f;

    private PathAttachment attachment;

    protected override BehaviourTree.Node setupTree()
    {
        // Both delegates capture this countdown; the start delegate resets it to 3 seconds each
        // time the repair node begins.
        float remainingTime = 0f;
        return new BehaviourTree.Sequence(
            new WalkToPositionAction("attachmentPosition", 0.2f),
            new DelegateAction((deltaTime, dataContext) => {
                remainingTime -= deltaTime;
                if (remainingTime > 0f)
                    return BehaviourTree.Node.Result.RUNNING;
                // The check runs after the wait. An attachment that is gone or no longer
                // vandalized makes the node fail, with no repair and no statistic.
                if (attachment == null || !attachment.hasBeenVandalized)
                    return BehaviourTree.Node.Result.FAILED;
                attachment.repair();
                ((Mechanic) person).raisePathAttachmentsRepaired();
                return BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                remainingTime = repairDuration;
                person.velocity = Vector3.zero;
                person.setAnimationSpeedFromWalkingSpeed(0f);
                person.animator.Play(Mechanic.animationRepairingPathAttachment);
            })
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        attachment = (path != null) ? path.getVandalizedAttachment() : null;
        if (attachment == null)
        {
            // Without an attachment the behaviour fails at once and no walk target is set.
            onFailed();
            return;
        }

        dataContext.set("attachmentPosition", path.makeValidWalkToPosition(person.transform.position, attachment.transform.position));
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        // Uses the path's vandalized count, not a specific attachment; Initialize then looks the
        // attachment up.
        return path != null && person.currentBehaviour is RoamingBehaviour && path.vandalizedObjectsCount > 0;
    }

    public void onReachNewBlock(Person person)
    {
        if (enforceTriggerOnReachNewBlock(person))
            person.instantlyChangeBehaviour<RepairVandalizedPathAttachmentBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Repairing a vandalized object");
    }
}
