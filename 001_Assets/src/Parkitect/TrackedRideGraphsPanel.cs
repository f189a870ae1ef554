/*
 * Plots one stat of a tracked ride over time as a line graph, and a dropdown picks the stat:
 * vertical G, optional lateral G, longitudinal G, airtime or velocity. Each choice is a nested
 * RideGraph that pulls its value from a data point, formats tooltips, sets y-axis rules and swaps
 * in a matching in-world stat visualizer. Two series share the graph: the previous run in grey,
 * and the current run, which Update extends each frame from the ride's live data points while
 * trimming previous-run points it has overtaken. When a new tracking run starts, the current
 * series becomes the previous one, and updateGraph rescales the axes after each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideGraphsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private WMG_Axis_Graph graph;
		[SerializeField] private Dropdown graphDropdown;
		private TrackedRide trackedRide;
		/// <summary>
		/// Time of the last plotted current-run point, used to skip data points less than 0.25 s
		/// after it.
		/// </summary>
		private float lastAddedDataPointTime;
		private WMG_Series currentRunSeries;
		private WMG_Series previousRunSeries;
		private RideGraph activeRideGraph;
		private TrackedRideStatVisualizer activeStatVisualizer;
		/// <summary>
		/// Bounds of all visible series points, recomputed by updateGraph and read by
		/// GForceRideGraph to size a symmetric y-axis.
		/// </summary>
		private float maxX;
		private float minX;
		private float maxY;
		private float minY;
		/// <summary>
		/// Filled in setObject in the same order as the dropdown options, so a dropdown index
		/// passed to onSelectGraph picks the matching graph.
		/// </summary>
		private List<TrackedRideGraphsPanel.RideGraph> rideGraphs = new List<TrackedRideGraphsPanel.RideGraph>();

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			trackedRide = attraction as TrackedRide;

			if (trackedRide == null)
			{
				gameObject.SetActive(false);
				return;
			}

			rideGraphs.Add(new VerticalGRideGraph(this));
			// The lateral graph is added only for rides that track lateral G, so dropdown indices
			// shift by one without it.
			if (trackedRide.statsTrackLatG)
			{
				rideGraphs.Add(new LateralGRideGraph(this));
			}
			rideGraphs.Add(new LongitudinalGRideGraph(this));
			rideGraphs.Add(new AirtimeRideGraph(this));
			rideGraphs.Add(new VelocityRideGraph(this));

			foreach (TrackedRideGraphsPanel.RideGraph rideGraph in rideGraphs)
			{
				graphDropdown.options.Add(new Dropdown.OptionData(rideGraph.getGraphName()));
			}

			graphDropdown.RefreshShownValue();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (previousRunSeries == null) //this is the first time this panel is enabled
			{
				graph.Init(); //reinit graph
				for (int i = graph.lineSeries.Count - 1; i >= 0; i--) //clean up graph
				{
					graph.deleteSeriesAt(i);
				}

				previousRunSeries = graph.addSeries();
				// Transparent point colors leave only the lines visible, and the previous run is
				// drawn in grey.
				previousRunSeries.pointColor = new Color(0f, 0f, 0f, 0f);
				previousRunSeries.lineColor = new Color(0.6f, 0.6f, 0.6f, 1f);
				
				currentRunSeries = graph.addSeries();
				currentRunSeries.pointColor = new Color(0f, 0f, 0f, 0f);
			}

			if (activeRideGraph == null)
			{
				// Re-enabling keeps the last selected graph, and enableGraph also recreates the
				// visualizer that OnDisable destroyed and reloads the previous run.
				enableGraph(rideGraphs[0]);
			}
			else
			{
				enableGraph(activeRideGraph);
			}

			trackedRide.OnNewStatsTrackingRunStarted += this.onNewTrackingRunStarted;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			if (activeStatVisualizer != null)
			{
				Destroy(activeStatVisualizer.gameObject);
			}

			trackedRide.OnNewStatsTrackingRunStarted -= this.onNewTrackingRunStarted;
		}

		void Update()
		{
			//add new data points to graph
			for (int i = currentRunSeries.pointValues.Count; i < trackedRide.statsDataPoints.Count; i++)
			{
				TrackedRide.DataPoint dataPoint = trackedRide.statsDataPoints[i];
				// Thins the data to at most one point per 0.25 s, and index 0 is always plotted.
				// Example: with the last point at 3.0 s, a point at 3.2 s is skipped and one at
				// 3.3 s is plotted.
				if ((dataPoint.time - lastAddedDataPointTime > 0.25f) || i == 0)
				{
					currentRunSeries.pointValues.Add(new Vector2(dataPoint.time, activeRideGraph.getGraphData(dataPoint)));
					lastAddedDataPointTime = dataPoint.time;

					//remove now outdated values
					for (int j = previousRunSeries.pointValues.Count - 2; j >= 0; j--)
					{
						if (previousRunSeries.pointValues[1].x < lastAddedDataPointTime)
						{
							previousRunSeries.pointValues.RemoveAt(0);
						}
						else
						{
							break;
						}
					}
				}
			}
			
			updateGraph();
		}

		void loadPreviousRunData()
		{
			//add all values from last run
			previousRunSeries.pointValues.Clear();

			// This local shadows the field, so reloading the previous run leaves the current run's
			// thinning state unchanged.
			float lastAddedDataPointTime = 0.0f;
			for (int i = 0; i < trackedRide.previousStatsDataPoints.Count; i++)
			{
				TrackedRide.DataPoint dataPoint = trackedRide.previousStatsDataPoints[i];
				if ((dataPoint.time - lastAddedDataPointTime > 0.25f) || i == 0)
				{
					previousRunSeries.pointValues.Add(new Vector2(dataPoint.time, activeRideGraph.getGraphData(dataPoint)));
					lastAddedDataPointTime = dataPoint.time;
				}
			}

			updateGraph();
		}

		private void onNewTrackingRunStarted()
		{
			//copy values from last run to new graph
			previousRunSeries.pointValues.SetList(currentRunSeries.pointValues.list);
			currentRunSeries.pointValues.Clear();
		}

		static string formatTime(int seconds)
		{
			// Formats seconds as minutes and seconds, both two digits. Example: 75 gives 01:15.
			return string.Format("{0:D2}:{1:D2}", seconds / 60, seconds % 60);
		}

		private void updateGraph()
		{
			// Bounds start at 0 to 1, so an empty or small data set still gives a nonzero range.
			maxX = 1f;
			maxY = 1f;
			minX = 0f;
			minY = 0f;

			//find maximum values of graph
			for (int i = 0; i < graph.lineSeries.Count; i++)
			{
				if (!graph.lineSeries[i].activeInHierarchy)
				{
					continue;
				}

				WMG_Series s = graph.lineSeries[i].GetComponent<WMG_Series>();
				for (int p = 0; p < s.pointValues.Count; p++)
				{
					if (s.pointValues[p].x > maxX)
						maxX = s.pointValues[p].x;
					if (s.pointValues[p].y > maxY)
						maxY = s.pointValues[p].y;

					if (s.pointValues[p].x < minX)
						minX = s.pointValues[p].x;
					if (s.pointValues[p].y < minY)
						minY = s.pointValues[p].y;
				}
			}

			int lastMaxXValue = Mathf.RoundToInt(graph.xAxis.AxisMaxValue);
			// Rounds the largest time to the nearest ten and adds ten. Example: maxX 34 gives 40,
			// and maxX 36 gives 50.
			int newMaxXValue = Mathf.RoundToInt(maxX / 10) * 10 + 10;
			graph.xAxis.AxisMaxValue = newMaxXValue;
			// Graph width grows 10 units per second of axis range.
			graph.GetComponent<LayoutElement>().preferredWidth = graph.xAxis.AxisMaxValue * 10f;

			if (graph.xAxis.axisLabels.Count < 1)
			{
				// Placeholder label for the tick at zero, so that the labels below line up with
				// ten-second ticks.
				graph.xAxis.axisLabels.Add(string.Empty);
			}

			//add new axis labels
			for (int x = lastMaxXValue / 10 + 1; x <= newMaxXValue / 10; x++)
			{
				int numSeconds = x * 10;
				graph.xAxis.axisLabels.Add(TrackedRideGraphsPanel.formatTime(numSeconds));
			}
			// One tick per ten seconds plus the origin, and at least two. Example: an axis maximum
			// of 60 gives 7 ticks.
			graph.xAxis.AxisNumTicks = Mathf.Max(2, Mathf.FloorToInt(graph.xAxis.AxisMaxValue / 10) + 1);

			// Called after the bounds are known, so G-force graphs can size their y-axis from
			// them.
			activeRideGraph.onGraphUpdate();
		}

		private void enableGraph(TrackedRideGraphsPanel.RideGraph rideGraph)
		{
			activeRideGraph = rideGraph;
			rideGraph.onEnable();
			
			graph.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(rideGraph.getTooltipLabel);

			// Emptying the current series makes Update re-plot the whole current run from index 0
			// with the new graph's value extractor.
			currentRunSeries.pointValues.Clear();
			loadPreviousRunData();
		}

		public void onSelectGraph(int index)
		{
			enableGraph(rideGraphs[index]);
		}

		/// <summary>
		/// One selectable graph mode. Subclasses choose the plotted value, its name, the tooltip
		/// text, the y-axis behaviour and the stat visualizer.
		/// </summary>
		private abstract class RideGraph
		{
			protected TrackedRideGraphsPanel graphPanel;

			public RideGraph(TrackedRideGraphsPanel graphPanel)
			{
				this.graphPanel = graphPanel;
			}

			public virtual string getTooltipLabel(WMG_Series series, WMG_Node node)
			{
				Vector2 value = series.getNodeValue(node);
				return value.y.ToString();
			}

			public virtual void onEnable()
			{
				// Default y-axis starts at 0 to 1 and grows and shrinks automatically with the
				// data.
				graphPanel.graph.yAxis.AxisMinValue = 0f;
				graphPanel.graph.yAxis.AxisMaxValue = 1f;
				graphPanel.graph.yAxis.MaxAutoGrow = true;
				graphPanel.graph.yAxis.MinAutoGrow = true;
				graphPanel.graph.yAxis.MaxAutoShrink = true;
				graphPanel.graph.yAxis.MinAutoShrink = true;
			}

			public virtual void onGraphUpdate()
			{
				
			}

			public abstract float getGraphData(TrackedRide.DataPoint dataPoint);

			public abstract string getGraphName();

			protected void enableStatVisualizer<T> () where T : TrackedRideStatVisualizer
			{
				// Keeps at most one visualizer by destroying the current one's GameObject before
				// the ride creates the new one.
				if (graphPanel.activeStatVisualizer != null)
				{
					Destroy(graphPanel.activeStatVisualizer.gameObject);
				}
				graphPanel.activeStatVisualizer = graphPanel.trackedRide.enableStatVisualizer<T>();
			}
		}

		/// <summary>
		/// G-force modes turn off auto sizing and keep the y-axis symmetric around zero.
		/// </summary>
		private abstract class GForceRideGraph : RideGraph
		{
			public GForceRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{

			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node)
			{
				return TextUtility.formatGs(series.getNodeValue(node).y);
			}

			public override void onEnable()
			{
				base.onEnable();

				graphPanel.graph.yAxis.MaxAutoGrow = false;
				graphPanel.graph.yAxis.MinAutoGrow = false;
				graphPanel.graph.yAxis.MaxAutoShrink = false;
				graphPanel.graph.yAxis.MinAutoShrink = false;
			}

			public override void onGraphUpdate()
			{
				base.onGraphUpdate();

				// Example: minY -2.5 and maxY 4 give an axis from -4 to 4. Because the bounds
				// start at 0 and 1, the axis is at least -1 to 1.
				float axisSize = Mathf.Max(Mathf.Abs(graphPanel.minY), Mathf.Abs(graphPanel.maxY));
				graphPanel.graph.yAxis.AxisMinValue = -axisSize;
				graphPanel.graph.yAxis.AxisMaxValue = axisSize;
			}
		}

		private class VerticalGRideGraph : GForceRideGraph
		{
			public VerticalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{
				
			}

			public override void onEnable()
			{
				base.onEnable();
				enableStatVisualizer<VisualizeVerticalGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint)
			{
				return dataPoint.vertG;
			}

			public override string getGraphName()
			{
				return I18N.GetString("Vertical G-Forces");
			}
		}

		private class LateralGRideGraph : GForceRideGraph
		{
			public LateralGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{
				
			}

			public override void onEnable()
			{
				base.onEnable();
				enableStatVisualizer<VisualizeLateralGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint)
			{
				return dataPoint.latG;
			}

			public override string getGraphName()
			{
				return I18N.GetString("Lateral G-Forces");
			}
		}

		private class LongitudinalGRideGraph : GForceRideGraph
		{
			public LongitudinalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{
				
			}

			public override void onEnable()
			{
				base.onEnable();
				enableStatVisualizer<VisualizeLongitudinalGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint)
			{
				return dataPoint.longG;
			}

			public override string getGraphName()
			{
				return I18N.GetString("Longitudinal G-Forces");
			}
		}

		private class VelocityRideGraph : RideGraph
		{
			public VelocityRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{
			}

			public override void onEnable()
			{
				base.onEnable();
				enableStatVisualizer<VisualizeVelocity>();
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node)
			{
				// Plotted values are in display units, so the tooltip converts back before
				// formatting.
				return TextUtility.formatVelocity(TextUtility.convertFromDisplayVelocity(series.getNodeValue(node).y), 2);
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint)
			{
				return TextUtility.convertToDisplayVelocity(dataPoint.velocity);
			}

			public override string getGraphName()
			{
				return I18N.GetString("Velocity");
			}
		}

		private class AirtimeRideGraph : RideGraph
		{
			public AirtimeRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel)
			{
			}

			public override void onEnable()
			{
				base.onEnable();
				enableStatVisualizer<VisualizeAirtime>();
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node)
			{
				// Airtime is a running total in seconds, shown as mm:ss rounded to whole seconds.
				return TrackedRideGraphsPanel.formatTime(Mathf.RoundToInt(series.getNodeValue(node).y));
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint)
			{
				return dataPoint.sumAirtime;
			}

			public override string getGraphName()
			{
				return I18N.GetString("Airtime");
			}
		}
	}
}
