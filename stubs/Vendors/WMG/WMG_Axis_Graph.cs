// Stand-in for Graph Maker (WMG), a UI graph widget: nothing is drawn; the graph keeps its series (child objects with
// a WMG_Series), their point values and colours, the axes' ranges, ticks and labels, the legend and tooltip settings,
// and fits the y axis to the shown values, so a graph tab's effect can be read back.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WMG_Axis_Graph : MonoBehaviour
{
    public string graphTitleString;
    public WMG_Axis xAxis = new WMG_Axis();
    public WMG_Axis yAxis = new WMG_Axis();
    public WMG_Legend legend = new WMG_Legend();
    public WMG_Graph_Tooltip theTooltip = new WMG_Graph_Tooltip();
    public List<GameObject> lineSeries = new List<GameObject>();

    // takes in the series the graph already holds as children
    public void Init()
    {
        foreach (Transform child in transform)
        {
            if (child.GetComponent<WMG_Series>() != null && !lineSeries.Contains(child.gameObject))
            {
                lineSeries.Add(child.gameObject);
            }
        }
    }

    public WMG_Series addSeries()
    {
        GameObject seriesGO = new GameObject("Series" + (lineSeries.Count + 1));
        seriesGO.transform.SetParent(transform, false);
        lineSeries.Add(seriesGO);
        return seriesGO.AddComponent<WMG_Series>();
    }

    public void deleteSeries()
    {
        if (lineSeries.Count > 0)
        {
            deleteSeriesAt(lineSeries.Count - 1);
        }
    }

    public void deleteSeriesAt(int index)
    {
        Destroy(lineSeries[index]);
        lineSeries.RemoveAt(index);
    }

    // fits the y axis to the shown values on round steps, keeping the zero line in view
    public void updateYAxisMinMaxFinancial()
    {
        float min, max;
        fitYAxis(out min, out max);
        yAxis.AxisMinValue = min;
        yAxis.AxisMaxValue = max;
    }

    // the axis follows the values as far as its auto grow/shrink flags allow
    private void Update()
    {
        float min, max;
        fitYAxis(out min, out max);
        if (max > yAxis.AxisMaxValue ? yAxis.MaxAutoGrow : yAxis.MaxAutoShrink) yAxis.AxisMaxValue = max;
        if (min < yAxis.AxisMinValue ? yAxis.MinAutoGrow : yAxis.MinAutoShrink) yAxis.AxisMinValue = min;
    }

    private void fitYAxis(out float min, out float max)
    {
        double low = 0, high = 0;
        foreach (GameObject seriesGO in lineSeries)
        {
            if (!seriesGO.activeInHierarchy)
            {
                continue;
            }
            foreach (Vector2 point in seriesGO.GetComponent<WMG_Series>().pointValues.list)
            {
                low = Math.Min(low, point.y);
                high = Math.Max(high, point.y);
            }
        }
        if (high - low <= 0)
        {
            high = low + 1;
        }
        double step = (high - low) / Math.Max(1, yAxis.AxisNumTicks - 1);
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(step)));
        double fraction = step / magnitude;
        step = (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
        min = (float)(Math.Floor(low / step) * step);
        max = (float)(Math.Ceiling(high / step) * step);
    }
}

public class WMG_Axis
{
    public string AxisTitleString;
    public WMG_List<string> axisLabels = new WMG_List<string>();
    public float AxisMinValue;
    public float AxisMaxValue = 1f;
    public int AxisNumTicks = 5;
    public int AxisTick;
    public bool MinAutoGrow = true;
    public bool MaxAutoGrow = true;
    public bool MinAutoShrink = true;
    public bool MaxAutoShrink = true;
}

public class WMG_Legend
{
    public bool hideLegend;
    public float legendEntryHeight;
    public int legendEntryFontSize;
    public float legendEntryLinkSpacing;
    public float backgroundPadding;
    public float offset;
}

public class WMG_Graph_Tooltip
{
    public delegate string TooltipLabeler(WMG_Series series, WMG_Node node);

    public TooltipLabeler tooltipLabeler;
}
