/*
 * Experience of buying a product; only the product's name is stored, and the description shows
 * that name.
 */
using UnityEngine;

public class BoughtProductExperience : Experience
{
    [Serialized] public string productName;

    public BoughtProductExperience() : base()
    {
    }

    public BoughtProductExperience(Vector3 position, Product product) : base(position)
    {
        productName = product.getName();
    }

    public override string getDescription()
    {
        return I18N.GetString("Bought {0}", productName);
    }
}
