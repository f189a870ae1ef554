/*
 * A tracked ride in the coaster category. Serialized coasters re-run the track's head chopper
 * check every 180 seconds for as long as the coroutine runs.
 */
using System.Collections;
using UnityEngine;

public class Coaster : TrackedRide
{
	protected override void Reset()
	{
		base.Reset();
		categoryTag = "Attractions/Tracked Rides/Coaster";
	}

	public override void Start()
	{
		base.Start();
		if (!dontSerialize)
		{
			StartCoroutine(recalculateHeadChoppers());
		}
	}

	public IEnumerator recalculateHeadChoppers()
	{
		// The first check runs at Start, and each later one runs 180 seconds after the previous.
		while (true)
		{
			if (track != null)
			{
				track.triggerFindHeadChoppers();
			}
			yield return new WaitForSeconds(180f);
		}
	}
}
