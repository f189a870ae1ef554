/*
 * Draws a GraphResult as a bar chart. Because redrawing the graph is slow, a new source only marks
 * the data as stale. The chart is rebuilt only while the component is active, either right away or
 * in OnEnable once it is shown.
 */
using UnityEngine;

namespace Parkitect.UI
{
    class GraphController : MonoBehaviour
    {
        private GraphResult result;

        [SerializeField] private WMG_Axis_Graph graph;

        private WMG_Series series;
        private bool refresh;

        public void setSource(GraphResult result)
        {
            this.result = result;
            refresh = true;

            refreshGraph();
        }

        void OnEnable()
        {
            refreshGraph();
        }

        /// <summary>
        /// The refresh flag is cleared after a rebuild, so enabling the component again without a
        /// new source leaves the chart as it is.
        /// </summary>
        private void refreshGraph()
        {
            if (!isActiveAndEnabled)
                return;

            //graph is very slow when updating, only refresh the values when it's shown
            if (refresh && result != null)
            {
                if (series != null)
                {
                    // The previous series is removed first, so each rebuild shows just one set of
                    // bars.
                    graph.deleteSeries();
                    series = null;
                }

                graph.graphTitleString = result.getGraphTitle();
                graph.xAxis.AxisTitleString = result.getXAxisTitle();
                graph.yAxis.AxisTitleString = result.getYAxisTitle();

                series = graph.addSeries();
                series.comboType = WMG_Series.comboTypes.bar;
                series.pointValues.SetList(result.getResults());

                graph.xAxis.axisLabels.Clear();
                graph.xAxis.AxisTick = 10;
                // Ten labels in steps of 10 give 0% up to 90%.
                for (int i = 0; i < 10; i++)
                {
                    graph.xAxis.axisLabels.Add(i * 10 + "%");
                }

                refresh = false;
            }
        }
    }
}
