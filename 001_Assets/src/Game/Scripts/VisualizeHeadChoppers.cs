/*
 * Shows the ride's head chopper count on the stat label; every data point and maximum is 0, so
 * each segment gets the same flat values.
 */
using Parkitect.UI;
using UnityEngine;

public class VisualizeHeadChoppers : TrackedRideStatVisualizer
{
	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return 0f;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return 0f;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = "Headchoppers";
		statLabel.secondaryText.text = "Count: " + trackedRide.stats.headChoppers;
	}
}
