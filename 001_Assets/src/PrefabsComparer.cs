using System.Collections.Generic;

// Compares Prefabs values without boxing them, for dictionaries keyed by Prefabs.
public class PrefabsComparer : IEqualityComparer<Prefabs>
{
	public static readonly PrefabsComparer Instance = new PrefabsComparer();

	public bool Equals(Prefabs x, Prefabs y)
	{
		return x == y;
	}

	public int GetHashCode(Prefabs obj)
	{
		// The enum value itself is the hash, so equal values always hash equal.
		return (int)obj;
	}
}
