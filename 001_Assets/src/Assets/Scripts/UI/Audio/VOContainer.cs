/*
 * Asset grouping one FabricEvent reference per voice reaction, filled in through the inspector.
 */
using UnityEngine;

public class VOContainer : ScriptableObject
{
	public FabricEvent barf;

	public FabricEvent barfLong;

	public FabricEvent buildup;

	public FabricEvent cheer;

	public FabricEvent cough;

	public FabricEvent disappointed;

	public FabricEvent feelingSick;

	public FabricEvent gottaPee;

	public FabricEvent happy;

	public FabricEvent huh;

	public FabricEvent laugh;

	public FabricEvent murmur;

	public FabricEvent scream;
}
