/*
 * Keeps a per-resource amount keyed by reference name. Every overload funnels into the string
 * versions, and each change raises OnContentChanged. The dictionary is written and read by hand
 * under the key content.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Stock : SerializedRawObject
{
	public delegate void OnContentChangedHandler();

	/// <summary>
	/// Excluded from automatic serialization because serialize and deserialize handle it
	/// themselves.
	/// </summary>
	[NonSerialized]
	public Dictionary<string, float> resourceNameContentAssoc = new Dictionary<string, float>();

	public event OnContentChangedHandler OnContentChanged;

	public void modify(ScriptableObjectPrefab resourcePrefab, float amount)
	{
		modify(ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName(resourcePrefab), amount);
	}

	public void modify(Resource resource, float amount)
	{
		modify(resource.getReferenceName(), amount);
	}

	/// <summary>
	/// A missing name starts at 0. Amounts are added without clamping, so negative amounts lower
	/// the stored value and can take it below zero.
	/// </summary>
	public void modify(string resourceName, float amount)
	{
		float storedAmount = 0f;
		if (resourceNameContentAssoc.ContainsKey(resourceName))
		{
			storedAmount = resourceNameContentAssoc[resourceName];
		}
		storedAmount += amount;
		resourceNameContentAssoc[resourceName] = storedAmount;
		if (this.OnContentChanged != null)
		{
			this.OnContentChanged();
		}
	}

	public float getAmount(ScriptableObjectPrefab resourcePrefab)
	{
		return getAmount(ScriptableSingleton<AssetManager>.Instance.resolveScriptableObjectName(resourcePrefab));
	}

	public float getAmount(Resource resource)
	{
		return getAmount(resource.getReferenceName());
	}

	public float getAmount(string resourceName)
	{
		if (!resourceNameContentAssoc.ContainsKey(resourceName))
		{
			return 0f;
		}
		return resourceNameContentAssoc[resourceName];
	}

	/// <summary>
	/// A zero or negative request is always satisfied without a lookup.
	/// </summary>
	public bool containsEnough(Resource resource, float amount)
	{
		if (amount <= 0f)
		{
			return true;
		}
		return getAmount(resource) >= amount;
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		values.Add("content", resourceNameContentAssoc);
	}

	/// <summary>
	/// Merges saved entries into the current dictionary. Each value is expected as a boxed double
	/// and narrowed to float, and names with no matching Resource asset are skipped with a warning.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		Dictionary<string, object> savedContent = (Dictionary<string, object>)values["content"];
		foreach (string resourceName in savedContent.Keys)
		{
			if (ScriptableSingleton<AssetManager>.Instance.getReferenceableScriptableObject<Resource>(resourceName) != null)
			{
				resourceNameContentAssoc[resourceName] = (float)(double)savedContent[resourceName];
			}
			else
			{
				Debug.LogWarning("There's no resource named " + resourceName);
			}
		}
	}
}
