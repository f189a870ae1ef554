/// <summary>
/// Graphs train speed along a tracked ride. Each segment's label sits at its end pivot and shows
/// the last speed sample through formatVelocity, and the ride's maxVelocity caps the scale. No
/// getMinValue override is given, so the lower bound comes from the base class.
/// </summary>
public class VisualizeVelocity : TrackedRideStatVisualizer
{
	protected override void updateVisualization (TrackSegment4 segment, TrackSegment4 previousSegment, ref TrackedRideStatVisualizer.DataPoint dataPoint)
	{
		base.updateVisualization (segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot (segment.getPoint (1.0f), segment.getNormal (1.0f));

		// The text is only set when the segment has at least one speed sample.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatVelocity (getDataPointValue (segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]), 2);
		}
	}

	protected override float getDataPointValue (TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.velocity;
	}

	protected override float getMaxValue (TrackSegment4 segment)
	{
		return segment.track.TrackedRide.stats.maxVelocity;
	}

	protected override void updateStatLabel ()
	{
		statLabel.text.text = I18N.GetString ("Velocity");
		statLabel.secondaryText.text = I18N.GetString ("Max: {0}", TextUtility.formatVelocity (trackedRide.stats.maxVelocity, 2));
	}
}
