/*
 * Holds a serialized list of path styles plus an identifier lookup, which is built from that list
 * on first use and kept in step by register and unregister.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[System.Serializable]
public class PathStyleContainer
{
	public List<PathStyle> pathStyles = new List<PathStyle>();

	/// <summary>
	/// Not serialized, so after loading it is null and is rebuilt from pathStyles; identifiers in
	/// the list must be distinct, because Dictionary.Add throws on a repeat.
	/// </summary>
	[System.NonSerialized]
	private Dictionary<string, PathStyle> __pathStyleAssoc = null;
	
	private Dictionary<string, PathStyle> pathStyleAssoc
	{
		get
		{
			if (__pathStyleAssoc == null)
			{
				__pathStyleAssoc = new Dictionary<string, PathStyle>();
				foreach (PathStyle pathStyle in pathStyles)
				{
					__pathStyleAssoc.Add(pathStyle.identifier, pathStyle);
				}
			}

			return __pathStyleAssoc;
		}
	}
	
	public ReadOnlyCollection<PathStyle> getPathStyles()
	{
		return pathStyles.AsReadOnly();
	}
	
	public PathStyle getPathStyle(string identifier)
	{
		// A null or unknown identifier falls back to the first style, so the list must not be
		// empty.
		return identifier != null && pathStyleAssoc.ContainsKey(identifier) ? pathStyleAssoc[identifier] : pathStyles[0];
	}
	
	public void registerPathStyle(PathStyle pathStyle)
	{

		if (pathStyle.identifier == null)
		{
			Debug.LogError("Can't register path style - identifier property is null.");
			return;
		}
		
		// Registering an identifier that is already present replaces the old style rather than
		// keeping both.
		if (pathStyleAssoc.ContainsKey(pathStyle.identifier))
		{
			unregisterPathStyle(pathStyle.identifier);
		}

		pathStyles.Add(pathStyle);
		pathStyleAssoc.Add(pathStyle.identifier, pathStyle);
	}
	
	public void unregisterPathStyle(string pathStyleIdentifier)
	{
		unregisterPathStyle(pathStyleAssoc[pathStyleIdentifier]);
	}
	
	public void unregisterPathStyle(PathStyle pathStyle)
	{
		pathStyleAssoc.Remove(pathStyle.identifier);
		pathStyles.Remove(pathStyle);
	}
}
