using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-product settings of one shop: price, colors, sales figures, predicted satisfaction and one
/// ResourceSettings per ingredient, keyed by the resource's reference name.
/// </summary>
public class ProductSettings : SerializedRawObject
{

	public Product product;

	/// <summary>
	/// If true, the product price will be synchronized with other shops having the same product.
	/// </summary>
	[Serialized]
	public bool synchronizedPrice = true;

	/// <summary>
	/// If no settings have been specified for a resource this is probably a mistake.
	/// </summary>
	public Dictionary<string, ResourceSettings> resourceNameSettingsAssoc = new Dictionary<string, ResourceSettings>();

	#region Delegates

	public delegate void OnColorsChangedHandler();

	public delegate void OnPriceChangedHandler();

	public delegate void OnSalesNumbersChangedHandler();

	/// <summary>
	/// This handler can be used to observe the predicted satisfaction rate of a product without having to spawn
	/// a real user of that product.
	/// </summary>
	/// <param name="newSatisfactionRate">The new predicted satisfaction rate of a product.</param>
	public delegate void OnSatisfactionChangedHandler(float newSatisfactionRate);

	public event OnColorsChangedHandler OnColorsChanged;

	public event OnPriceChangedHandler OnPriceChanged;

	public event OnSalesNumbersChangedHandler OnSalesNumbersChanged;

	public event OnSatisfactionChangedHandler OnSatisfactionChanged;

	#endregion

	/// <summary>
	/// The price of this product.
	/// </summary>
	[Serialized]
	public float price { get; private set; }

	/// <summary>
	/// The predicted satisfaction rate of this product. It is based on the rating of previous customers.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public float satisfactionRate { get; private set; }

	/// <summary>
	/// The sales numbers of this product. It stores the amounts of bought a product.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int salesNumbers { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public float profits { get; private set; }

	/// <summary>
	/// The balloon colors used for this product instance. Can be null to indicate that the first balloon color
	/// used by every product instance is random.
	/// </summary>
	[Serialized]
	public Color[] colors { get; private set; }

	public ProductSettings()
	{
		// Predicted satisfaction starts at the midpoint 0.5 until ratings move it.
		satisfactionRate = 0.5f;
	}

	public ResourceSettings getResourceSetting(Resource resource)
	{
		// Throws KeyNotFoundException if no settings were added for this resource's reference
		// name.
		return resourceNameSettingsAssoc[resource.getReferenceName()];
	}

	public void increaseSalesCount()
	{
		salesNumbers++;

		var settings = this;
		// Profit per sale is price minus the sum of percentage * costs over all ingredients; e.g.
		// price 2.0 with one ingredient at percentage 0.5 and costs 1.0 adds 1.5.
		float partsCostsPerProduct = 0f;
		foreach (var part in product.ingredients)
		{
			ResourceSettings productSettings = settings.getResourceSetting(part.resource);

			partsCostsPerProduct += productSettings.percentage * part.resource.costs;
		}

		profits += this.price - partsCostsPerProduct;

		if (OnSalesNumbersChanged != null)
		{
			OnSalesNumbersChanged();
		}
	}

	public void setPrice(float price)
	{
		// An unchanged price raises no event, so listeners only see real changes.
		if (this.price == price)
		{
			return;
		}

		this.price = price;

		if (OnPriceChanged != null)
		{
			OnPriceChanged();
		}
	}

	public void setColors(Color[] colors)
	{
		// Only null-to-null is skipped; any other assignment raises the event, even with equal
		// contents.
		if (colors == null &&
		    this.colors == null)
		{
			return;
		}

		this.colors = colors;

		if (OnColorsChanged != null)
		{
			OnColorsChanged();
		}
	}

	public void receiveRating(float satisfaction)
	{
		// Moving average where each rating weighs 5%; e.g. 0.5 followed by a rating of 1 gives
		// 0.525. The input is clamped to 0..1, so the rate stays within 0..1.
		satisfactionRate = (satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f);

		if (OnSatisfactionChanged != null)
		{
			OnSatisfactionChanged(satisfactionRate);
		}
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);

		Dictionary<string, Dictionary<string, object>> resourceSettings
				= new Dictionary<string, Dictionary<string, object>>();
		foreach (KeyValuePair<string, ResourceSettings> resourceSetting in resourceNameSettingsAssoc)
		{
			// The dictionary carries no [Serialized] attribute, so each entry is written here by
			// hand under "resourceSettings".
			resourceSettings[resourceSetting.Key] = Serializer.serialize(context, resourceSetting.Value);
		}
		values.Add("resourceSettings", resourceSettings);
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// Throws if "resourceSettings" is absent. Entries only update settings that already exist;
		// stored names this product doesn't use are skipped with a warning.
		Dictionary<string, object> resourceSettings = (Dictionary<string, object>) values["resourceSettings"];
		foreach (KeyValuePair<string, object> resourceSettingsEntry in resourceSettings)
		{
			if (!resourceNameSettingsAssoc.ContainsKey(resourceSettingsEntry.Key))
			{
				Debug.LogWarning("This product has stored settings for a resource named \""
				                 + resourceSettingsEntry.Key + "\" that it doesn't contain."
				);

				continue;
			}

			if (ScriptableSingleton<AssetManager>.Instance
					.getReferenceableScriptableObject<Resource>(resourceSettingsEntry.Key) != null)
			{
				ResourceSettings s = resourceNameSettingsAssoc[resourceSettingsEntry.Key];
				Serializer.deserialize(context, s, (Dictionary<string, object>) resourceSettingsEntry.Value);
			}
			else
			{
				Debug.LogWarning("There's no resource named " + resourceSettingsEntry.Key);
			}
		}
	}
}
