/*
 * Station track tile that behaves as a walkable platform: root object, station controller and
 * destruction clicks are all forwarded to its track segment. When decorators spawn, it rebuilds
 * its handrails on the left and right and reapplies the segment's custom colours.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StationPlatform : AttractionPlatform
{
	protected List<GameObject> handrails = new List<GameObject>();

	public Station trackSegment { get; set; }

	public override SerializedMonoBehaviour getRootObject()
	{
		// Returns null until a track segment is assigned.
		if (trackSegment == null)
		{
			return null;
		}
		return trackSegment.getRootObject();
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		spawnHandrails();
	}

	private void spawnHandrails()
	{
		// Existing rails are destroyed first, so respawning never stacks duplicates.
		foreach (GameObject handrail in handrails)
		{
			Object.Destroy(handrail);
		}
		handrails.Clear();
		spawnHandrail(base.transform.right);
		spawnHandrail(-base.transform.right);
		// Colours are reapplied so the newly created rails pick up the segment's custom colours.
		CustomColors component = trackSegment.GetComponent<CustomColors>();
		if (component != null)
		{
			component.apply();
		}
	}

	private void spawnHandrail(Vector3 direction)
	{
		// Nothing is spawned when the ride's mesh generator has no handrail prefab.
		if (!(trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO == null))
		{
			Block block = blockData.getBlock(base.transform.position + direction);
			// Leaves a side open when the block one unit away is an entrance, an exit or another
			// attraction platform.
			if (block == null || (!(block is Entrance) && !(block is Exit) && !(block is AttractionPlatform)))
			{
				GameObject gameObject = Object.Instantiate(trackSegment.track.TrackedRide.meshGenerator.stationHandRailGO);
				gameObject.transform.parent = base.transform;
				// The rail is placed at the stationHandrailOffset distance from the centre, raised
				// to the tile's top surface, and faces inward.
				gameObject.transform.position = centerPosition + direction * trackSegment.track.TrackedRide.meshGenerator.stationHandrailOffset + Vector3.up * getLocalTopSideY(Vector3.zero);
				gameObject.transform.forward = -direction;
				handrails.Add(gameObject);
			}
		}
	}

	public override StationController getStationController()
	{
		return trackSegment.stationController;
	}

	public override void onDestructionClick()
	{
		trackSegment.onDestructionClick();
	}
}
