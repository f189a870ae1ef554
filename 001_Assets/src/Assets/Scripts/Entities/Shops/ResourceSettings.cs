using UnityEngine;

/// <summary>
/// Resource settings tell a shop what percentage a certain product will have of that resource and at what costs (defaultCosts * percentage).
/// </summary>
public class ResourceSettings : SerializedRawObject {
	
	public Resource resource;
	/// <summary>
	/// 1 means the full default amount. It scales each ingredient's effect in products from the
	/// shop.
	/// </summary>
	[Serialized]
	public float percentage = 1f;
	
	public ResourceSettings() {
	}
}
