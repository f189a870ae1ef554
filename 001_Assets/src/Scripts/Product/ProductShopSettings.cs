/*
 * Stores a product shop's ProductSettings by product reference name and writes them as a nested
 * dictionary under "productSettings". Loading only fills settings that already exist, so the shop
 * must create its entries before it deserializes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductShopSettings : ShopSettings
{
    public Dictionary<string, ProductSettings> productNameSettingsAssoc = new Dictionary<string, ProductSettings>();

    public ProductSettings getProductSettings(Product product)
    {
        // Throws KeyNotFoundException for a product without an entry.
        return productNameSettingsAssoc[product.getReferenceName()];
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        Dictionary<string, Dictionary<string, object>> productSettings
                = new Dictionary<string, Dictionary<string, object>>();
        foreach (KeyValuePair<string, ProductSettings> productSetting in productNameSettingsAssoc)
        {
            // Each product's settings become their own value dictionary, which ProductSettings
            // extends with its resource settings.
            productSettings[productSetting.Key] = Serializer.serialize(context, productSetting.Value);
        }
        values.Add("productSettings", productSettings);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // The "productSettings" key must be present, since the indexer throws when it is missing.
        Dictionary<string, object> productSettings = (Dictionary<string, object>) values["productSettings"];
        foreach (KeyValuePair<string, object> productSettingsEntry in productSettings)
        {
            // Stored entries are skipped with a warning when no prefab of that name exists or the
            // shop doesn't sell that product. Other entries are loaded into the existing settings
            // object.
            if (ScriptableSingleton<AssetManager>.Instance
                    .getPrefab<Product>(productSettingsEntry.Key) == null)
            {
                Debug.LogWarning("There's no product named " + productSettingsEntry.Key);

                continue;
            }

            if (!productNameSettingsAssoc.ContainsKey(productSettingsEntry.Key))
            {
                Debug.LogWarning("This shop has stored settings for a product named \""
                + productSettingsEntry.Key + "\" but it doesn't sell this product."
                );

                continue;
            }

            ProductSettings s = productNameSettingsAssoc[productSettingsEntry.Key];
            Serializer.deserialize(context, s, (Dictionary<string, object>) productSettingsEntry.Value);
        }
    }
}
