/*
 * Draws a line graph of a product shop's monthly history. One toggle shows total profit and one
 * per product shows that product's sales. Each toggle adds its series when switched on and removes
 * it when switched off, using optionIndexSeriesAssoc to find the series again. setObject only
 * stores the shop and Start builds the toggles, so they appear only if a ProductShop was set
 * before Start runs.
 */
using Parkitect.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopSalesGraphsTab : ObjectInfoTab<Shop>
{
    [SerializeField] WMG_Axis_Graph graph;
    [SerializeField] Transform graphTypesParent;
    [SerializeField] Toggle graphTypeToggleGO;
    [SerializeField] RectTransform graphSpacerGO;
    [SerializeField] Text graphLabelGO;
    [SerializeField] Color[] lineColors;

    ProductShop shop;

    /// <summary>
    /// Maps a toggle's option index to its live series: 0 for Total, and the product index plus 1
    /// for products.
    /// </summary>
    Dictionary<int, WMG_Series> optionIndexSeriesAssoc = new Dictionary<int, WMG_Series>();

    //Sales graph data
    int rangeMonths = 12;
    /// <summary>
    /// Rebuilt on every loadGraphData call and then handed to the new series.
    /// </summary>
    List<Vector2> values;

    void Start()
    {
        graph.Init();

        if (shop != null)
        {
            loadFinanceOptions();
        }
    }

    public override void setObject(Shop shop)
    {
        base.setObject(shop);
        this.shop = shop as ProductShop;
    }

    void loadFinanceOptions()
    {
        // Setting isOn to true after the listener is attached fires onValueChanged, so the Total
        // series is drawn at once. Total passes no color index, so its label is white and its line
        // keeps the series' default color.
        addGraphToggle(0, I18N.GetString("Total"), delegate (ShopTransactionHistories.HistoryEntry transactionHistory)
        {
            return transactionHistory.totalProfit;
        }).isOn = true;

        RectTransform graphSpacer = Instantiate(graphSpacerGO);
        graphSpacer.SetParent(graphTypesParent, false);

        Text label = Instantiate(graphLabelGO);
        label.text = I18N.GetString("Products");
        label.transform.SetParent(graphTypesParent, false);

        int productIndex = 0;
        foreach (Product product in shop.products)
        {
            string refName = product.getReferenceName();
            // refName is captured per product so each closure reads its own product's sales. The
            // option index is offset by one to keep 0 for Total, while the color index starts at
            // 0.
            addGraphToggle(productIndex + 1, product.getName(), delegate (ShopTransactionHistories.HistoryEntry transactionHistory)
            {
                return transactionHistory.getSales(refName);
            }, productIndex);

            productIndex++;
        }

        // Tooltips format each point's y value as money.
        graph.theTooltip.tooltipLabeler = this.tooltipLabelerMoney;
    }

    Toggle addGraphToggle(int optionIndex, string label, GetGraphData getGraphData, int colorIndex = -1)
    {
        Toggle graphTypeToggle = Instantiate(graphTypeToggleGO);
        graphTypeToggle.isOn = false;

        Text toggleText = graphTypeToggle.GetComponentInChildren<Text>();
        toggleText.text = label;
        // A negative or out-of-range color index falls back to a white label.
        if (colorIndex >= 0 && colorIndex < lineColors.Length)
        {
            toggleText.color = lineColors[colorIndex];   
        }
        else
        {
            toggleText.color = Color.white;
        }
        graphTypeToggle.onValueChanged.AddListener(delegate (bool selected)
        {
            if (!selected)
            {
                // The series' position in lineSeries is looked up at removal time, because
                // removing other series shifts positions. The y axis is then refit to the
                // remaining series.
                int lineIndex = graph.lineSeries.IndexOf(optionIndexSeriesAssoc[optionIndex].gameObject);
                graph.deleteSeriesAt(lineIndex);
                optionIndexSeriesAssoc.Remove(optionIndex);
                graph.updateYAxisMinMaxFinancial();
            }
            else
            {
                WMG_Series series = loadGraphData(getGraphData, colorIndex);
                // Dictionary.Add would throw on a second series for the same option. The toggle
                // only fires when its state flips, so on and off alternate.
                optionIndexSeriesAssoc.Add(optionIndex, series);
            }
        });
        graphTypeToggle.transform.SetParent(graphTypesParent, false);

        return graphTypeToggle;
    }

    string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
    {
        return TextUtility.formatMoney(series.getNodeValue(node).y);
    }

    WMG_Series loadGraphData(GetGraphData getGraphData, int colorIndex = -1)
    {
        WMG_Series series = graph.addSeries();
        // Points are fully transparent so only the line shows.
        series.pointColor = new Color(0f, 0f, 0f, 0f);

        if (colorIndex >= 0 && colorIndex < lineColors.Length)
        {
            series.lineColor = lineColors[colorIndex];
        }

        values = new List<Vector2>();
        // The x labels are shared by all series and are rebuilt from the same history each time a
        // series is added.
        graph.xAxis.axisLabels.Clear();

        ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> transactionHistories = shop.transactionHistories.getHistories();
        int nodeIndex = 0;
        // Plots up to rangeMonths entries and leaves out the last entry. With 20 entries, the loop
        // starts at max(0, 20-1-12) = 7 and stops at 18, giving 12 points. With 5 entries it
        // covers indices 0 to 3, giving 4 points.
        for (int transHistoryIndex = Mathf.Max(0, transactionHistories.Count - 1 - rangeMonths); transHistoryIndex < transactionHistories.Count - 1; transHistoryIndex++)
        {
            ShopTransactionHistories.HistoryEntry transactionHistory = transactionHistories[transHistoryIndex];
            float probe = getGraphData(transactionHistory);
            values.Add(new Vector2(nodeIndex, probe));
            graph.xAxis.axisLabels.Add(Calendar.getMonthName(transactionHistory.month) + " " + transactionHistory.year);
            nodeIndex++;
        }

        series.pointValues.SetList(values);
        graph.xAxis.AxisMinValue = 0;
        // The x axis always spans rangeMonths slots, 0 to 11, even when fewer months of data
        // exist.
        graph.xAxis.AxisMaxValue = rangeMonths - 1;
        graph.xAxis.AxisNumTicks = rangeMonths;
        graph.updateYAxisMinMaxFinancial();

        return series;
    }

    /// <summary>
    /// Picks the plotted value out of one month's history entry.
    /// </summary>
    delegate float GetGraphData(ShopTransactionHistories.HistoryEntry historyEntry);
}
