/*
 * Widens a station platform by creating one extra platform tile on each side. Each tile copies
 * this platform's serialization and preview flags, attraction and track segment before it
 * initializes. Killing the wide platform kills the extra tiles as well.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationPlatformWide : StationPlatform
{
	public StationPlatform stationPlatformTileGO;

	private List<StationPlatform> additionalPlatformTiles = new List<StationPlatform>();

	public override void Initialize()
	{
		base.Initialize();
		addPlatformTile(Vector3.right);
		addPlatformTile(-Vector3.right);
	}

	private void addPlatformTile(Vector3 localOffset)
	{
		StationPlatform stationPlatform = Object.Instantiate(stationPlatformTileGO);
		stationPlatform.transform.parent = base.transform;
		stationPlatform.transform.localRotation = Quaternion.identity;
		stationPlatform.dontSerialize = dontSerialize;
		stationPlatform.isPreview = isPreview;
		// Preview tiles do not register as blocks.
		stationPlatform.dontRegisterBlock = isPreview;
		stationPlatform.transform.localPosition = localOffset;
		stationPlatform.transform.position = stationPlatform.transform.position;
		stationPlatform.attraction = attraction;
		// The attraction and track segment are set before Initialize, because the tile routes its
		// controller lookup and destruction clicks through trackSegment.
		stationPlatform.trackSegment = trackSegment;
		stationPlatform.Initialize();
		additionalPlatformTiles.Add(stationPlatform);
	}

	protected override void onKill()
	{
		base.onKill();
		foreach (StationPlatform additionalPlatformTile in additionalPlatformTiles)
		{
			additionalPlatformTile.Kill();
		}
	}
}
