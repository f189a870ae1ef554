/// <summary>
/// Marks where a tracked ride's nauseating direction changes occur. Each sample maps to 1 if it is
/// nauseating and 0 if not, against a fixed range of -1 to 1, and labels sit at each segment's end
/// pivot. The caption shows the ride's total count as plain, untranslated text.
/// </summary>
public class VisualizeNauseatingDirectionChanges : TrackedRideStatVisualizer
{
	protected override void updateVisualization (TrackSegment4 segment, TrackSegment4 previousSegment, ref TrackedRideStatVisualizer.DataPoint dataPoint)
	{
		base.updateVisualization (segment, previousSegment, ref dataPoint);

		dataPoint.worldPosition = segment.track.TrackedRide.meshGenerator.getTrackPivot (segment.getPoint (1.0f), segment.getNormal (1.0f));
	}

	protected override float getDataPointValue (TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		if (dataPoint.isNauseating)
		{
			return 1.0f;
		}
		else
		{
			return 0.0f;
		}
	}

	protected override float getMaxValue (TrackSegment4 segment)
	{
		return 1.0f;
	}

	protected override float getMinValue (TrackSegment4 segment)
	{
		return -1.0f;
	}

	protected override void updateStatLabel ()
	{
		statLabel.text.text = "Nauseating Direction Changes";
		statLabel.secondaryText.text = "Total: " + TextUtility.formatNumber (trackedRide.stats.nauseatingDirectionChanges);
	}
}
