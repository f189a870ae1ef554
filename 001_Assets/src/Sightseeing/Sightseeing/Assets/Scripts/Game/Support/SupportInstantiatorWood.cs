/*
 * Rather than spacing supports by distance, creates one wooden support for each tile the track
 * segment crosses. Each support gets the tile's world x and z, the lowest rail height on that tile
 * and the crossed tile sides, is parented under putMeshOnGO, and is then initialized.
 */
using UnityEngine;

public class WoodenSupportInstantiator : SupportInstantiator
{
	public GameObject supportGO;
	public Material supportMaterial;

	public override void instantiateSupports (MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		CrossedTiles crossedTiles = trackSegment.getCrossedTiles ();

		foreach (CrossedTileInfo crossedTileInfo in crossedTiles.crossedTilesInfo)
		{
			GameObject supportInstance = ((GameObject)Object.Instantiate (supportGO));
			// supportGO must carry a SupportWooden component. Its fields are filled before
			// Initialize runs createInstanceObject and build.
			SupportWooden supportWooden = supportInstance.GetComponent<SupportWooden> ();
			supportWooden.crossedSides = crossedTiles.getCrossedSides (crossedTileInfo.getWorldX (), crossedTileInfo.getWorldZ ());
			
			supportWooden.x = crossedTileInfo.getWorldX ();
			supportWooden.y = crossedTileInfo.getMinYOnRails ();
			supportWooden.z = crossedTileInfo.getWorldZ ();
			supportInstance.transform.parent = putMeshOnGO.transform;
			supportWooden.Initialize ();
		}
	}
}
