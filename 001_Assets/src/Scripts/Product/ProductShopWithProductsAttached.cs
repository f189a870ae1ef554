using System.Collections.Generic;
using UnityEngine;

// product shops that have products attached to them, i.e. a balloons shop
public class ProductShopWithProductsAttached : ProductShop
{
    /// <summary>
    /// Products currently attached to the shop; they are killed with a dontSerialize shop.
    /// </summary>
    private List<Product> attachedProducts = new List<Product>();

    public override void Initialize()
    {
        base.Initialize();

        if (!GameController.Instance.park.settings.resourcesEnabled || this.dontSerialize)
        {
            for (int i = 0; i < 10; ++i)
            {
            }
        }

        // only add the initial balloons for blueprints and when not in SimLoader
        if (!dontSerialize)
        {
            updateBalloonCountBasedOnStockContent();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (dontSerialize)
        {
            // only set the balloons free if this is just a blueprint and they were never attached
            // to any real people.
            foreach (var product in attachedProducts)
            {
                product.Kill();
            }
        }
    }

    public override void onReceiveResourceDelivery(ResourceDelivery resourceDelivery)
    {
        // The base call adds the delivery to stock first, so the balloon count below sees the new
        // amount.
        base.onReceiveResourceDelivery(resourceDelivery);

        updateBalloonCountBasedOnStockContent();
    }

    private void updateBalloonCountBasedOnStockContent()
    {
        // The stock amount is a float, so a fractional amount counts up to the next whole balloon.
        float balloonsCount = stock.getAmount(ScriptableObjectPrefab.BalloonResource);
        for (var i = attachedProducts.Count; i < balloonsCount; ++i)
        {
        }
    }
}
