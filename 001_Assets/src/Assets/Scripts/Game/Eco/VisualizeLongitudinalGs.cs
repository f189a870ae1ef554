/// <summary>
/// Graphs longitudinal G-force, the load along the direction of travel, over a tracked ride's
/// track. The base TrackedRideStatVisualizer calls updateVisualization for each segment, and this
/// override places the label at the segment's end pivot and prints its final sample. The ride's
/// minLongG and maxLongG bound the scale and fill the caption.
/// </summary>
public class VisualizeLongitudinalGs : TrackedRideStatVisualizer
{
	protected override void updateVisualization (TrackSegment4 segment, TrackSegment4 previousSegment, ref TrackedRideStatVisualizer.DataPoint dataPoint)
	{
		base.updateVisualization (segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot (segment.getPoint (1.0f), segment.getNormal (1.0f));

		// Count - 1 selects the last sample, which matches the label's position at the segment
		// end. An empty sample list leaves the text unset here.
		if (segment.statsDataPoints.Count > 0)
		{
			dataPoint.text = TextUtility.formatGs (getDataPointValue (segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
		}
	}

	protected override float getDataPointValue (TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return dataPoint.longG;
	}
		
	protected override float getMaxValue (TrackSegment4 segment)
	{
		return segment.track.TrackedRide.stats.maxLongG;
	}

	protected override float getMinValue (TrackSegment4 segment)
	{
		return segment.track.TrackedRide.stats.minLongG;
	}

	protected override void updateStatLabel ()
	{
		statLabel.text.text = I18N.GetString ("Longitudinal G-Forces");
		statLabel.secondaryText.text = I18N.GetString ("Min: {0} / Max: {1}", TextUtility.formatGs (trackedRide.stats.minLongG), TextUtility.formatGs (trackedRide.stats.maxLongG));
	}
}
