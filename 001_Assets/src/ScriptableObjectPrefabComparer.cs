using System.Collections.Generic;

// Compares ScriptableObjectPrefab values without boxing them, for dictionaries keyed by ScriptableObjectPrefab.
public class ScriptableObjectPrefabComparer : IEqualityComparer<ScriptableObjectPrefab>
{
	public static readonly ScriptableObjectPrefabComparer Instance = new ScriptableObjectPrefabComparer();

	public bool Equals(ScriptableObjectPrefab x, ScriptableObjectPrefab y)
	{
		return x == y;
	}

	public int GetHashCode(ScriptableObjectPrefab obj)
	{
		// The enum value itself is the hash, so equal values always hash equal.
		return (int)obj;
	}
}
