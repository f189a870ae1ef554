/*
 * Shows airtime per segment: samples with airtime take the segment's airtime and others 0, scaled
 * against the ride's largest segment airtime, with the total in the label.
 */
using UnityEngine;

public class VisualizeAirtime : TrackedRideStatVisualizer
{
	protected override void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		base.updateVisualization(segment, previousSegment, ref dataPoint);
		// The tooltip sits at the track pivot at the segment's end (t = 1) and shows its airtime
		// in seconds to two decimals.
		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot(segment.getPoint(1f), segment.getNormal(1f));
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatNumber(segment.airtime, 2) + " s";
		}
	}

	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		if (dataPoint.hasAirtime)
		{
			return segment.airtime;
		}
		return 0f;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return trackedRide.stats.maxSegmentAirtime;
	}

	protected override float getMinValue(TrackSegment4 segment)
	{
		return -1f;
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = "Airtime";
		statLabel.secondaryText.text = "Total: " + TextUtility.formatNumber(trackedRide.stats.airTime, 2) + " s";
	}
}
