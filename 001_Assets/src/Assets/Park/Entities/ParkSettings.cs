/// <summary>
/// Holds serialized per-park tuning values: moneyRangeMin and moneyRangeMax (0 and 1 by default), a
/// resourcesEnabled switch, maxGuestMultiplicator, and intensityMean plus five need multiplicators
/// that all default to 0.5.
/// </summary>
public class ParkSettings : SerializedRawObject
{
	[Serialized]
	public float moneyRangeMin;

	[Serialized]
	public bool resourcesEnabled = true;

	[Serialized]
	public float maxGuestMultiplicator = 1f;

	[Serialized]
	public float moneyRangeMax = 1f;

	[Serialized]
	public float intensityMean = 0.5f;

	[Serialized]
	public float happinessMultiplicator = 0.5f;

	[Serialized]
	public float hungerMultiplicator = 0.5f;

	[Serialized]
	public float thirstMultiplicator = 0.5f;

	[Serialized]
	public float tirednessMultiplicator = 0.5f;

	[Serialized]
	public float nauseaMultiplicator = 0.5f;
}
