/*
 * Colours a tracked ride's segments by a stat and shows per-segment tooltips. Every 1.5 seconds
 * the update coroutine pushes the visualizer's material onto each segment under its tag, and where
 * that entry is active, updateVisualization fills the shader's 11-value array and the segment's
 * data point; subclasses supply values, range and label. Update shows a tooltip for the data point
 * nearest the mouse, and onDestroy removes the material entries, the tooltip and the label.
 */
using System.Collections;
using Parkitect.UI;
using UnityEngine;

public abstract class TrackedRideStatVisualizer : StatVisualizer
{
	public struct DataPoint
	{
		public Vector3 worldPosition;

		public string text;
	}

	public TrackedRide trackedRide;

	protected CoasterStatLabel statLabel;

	protected MaterialPropertyBlock materialPropertyBlock;

	private int previousTrackLength;

	/// <summary>
	/// One entry per track segment, indexed like trackSegments.
	/// </summary>
	private DataPoint[] dataPoints;

	/// <summary>
	/// -1 means no tooltip is shown.
	/// </summary>
	private int currentlyShownDataPoint = -1;

	private WorldTooltip dataPointTooltip;

	private int propertyMaxValue;

	private int propertyMinValue;

	private int propertyNeutralValue;

	private int propertyHasValues;

	private int propertyValues;

	protected override void initialize()
	{
		statLabel = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.coasterStatLabelGO);
		// The label is placed at the start point of the first segment, so the track needs at least
		// one segment.
		statLabel.transform.position = trackedRide.Track.trackSegments[0].getStartpoint();
		materialPropertyBlock = new MaterialPropertyBlock();
		propertyMaxValue = Shader.PropertyToID("MaxValue");
		propertyMinValue = Shader.PropertyToID("MinValue");
		propertyNeutralValue = Shader.PropertyToID("NeutralValue");
		propertyHasValues = Shader.PropertyToID("HasValues");
		propertyValues = Shader.PropertyToID("Values");
	}

	public override IEnumerator update()
	{
		// The first pass waits until the current frame has finished.
		yield return new WaitForEndOfFrame();
		while (true)
		{
			// Reallocated only when the segment count changes; otherwise entries keep their values
			// between passes.
			if (previousTrackLength != trackedRide.Track.trackSegments.Count)
			{
				dataPoints = new DataPoint[trackedRide.Track.trackSegments.Count];
			}
			previousTrackLength = trackedRide.Track.trackSegments.Count;
			TrackSegment4 previousSegment = null;
			for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
			{
				TrackSegment4 trackSegment = trackedRide.Track.trackSegments[i];
				MaterialReplacementManager materialReplacementManager = trackSegment.GetComponent<MaterialReplacementManager>();
				MaterialReplacementManager.ReplacementEntry replacementEntry = null;
				if (materialReplacementManager != null)
				{
					replacementEntry = materialReplacementManager.getReplacementEntry(visualizerTag);
				}
				else
				{
					materialReplacementManager = trackSegment.gameObject.AddComponent<MaterialReplacementManager>();
				}
				bool hasEntry = replacementEntry != null;
				// The material is pushed once per segment and tag; later passes find the existing
				// entry.
				if (!hasEntry)
				{
					replacementEntry = materialReplacementManager.pushReplacementMaterial(material, null, visualizerTag);
				}
				// Segments whose active replacement is another entry are skipped, and their data
				// point is left as it was.
				if (materialReplacementManager.getActiveReplacementEntry() == replacementEntry)
				{
					updateVisualization(trackSegment, previousSegment, ref dataPoints[i]);
				}
				// previousSegment advances even past skipped segments, so each segment starts from
				// its real neighbour.
				previousSegment = trackSegment;
			}
			updateStatLabel();
			yield return new WaitForSeconds(1.5f);
		}
	}

	protected override void onDestroy()
	{
		if (trackedRide != null && trackedRide.Track != null)
		{
			foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
			{
				// Destroyed segments compare equal to null under Unity's overloaded operator and
				// are skipped.
				if (!(trackSegment == null))
				{
					Utility.destroyMaterialManager(trackSegment.transform, visualizerTag, false);
				}
			}
		}
		if (dataPointTooltip != null)
		{
			dataPointTooltip.kill();
		}
		Object.Destroy(statLabel.gameObject);
	}

	protected abstract void updateStatLabel();

	private void Update()
	{
		if (dataPoints == null)
		{
			return;
		}
		// Finds the data point nearest the mouse on screen by squared pixel distance.
		int closestIndex = 0;
		float closestDistance = float.MaxValue;
		for (int i = 0; i < dataPoints.Length; i++)
		{
			DataPoint dataPoint = dataPoints[i];
			Vector2 screenPosition = Camera.main.WorldToScreenPoint(dataPoint.worldPosition);
			float sqrMagnitude = ((Vector2)Input.mousePosition - screenPosition).sqrMagnitude;
			if (sqrMagnitude < closestDistance)
			{
				closestIndex = i;
				closestDistance = sqrMagnitude;
			}
		}
		// 625 is 25 squared, so a tooltip needs the mouse within 25 pixels and not over UI.
		if (closestDistance > 625f || UIUtility.isMouseOverUIElement())
		{
			closestIndex = -1;
		}
		// The tooltip is rebuilt only when the nearest point changes; the old one is killed first.
		if (closestIndex != currentlyShownDataPoint)
		{
			currentlyShownDataPoint = closestIndex;
			if (dataPointTooltip != null)
			{
				dataPointTooltip.kill();
			}
			if (closestIndex >= 0)
			{
				DataPoint closestPoint = dataPoints[closestIndex];
				dataPointTooltip = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
				dataPointTooltip.setData(closestPoint.worldPosition, closestPoint.text);
				dataPointTooltip.show();
			}
		}
	}

	protected abstract float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint);

	protected abstract float getMaxValue(TrackSegment4 segment);

	protected virtual float getMinValue(TrackSegment4 segment)
	{
		// By default the minimum equals the maximum value; VisualizeAirtime overrides it with -1.
		return getMaxValue(segment);
	}

	protected virtual float getNeutralValue(TrackSegment4 segment)
	{
		return 0f;
	}

	protected virtual void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		// Segments without stats data keep their previous property block and data point.
		if (segment.statsDataPoints.Count <= 0)
		{
			return;
		}
		materialPropertyBlock.SetFloat(propertyMaxValue, getMaxValue(segment));
		materialPropertyBlock.SetFloat(propertyMinValue, getMinValue(segment));
		materialPropertyBlock.SetFloat(propertyNeutralValue, getNeutralValue(segment));
		materialPropertyBlock.SetFloat(propertyHasValues, 1f);
		int previousIndex = 0;
		float previousPosition = 0f;
		float previousValue = getDataPointValue(segment, segment.statsDataPoints[0]);
		// The first slot starts from the previous segment's last value when it has data, so the
		// two segments' values meet at the border.
		if (previousSegment != null && previousSegment.statsDataPoints.Count > 0)
		{
			previousValue = getDataPointValue(previousSegment, previousSegment.statsDataPoints[previousSegment.statsDataPoints.Count - 1]);
		}
		// Eleven samples at t = 0, 0.1 … 1 along the segment.
		float[] values = new float[11];
		values[0] = previousValue;
		for (int i = 0; i < segment.statsDataPoints.Count; i++)
		{
			TrackedRide.DataPoint statsPoint = segment.statsDataPoints[i];
			// Only the fractional part of t is used, mapped to 0–10; example: t 3.45 gives
			// position 4.5 and index 4.
			float fraction = statsPoint.t - Mathf.FloorToInt(statsPoint.t);
			float position = fraction * (float)(values.Length - 1);
			int index = Mathf.FloorToInt(position);
			// Fills each slot passed since the last data point by lerping between the two values;
			// example: position 2 with value 1, then 4.5 with value 2, gives slot 3 = 1.4 and slot
			// 4 = 1.8.
			for (int j = previousIndex + 1; j <= index; j++)
			{
				values[j] = Mathf.Lerp(previousValue, getDataPointValue(segment, statsPoint), Mathf.InverseLerp(previousPosition, position, j));
			}
			previousIndex = index;
			previousPosition = position;
			previousValue = getDataPointValue(segment, statsPoint);
		}
		// Slots after the last data point hold the segment's final value.
		for (int k = previousIndex + 1; k < values.Length; k++)
		{
			values[k] = getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]);
		}
		materialPropertyBlock.SetFloatArray(propertyValues, values);
		// The property block applies the values to this segment's renderer without changing the
		// shared material.
		segment.GetComponent<Renderer>().SetPropertyBlock(materialPropertyBlock);
	}
}
