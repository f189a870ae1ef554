/*
 * Crates on the pad live in a DeliveryStack centered on the tile. It is created lazily, and every
 * public method reaches it through getStack, so it exists even before Initialize. receiveDelivery
 * adds a crate and raises OnDeliveryReceived. Saving writes only the crates' ids, and loading
 * resolves those ids once deserialization has finished and feeds the crates back through
 * receiveDelivery. When the pad is killed, it detaches its crates and unregisters from the park.
 */
using System.Collections.Generic;
using UnityEngine;

// Tile where resource crates are piled up until they get dispatched or picked up by a handyman.
public class DeliveriesPad : Block
{
    public delegate void OnDeliveryReceivedHandler(ResourceDelivery delivery);

    public event OnDeliveryReceivedHandler OnDeliveryReceived;

    private DeliveryStack stack;

    public override void Initialize()
    {
        base.Initialize();

        DeliveryPalette palette = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.deliveryPaletteGO, transform);
        palette.transform.position = centerPosition;
        getStack();
    }

    public override void Start()
    {
        base.Start();

        // pads of depots only get crates from the deliveries building, all others receive the park's orders
        if (!isPreview && GetComponentInParent<Depot>() == null)
        {
            gameController.park.addDeliveriesPad(this);
        }
    }

    private DeliveryStack getStack()
    {
        if (stack == null)
        {
            stack = new DeliveryStack(centerPosition);
        }

        return stack;
    }

    public void setPickupPositionOverride(Vector3 pickupPosition)
    {
        // Goes through getStack so it also works before Initialize has created the stack.
        getStack().overridePickupPosition = true;
        getStack().pickupPosition = pickupPosition;
    }

    public void receiveDelivery(ResourceDelivery delivery)
    {
        getStack().addDelivery(delivery);

        if (OnDeliveryReceived != null)
        {
            OnDeliveryReceived(delivery);
        }
    }

    public void removeDelivery(ResourceDelivery delivery)
    {
        getStack().removeDelivery(delivery);
    }

    public List<ResourceDelivery> getDeliveries()
    {
        return getStack().getDeliveries();
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        List<object> ids = new List<object>();
        foreach (ResourceDelivery delivery in getDeliveries())
        {
            ids.Add(delivery.getId());
        }
        values.Add("deliveries", ids);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        object ids;
        // A save without a deliveries entry loads as an empty pad.
        if (!values.TryGetValue("deliveries", out ids))
        {
            return;
        }

        // Resolving is deferred to the after-deserialization handlers, when referenced objects can
        // be looked up by id; ids that resolve to null are skipped.
        Deserializer.Instance.addAfterDeserializationHandler(() =>
        {
            foreach (object id in (List<object>) ids)
            {
                ResourceDelivery delivery = Deserializer.Instance.resolveReference<ResourceDelivery>((string) id);
                if (delivery != null)
                {
                    // Restoring through receiveDelivery also raises OnDeliveryReceived for each
                    // loaded crate.
                    receiveDelivery(delivery);
                }
            }
        });
    }

    protected override void onKill()
    {
        base.onKill();

        foreach (ResourceDelivery delivery in getDeliveries())
        {
            // Each crate is detached from its stack before the pad leaves the park's list.
            delivery.removeFromStack();
        }
        gameController.park.removeDeliveriesPad(this);
    }
}
