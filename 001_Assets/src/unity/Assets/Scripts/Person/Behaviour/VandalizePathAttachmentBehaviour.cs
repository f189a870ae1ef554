/*
 * Makes a very unhappy guest damage a path attachment. onReachNewBlock starts this behaviour only
 * for a roaming guest inside the park, with happiness under 0.15, on a path that offers an
 * attachment, and then only by chance. Initialize picks the attachment and a walk target on the
 * path beside it. The tree walks there, plays the smash animation for 1.5 seconds and vandalizes
 * the attachment, then acts innocent for 3 seconds. The innocent flag is cleared when the
 * behaviour is left.
 */
using UnityEngine;

/// <summary>
/// A very angry guest smashes something standing on the path, then acts as if nothing happened.
/// </summary>
public class VandalizePathAttachmentBehaviour : TreeBehaviour, OnReachNewBlockListener
{
    private const float happinessThresholdVandalizes = 0.15f;
    private const float vandalizeChance = 0.2f;

    private PathAttachment attachment;

    protected override BehaviourTree.Node setupTree()
    {
        // One countdown is captured by both delegate actions. Each action's start delegate resets
        // it, to 1.5 s and then 3 s, before its tick delegate counts it down.
        float remainingTime = 0f;
        return new BehaviourTree.Sequence(
            new WalkToPositionAction("attachmentPosition", 0.2f),
            new DelegateAction((deltaTime, dataContext) => {
                remainingTime -= deltaTime;
                if (remainingTime > 0f)
                    return BehaviourTree.Node.Result.RUNNING;
                // The attachment is checked again once the wait is over. A failure here ends the
                // sequence before the innocent act.
                if (attachment == null || !attachment.canBeVandalized())
                    return BehaviourTree.Node.Result.FAILED;
                attachment.vandalize();
                return BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                remainingTime = 1.5f;
                person.velocity = Vector3.zero;
                person.setAnimationSpeedFromWalkingSpeed(0f);
                person.animator.Play(Guest.animationSmash);
            }),
            new DelegateAction((deltaTime, dataContext) => {
                remainingTime -= deltaTime;
                return remainingTime > 0f ? BehaviourTree.Node.Result.RUNNING : BehaviourTree.Node.Result.SUCCESS;
            }, dataContext => {
                remainingTime = 3f;
                person.animator.SetBool(Guest.animationParamIsActingInnocent, true);
            })
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        Path path = person.currentBlock as Path;
        attachment = (path != null) ? path.getAttachmentToVandalize() : null;
        if (attachment == null)
        {
            // With no attachment to smash, the behaviour fails at once and no walk target is set.
            onFailed();
            return;
        }

        dataContext.set("attachmentPosition", path.makeValidWalkToPosition(person.transform.position, attachment.transform.position));
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        person.animator.SetBool(Guest.animationParamIsActingInnocent, false);
    }

    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        Path path = person.currentBlock as Path;
        Guest guest = person as Guest;
        return path != null && guest != null && guest.visitingState == Guest.VisitingState.IN_PARK &&
               person.currentBehaviour is RoamingBehaviour && person.Happiness < happinessThresholdVandalizes &&
               path.getAttachmentToVandalize() != null;
    }

    public void onReachNewBlock(Person person)
    {
        // The chance shrinks as tidiness rises: at tidiness 0.5 it is 0.2 × 0.5 = 0.1, and at
        // tidiness 0 it is 0.2.
        if (!enforceTriggerOnReachNewBlock(person) || Random.value > vandalizeChance * (1f - person.Tidiness))
            return;

        person.instantlyChangeBehaviour<VandalizePathAttachmentBehaviour>();
    }

    public override string getDescription()
    {
        return I18N.GetString("Walking around");
    }
}
