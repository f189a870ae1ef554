/*
 * Serializable data for one path style, keyed by identifier: material, handrail objects, platform
 * tile mapper, platform-tile flag and sound events.
 */
using Fabric;
using UnityEngine;

[System.Serializable]
public class PathStyle
{
	public string identifier;
	
	public Material material;
	public GameObject handRailGO;
	public GameObject handRailRampGO;
	public PathTileMapper platformTileMapper;

	public bool spawnTilesOnPlatforms = true;

	public FabricEvent spawnSound;
	public FabricEvent spawnLastSound;
	public FabricEvent despawnSoundEvent;
}
