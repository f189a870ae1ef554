/*
 * A non-destructible block that stands in for an attraction's boarding area. Its movement and
 * wandering checks keep guests inside the platforms and entrances of the same attraction.
 * Info-window and destruction clicks go to the attraction. Its walkable surface is fixed at
 * platformHeight.
 */
using UnityEngine;

public class AttractionPlatform : Block
{
	public Attraction attraction { get; set; }

	public float platformHeight = 0.35f;

	public float platformRampWaypointOffset;

	public GameObject platformRampGO;

	protected override void Awake()
	{
		// The platform cannot be destroyed on its own and is left out of serialization.
		base.Awake();
		setCanBeDestroyed(canBeDestroyed: false);
		dontSerialize = true;
	}

	public override SerializedMonoBehaviour getRootObject()
	{
		// With no attraction assigned there is no root object to return.
		if (attraction == null)
		{
			return null;
		}
		return attraction.getRootObject();
	}

	protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		// The base rule must pass first. After that, moves are allowed only onto an EntranceExit
		// or AttractionPlatform of the same attraction; any other block is refused.
		if (!base.canMoveFromThisTo(otherBlock, forward))
		{
			return false;
		}
		if (otherBlock is EntranceExit && (otherBlock as EntranceExit).attraction == attraction)
		{
			return true;
		}
		if (otherBlock is AttractionPlatform && (otherBlock as AttractionPlatform).attraction == attraction)
		{
			return true;
		}
		return false;
	}

	public override bool enforceGuestYPosition()
	{
		return false;
	}

	public override bool canPathThrough()
	{
		return false;
	}

	protected override bool canBeSplitByWalls()
	{
		return false;
	}

	public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
	{
		// Guests may wander onto a platform only from another platform, and then only if the base
		// check also allows it.
		if (!(fromBlock is AttractionPlatform))
		{
			return false;
		}
		return base.canBeWanderedOn(fromBlock, byPerson);
	}

	public virtual StationController getStationController()
	{
		// Takes the first station controller the attraction reports.
		return attraction.getStationControllers()[0];
	}

	public override void onOpenInfoWindow()
	{
		attraction.onOpenInfoWindow();
	}

	public override void onDestructionClick()
	{
		attraction.onDestructionClick();
	}

	public override float getLocalTopSideY(Vector3 atLocalPosition)
	{
		// The top surface is flat, so the height is the same at any local position.
		return platformHeight;
	}

	public override string getDebugInfo()
	{
		string text = base.getDebugInfo();
		if (getStationController() == null)
		{
			text += "\n\nNo StationController!";
		}
		return text;
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the platform's top edge one unit wide at platformHeight, plus two lines from its
		// ends down to the ramp waypoints at half a unit plus platformRampWaypointOffset to either
		// side.
		Gizmos.color = Color.white;
		Gizmos.DrawLine(base.transform.position + base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position - base.transform.right * 0.5f + base.transform.up * platformHeight);
		Gizmos.DrawLine(base.transform.position + base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position + base.transform.right * (0.5f + platformRampWaypointOffset));
		Gizmos.DrawLine(base.transform.position - base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position - base.transform.right * (0.5f + platformRampWaypointOffset));
	}
}
