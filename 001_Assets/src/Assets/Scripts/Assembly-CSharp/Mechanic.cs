/*
 * Mechanic employee that counts rides repaired, rides maintained and path attachments repaired,
 * and holds a wrench while doing repair work. Initialize and repair-type behaviours put the wrench
 * in hand, roaming leaves it as it is, and every other behaviour removes it. Pathing avoids
 * stepping from outside a queue into one. Each raise method increments a counter before firing the
 * completed-tasks notification.
 */
using UnityEngine;
using System.Collections;

public class Mechanic : Employee {
    [System.NonSerialized]
    public static readonly int animationTriggerRepairAttraction = Animator.StringToHash("TriggerRepairAttraction");
    [System.NonSerialized]
    public static readonly int animationTriggerMaintainAttraction = Animator.StringToHash("TriggerMaintainAttraction");
    [System.NonSerialized]
    public static readonly int animationIsMaintainingAttraction = Animator.StringToHash("IsMaintainingAttraction");
    [System.NonSerialized]
    public static readonly int animationRepairingAttraction = Animator.StringToHash("One-Off Animations Layer.RepairingAttraction");
    [System.NonSerialized]
    public static readonly int animationRepairingPathAttachment = Animator.StringToHash("One-Off Animations Layer.RepairingPathAttachment");
    [System.NonSerialized]
    public static readonly int animationTagMaintainingAttraction = Animator.StringToHash("MaintainingAttraction");
    /// <summary>
    /// Static, so each Mechanic's Awake writes the layer index from its own animator into this
    /// shared field.
    /// </summary>
    [System.NonSerialized]
    public static int animationLayerIndexOneOffAnimations;

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int ridesRepaired { get; private set; }

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int ridesMaintained { get; private set; }

    [DontSerializeIn(SerializationContext.Context.Scenario)]
    [Serialized]
    public int pathAttachmentsRepaired { get; private set; }

    protected override void Awake() {
        base.Awake();
        animationLayerIndexOneOffAnimations = animator.GetLayerIndex("One-Off Animations Layer");
    }

    public override void Initialize() {
        base.Initialize();
        enableWrench();
    }

    protected override void setupRequiredBehaviours() {
        getBehaviour<RepairVandalizedPathAttachmentBehaviour>();
    }

    public override void changeBehaviour(PersonBehaviour newBehaviour) {
        var newBehaviourType = newBehaviour.GetType();
        // Types are compared exactly, so subclasses of these behaviours do not count as repair
        // work and take the branches below.
        if (newBehaviourType == typeof(RepairAttractionBehaviour) ||
            newBehaviourType == typeof(MaintainAttractionBehaviour) ||
            newBehaviourType == typeof(RepairVandalizedPathAttachmentBehaviour)) {
            enableWrench();
        }
        else if (newBehaviourType != typeof(RoamingBehaviour)) {
            disableWrench();
        }
        base.changeBehaviour(newBehaviour);
    }

    public void enableWrench() {
        // Puts the wrench in hand without checking what is already held, unlike disableWrench,
        // which only clears a ToolItem.
        PutItemInHand(ScriptableSingleton<AssetManager>.Instance.wrenchGO.gameObject);
    }

    public void disableWrench() {
        // Clears the hand on the wrench asset's handSide only if it holds a ToolItem; any other
        // item stays.
        if (getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand is ToolItem) {
            getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand = null;
        }
    }

    public void raiseRidesMaintained() {
        ridesMaintained++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raiseRidesRepaired() {
        ridesRepaired++;
        raiseOnCompletedTasksStatChanged();
    }

    public void raisePathAttachmentsRepaired() {
        pathAttachmentsRepaired++;
        raiseOnCompletedTasksStatChanged();
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock) {
        // Entering a queue from a non-queue block is avoided, while moves between queue blocks
        // fall through to the base rule.
        if (toBlock is Queue && !(fromBlock is Queue)) {
            return true;
        }
        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    public override string getCompletedTasksString() {
        string str = I18N.GetString("Rides repaired: {0}", TextUtility.formatNumber(ridesRepaired));
        str += '\n' + I18N.GetString("Rides maintained: {0}", TextUtility.formatNumber(ridesMaintained));
        // Produces three newline-joined lines: rides repaired, rides maintained, then path
        // attachments listed as vandalized objects repaired.
        str += '\n' + I18N.GetString("Vandalized objects repaired: {0}", TextUtility.formatNumber(pathAttachmentsRepaired));
        return str;
    }

    public override string getJobName() {
        return I18N.GetString("Mechanic");
    }
}
