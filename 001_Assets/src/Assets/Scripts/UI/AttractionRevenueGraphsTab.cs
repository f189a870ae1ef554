/*
 * Plots an attraction's profit per month as a single line on an axis graph, labelling each x
 * position with a month name and year. Start initializes the graph, styles its legend and loads
 * the data once. The points come from the attraction's transaction histories: at most rangeMonths
 * entries, always leaving out the newest one. Tooltips format node values as money.
 */
using Parkitect.UI;

public class AttractionRevenueGraphsTab : ObjectInfoTab<Attraction>
{
    [UnityEngine.SerializeField]
    private WMG_Axis_Graph graph;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text graphLabelGO;
    [UnityEngine.SerializeField]
    private UnityEngine.Color lineColor;

    /// <summary>
    /// Number of months plotted. It also fixes the x axis span and tick count, even when fewer
    /// history entries exist.
    /// </summary>
    private int rangeMonths = 12;

    private void Start()
    {
        this.graph.Init();
        this.graph.legend.legendEntryHeight = 10f;
        this.graph.legend.legendEntryFontSize = 10;
        this.graph.legend.legendEntryLinkSpacing = 5f;
        this.graph.legend.backgroundPadding = 4f;
        this.graph.legend.offset = 120f;
        this.graph.legend.hideLegend = false;
        this.loadGraphData();
    }

    private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
    {
        return TextUtility.formatMoney(series.getNodeValue(node).y);
    }

    private void loadGraphData()
    {
        //create series
        WMG_Series series = graph.addSeries();
        series.seriesName = "Revenue";
        // A fully transparent point colour hides the node markers and leaves only the line.
        series.pointColor = new UnityEngine.Color(0, 0, 0, 0);
        series.lineColor = lineColor;

        //create data list
        System.Collections.Generic.List<UnityEngine.Vector2> values = new System.Collections.Generic.List<UnityEngine.Vector2>();

        // Labels are cleared and then added in step with the values, so label n belongs to the
        // point at x = n.
        this.graph.xAxis.axisLabels.Clear();

        //load data from transaction history, leaving out the last entry                
        var transactionHistories = this.getObject().transactionHistories.getHistories();
        int index = 0;
        // The last entry is never read. With 20 entries and rangeMonths 12, i runs from max(0,
        // 20-1-12)=7 to 18, giving 12 points at x 0..11. With 5 entries, i runs from 0 to 3,
        // giving four points.
        for (var i = UnityEngine.Mathf.Max(0, transactionHistories.Count - 1 - this.rangeMonths); i < transactionHistories.Count -1; i++)
        {
            var history = transactionHistories[i];
            // The y value is the entry's totalProfit, and x is the running index rather than the
            // history position.
            values.Add(new UnityEngine.Vector2(index, history.totalProfit));
            this.graph.xAxis.axisLabels.Add(Calendar.getMonthName(history.month) + " " + history.year);
            index++;
        }
        series.pointValues.SetList(values);

        this.graph.xAxis.AxisMinValue = 0;
        // With 12 months, the axis runs from 0 to 11 over 12 ticks, matching the highest possible
        // index.
        this.graph.xAxis.AxisMaxValue = this.rangeMonths - 1;
        this.graph.xAxis.AxisNumTicks = this.rangeMonths;
        this.graph.theTooltip.tooltipLabeler = new WMG_Graph_Tooltip.TooltipLabeler(this.tooltipLabelerMoney);

        // The y range is computed only after the point list has been filled.
        this.graph.updateYAxisMinMaxFinancial();
    }
}
