/*
 * Employee that hauls resource deliveries to their destination. While a ResourceDelivery is the
 * carried item, the crate is shown on crateAttachment and the carrying animation overrides hand
 * poses. Delivering also halves the walking distance before tiredness. Each raiseCratesDelivered
 * call increments a counter that feeds the completed tasks text.
 */
using System.Collections.Generic;
using UnityEngine;

public class Handyman : Employee
{
    public Transform crateAttachment;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public int cratesDelivered { get; private set; }

    protected override void setupRequiredBehaviours()
    {
    }

    /// <summary>
    /// While delivering resources the haul tires the employee twice as fast: a base of 200 units
    /// becomes 100.
    /// </summary>
    public override int getUnitsToWalkUntilTired()
    {
        if (currentBehaviour is DeliverResourcesBehaviour)
        {
            return base.getUnitsToWalkUntilTired() / 2;
        }
        return base.getUnitsToWalkUntilTired();
    }

    public override void onChangeCarriedItem(Hand hand)
    {
        // A delivery bypasses the base hand handling: the crate is reparented and reset to the
        // attachment point, and both hand-carry animator flags are cleared.
        if (hand.ItemInHand is ResourceDelivery)
        {
            hand.ItemInHand.gameObject.SetActive(true);
            hand.ItemInHand.transform.parent = crateAttachment;
            hand.ItemInHand.transform.localPosition = Vector3.zero;
            hand.ItemInHand.transform.localRotation = Quaternion.identity;

            animator.SetBool(animationParamIsCarryingDelivery, true);
            animator.SetBool(animationParamIsCarryingItemInRightHand, false);
            animator.SetBool(animationParamIsCarryingItemInLeftHand, false);
        }
        else
        {
            animator.SetBool(animationParamIsCarryingDelivery, false);
            base.onChangeCarriedItem(hand);
        }
    }

    protected override List<string> getExposedTransforms()
    {
        List<string> list = base.getExposedTransforms();
        list.Add(crateAttachment.name);
        return list;
    }

    public void raiseCratesDelivered()
    {
        cratesDelivered++;
        raiseOnCompletedTasksStatChanged();
    }

    public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        // Avoids stepping from outside into a queue but still lets the employee move along one it
        // is already on.
        if (toBlock is Queue && !(fromBlock is Queue))
        {
            return true;
        }
        return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
    }

    public override string getCompletedTasksString()
    {
        string completedTasksString = I18N.GetString("Crates delivered: {0}", TextUtility.formatNumber(cratesDelivered));
        return completedTasksString;
    }

    public override string getJobName()
    {
        return I18N.GetString("Hauler");
    }
}
