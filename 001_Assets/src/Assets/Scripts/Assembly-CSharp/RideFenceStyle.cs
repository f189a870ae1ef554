/*
 * Keeps ride fence styles in a serialized list plus a lookup by identifier that is built lazily,
 * so a style can be fetched by list position or by identifier and registered or removed at
 * runtime. The dictionary is not serialized, so after loading it is rebuilt from the list on first
 * access. From then on, register and unregister update both collections together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class RideFenceStyleContainer
{
	/// <summary>
	/// Built from rideFenceStyles on first use. Dictionary.Add throws if two listed styles share an
	/// identifier or if one has a null identifier.
	/// </summary>
	private Dictionary<string, RideFenceStyle> rideFenceStyleAssoc
	{
		get
		{
			if (__rideFenceStyleAssoc == null)
			{
				__rideFenceStyleAssoc = new Dictionary<string, RideFenceStyle>();
				foreach (RideFenceStyle rideFenceStyle in rideFenceStyles)
				{
					__rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
				}
			}
			return __rideFenceStyleAssoc;
		}
	}

	[NonSerialized]
	private Dictionary<string, RideFenceStyle> __rideFenceStyleAssoc;

	public List<RideFenceStyle> rideFenceStyles = new List<RideFenceStyle>();

	public ReadOnlyCollection<RideFenceStyle> getRideFenceStyles()
	{
		return rideFenceStyles.AsReadOnly();
	}

	public RideFenceStyle getRideFenceStyle(string identifier)
	{
		// Null is checked first because ContainsKey throws on a null key; an unknown identifier
		// gives null.
		if (identifier != null && rideFenceStyleAssoc.ContainsKey(identifier))
		{
			return rideFenceStyleAssoc[identifier];
		}
		return null;
	}

	public RideFenceStyle getRideFenceStyle(int rideFenceStyleIndex)
	{
		if (rideFenceStyleIndex < 0 || rideFenceStyleIndex >= rideFenceStyles.Count)
		{
			return null;
		}
		return rideFenceStyles[rideFenceStyleIndex];
	}

	public void registerRideFenceStyle(RideFenceStyle rideFenceStyle)
	{
		if (rideFenceStyle.identifier == null)
		{
			Debug.LogError("Can't register ride fence style - identifier property is null.");
			return;
		}
		// Registering an identifier that already exists replaces the old style: it is removed from
		// both collections first, so the new style ends up at the end of the list.
		if (rideFenceStyleAssoc.ContainsKey(rideFenceStyle.identifier))
		{
			unregisterRideFenceStyle(rideFenceStyle.identifier);
		}
		rideFenceStyles.Add(rideFenceStyle);
		rideFenceStyleAssoc.Add(rideFenceStyle.identifier, rideFenceStyle);
	}

	public void unregisterRideFenceStyle(string rideFenceStyleIdentifier)
	{
		// The identifier must be registered, otherwise the dictionary indexer throws
		// KeyNotFoundException.
		unregisterRideFenceStyle(rideFenceStyleAssoc[rideFenceStyleIdentifier]);
	}

	public void unregisterRideFenceStyle(RideFenceStyle rideFenceStyle)
	{
		rideFenceStyleAssoc.Remove(rideFenceStyle.identifier);
		rideFenceStyles.Remove(rideFenceStyle);
	}
}
[Serializable]
public class RideFenceStyle
{
	public string identifier;

	public string name;

	public GameObject fenceGO;
}
