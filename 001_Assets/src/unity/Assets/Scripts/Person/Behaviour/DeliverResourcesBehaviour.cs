using UnityEngine;

/// <summary>
/// A hauler picks up a crate of resources and carries it to the shop that ordered it.
/// </summary>
public class DeliverResourcesBehaviour : ExecuteJobBehaviour
{
    private ResourceDelivery resourceDelivery;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("pickupPosition", "path"),
            new FollowBlockPathAction("path"),
            new PickupItemAction("resourceDelivery"),
            new FindBlockPathAction("shopPosition", "shopPath"),
            new FollowBlockPathAction("shopPath")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        resourceDelivery = ((DeliveryJob) job).resourceDelivery;
        dataContext.set("resourceDelivery", resourceDelivery);
        dataContext.set("pickupPosition", resourceDelivery.getPickupPosition());
        dataContext.set("shopPosition", resourceDelivery.deliverTo.centerPosition);
    }

    protected override void onFinished()
    {
        ProductShop shop = resourceDelivery.deliverTo;
        person.removeFromInventory(resourceDelivery, false);
        if (shop != null)
        {
            shop.onReceiveResourceDelivery(resourceDelivery);
            ((Handyman) person).raiseCratesDelivered();
        }

        base.onFinished();
    }

    protected override void onFailed()
    {
        // Put the crate down where we are, someone else can pick it up from here.
        if (resourceDelivery != null && person.isInInventory(resourceDelivery))
            person.removeFromInventory(resourceDelivery, true);

        base.onFailed();
    }

    public override string getDescription()
    {
        return job.getDescription();
    }
}
