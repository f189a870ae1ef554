/*
 * Draws a line chart of the park's monthly history. Start initialises the chart, fills the
 * category dropdown and builds the finance toggles. Each toggle made by addGraphToggle carries a
 * delegate that reads one number from a MonthlyTransactions record. Switching a toggle on plots
 * that number as a new series through loadGraphData, and switching it off deletes that series
 * again. optionIndexSeriesAssoc links toggle option indices to their live series so they can be
 * found later. onGraphCategoryChanged removes every series and toggle, then builds the toggles of
 * the chosen category, or a single population series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FinanceGraphsTab : MonoBehaviour
{
    [SerializeField] private WMG_Axis_Graph graph;
    [SerializeField] private Transform graphTypesParent;
    [SerializeField] private Toggle graphTypeToggleGO;
    [SerializeField] private RectTransform graphSpacerGO;
    [SerializeField] private Text graphLabelGO;
    [SerializeField] private Dropdown graphCategoryDropdown;
    /// <summary>
    /// Indexed by the colorIndex given to addGraphToggle and loadGraphData; an index outside the
    /// array gives a white toggle label and leaves the series line colour at its default.
    /// </summary>
    [SerializeField] private Color[] lineColors;

    /// <summary>
    /// Replaced by every loadGraphData call, so it only ever holds the points of the most recently
    /// added series.
    /// </summary>
    private List<Vector2> values;

    /// <summary>
    /// Keyed by toggle option index. Dictionary.Add throws on a duplicate key, so an entry has to
    /// be removed when its toggle turns off before the same toggle can turn on again.
    /// </summary>
    private Dictionary<int, WMG_Series> optionIndexSeriesAssoc = new Dictionary<int, WMG_Series>();

    /// <summary>
    /// Sets both how many months are plotted and the x axis span: 12 gives an axis from 0 to 11
    /// with 12 ticks.
    /// </summary>
    private int rangeMonths = 12;

    /// <summary>
    /// Picks the y value to plot from one month's record.
    /// </summary>
    private delegate float GetGraphData(MonthlyTransactions monthlyTransaction);

    private void Start()
    {
        // Prepares the chart before any axis is set or series added.
        graph.Init();

        // Option order has to match the branches in onGraphCategoryChanged: index 0 is finances, 1
        // is park rating and 2 is population.
        graphCategoryDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Finances")));
        graphCategoryDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Park Rating")));
        graphCategoryDropdown.options.Add(new Dropdown.OptionData(I18N.GetString("Population")));
        graphCategoryDropdown.RefreshShownValue();

        loadFinanceOptions();
    }

    private void loadFinanceOptions()
    {
        // Balance takes option index 0 and no colour index, so its label is white. Setting isOn to
        // true fires the toggle listener, which plots the balance straight away.
        addGraphToggle(0, I18N.GetString("Balance"), delegate(MonthlyTransactions monthlyTransaction)
        {
            return monthlyTransaction.endOfMonthBalance;
        }).isOn = true;

        {
            // SetParent appends each object as the last child, so creation order sets layout
            // order: balance toggle, spacer, heading, then one toggle per group.
            RectTransform go = Instantiate(graphSpacerGO);
            go.SetParent(graphTypesParent, false);
        }

        {
            Text go = Instantiate(graphLabelGO);
            go.text = I18N.GetString("Income/Expenses");
            go.transform.SetParent(graphTypesParent, false);
        }
        
        // Option indices start at 1 because balance holds 0, while colour indices start at 0. The
        // first group therefore gets option 1 and lineColors[0].
        int index = 0;
        foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
        {
            // A per-iteration local, so each delegate reads its own group rather than a shared
            // loop variable.
            MonthlyTransactions.Group usedGroup = group;

            addGraphToggle(index+1, MonthlyTransactions.getGroupName(group), delegate(MonthlyTransactions monthlyTransaction)
            {
                return monthlyTransaction.getOverall(usedGroup);
            }, index);

            index++;
        }

        graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;
    }

    private void loadParkRatingOptions()
    {
        addGraphToggle(0, I18N.GetString("Overall"), delegate(MonthlyTransactions monthlyTransaction)
        {
            // Ratings are multiplied by 100 to read as percentages against the fixed 0–100 axis
            // set below; a rating of 0.75 plots as 75.
            return monthlyTransaction.endOfMonthRatingOverall * 100;
        }).isOn = true;

        // Sub-ratings use option indices 1–4 with colour indices 0–3, leaving 0 for Overall.
        addGraphToggle(1, I18N.GetString("Happiness"), delegate(MonthlyTransactions monthlyTransaction)
        {
            return monthlyTransaction.endOfMonthRatingHappiness * 100;
        }, 0);
        addGraphToggle(2, I18N.GetString("Experiences"), delegate (MonthlyTransactions monthlyTransaction)
        {
            return monthlyTransaction.endOfMonthRatingExperiences * 100;
        }, 1);
        addGraphToggle(3, I18N.GetString("Prices"), delegate(MonthlyTransactions monthlyTransaction)
        {
            return monthlyTransaction.endOfMonthRatingPriceSatisfaction * 100;
        }, 2);
        addGraphToggle(4, I18N.GetString("Cleanliness"), delegate (MonthlyTransactions monthlyTransaction)
        {
            return monthlyTransaction.endOfMonthRatingCleanliness * 100;
        }, 3);

        graph.theTooltip.tooltipLabeler = tooltipLabelerPercent;

        graph.yAxis.AxisMinValue = 0;
        graph.yAxis.AxisMaxValue = 100;

        // Auto-shrink is turned off so the axis stays at 0–100. onGraphCategoryChanged turns it
        // back on before it builds the next category.
        graph.yAxis.MinAutoShrink = false;
        graph.yAxis.MaxAutoShrink = false;
    }

    /// <summary>
    /// Creates a toggle labelled in its series colour so the list doubles as a legend. The toggle
    /// is returned so the caller can switch it on.
    /// </summary>
    private Toggle addGraphToggle(int optionIndex, string label, GetGraphData getGraphData, int colorIndex = -1)
    {
        Toggle toggle = Instantiate(graphTypeToggleGO);
        // Cleared before the listener is attached, so creating the toggle never plots anything by
        // itself.
        toggle.isOn = false;

        Text tooltipLabel = toggle.GetComponentInChildren<Text>();
        tooltipLabel.text = label;

        if (colorIndex >= 0 && colorIndex < lineColors.Length)
        {
            tooltipLabel.color = lineColors[colorIndex];
        }
        else
        {
            tooltipLabel.color = Color.white;
        }

        toggle.onValueChanged.AddListener(delegate(bool selected)
        {
            // Turning off finds the series for this option, looks up its position in
            // graph.lineSeries and deletes it there. The indexer throws if no series was recorded
            // for the option.
            if (!selected)
            {
                int index = graph.lineSeries.IndexOf(optionIndexSeriesAssoc[optionIndex].gameObject);
                graph.deleteSeriesAt(index);

                optionIndexSeriesAssoc.Remove(optionIndex);

                return;
            }

            // Turning on always adds a fresh series and records it under this option index.
            WMG_Series series = loadGraphData(getGraphData, colorIndex);
            optionIndexSeriesAssoc.Add(optionIndex, series);
        });

        toggle.transform.SetParent(graphTypesParent, false);

        return toggle;
    }

    /// <summary>
    /// Resets the y axis to auto-shrink, clears the associations, deletes every series, destroys
    /// the old toggles and then builds the chosen category.
    /// </summary>
    public void onGraphCategoryChanged(int categoryIndex)
    {
        graph.yAxis.MinAutoShrink = true;
        graph.yAxis.MaxAutoShrink = true;

        // Cleared directly because the series are removed in bulk below, not through the toggle
        // listeners.
        optionIndexSeriesAssoc.Clear();

        // The count is read before the loop, so the loop runs exactly once per series present at
        // the start.
        int seriesCount = graph.lineSeries.Count;
        for (int i = 0; i < seriesCount; i++)
        {
            graph.deleteSeries();
        }

        // Unity defers Destroy to the end of the frame, so the old children are still present
        // while the new ones are added below.
        foreach (Transform child in graphTypesParent)
        {
            Destroy(child.gameObject);
        }

        if (categoryIndex == 0)
        {
            loadFinanceOptions();
        }
        else if (categoryIndex == 1)
        {
            loadParkRatingOptions();
        }
        else if (categoryIndex == 2)
        {
            // Population gets no toggles: one series with the default line colour, integer
            // tooltips and an auto-shrinking y axis.
            graph.theTooltip.tooltipLabeler = tooltipLabelerInteger;
            loadGraphData(delegate(MonthlyTransactions transactions)
            {
                return transactions.endOfMonthParkPopulation;
            });
        }
    }

    private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
    {
        return TextUtility.formatMoney(series.getNodeValue(node).y);
    }

    private string tooltipLabelerPercent(WMG_Series series, WMG_Node node)
    {
        return TextUtility.formatNumber(series.getNodeValue(node).y, 2) + "%";
    }

    private string tooltipLabelerDefault(WMG_Series series, WMG_Node node)
    {
        return TextUtility.formatNumber(series.getNodeValue(node).y, 2);
    }

    private string tooltipLabelerInteger(WMG_Series series, WMG_Node node)
    {
        // Rounds to the nearest whole number, so 152.6 shows as 153.
        return TextUtility.formatNumber((long)Mathf.RoundToInt(series.getNodeValue(node).y));
    }


    /// <summary>
    /// Adds one series for the last rangeMonths records, replaces the shared x axis labels with
    /// their month names and fixes the x axis span. Returns the series so the caller can delete it
    /// later.
    /// </summary>
    private WMG_Series loadGraphData(GetGraphData getGraphData, int colorIndex = -1)
    {
        WMG_Series series = graph.addSeries();
        // Points are fully transparent, so only the line shows.
        series.pointColor = new Color(0, 0, 0, 0);

        if (colorIndex >= 0 && colorIndex < lineColors.Length)
        {
            series.lineColor = lineColors[colorIndex];
        }

        values = new List<Vector2>();
        // Labels are rebuilt on every call. Every series covers the same month window, so the
        // newest labels fit them all.
        graph.xAxis.axisLabels.Clear();

        List<MonthlyTransactions> monthlyTransactionses = GameController.Instance.park.parkInfo.getMonthlyTransactions();

        int index = 0;
        // Starts at most rangeMonths entries before the final record and stops before the final
        // record, which is never plotted. With 20 records, i runs from 7 to 18, giving 12 points
        // at x 0–11. With 5 records it runs from 0 to 3, giving 4 points. With 0 or 1 record
        // nothing is plotted.
        for (int i = Mathf.Max(0, monthlyTransactionses.Count-1 - rangeMonths); i < monthlyTransactionses.Count-1; i++)
        {
            MonthlyTransactions monthlyTransactions = monthlyTransactionses[i];

            // x is a running index, so the oldest shown month always sits at x 0.
            values.Add(new Vector2(index, getGraphData(monthlyTransactions)));
            graph.xAxis.axisLabels.Add(Calendar.getMonthName(monthlyTransactions.month) + " " + monthlyTransactions.year);

            index++;
        }

        series.pointValues.SetList(values);

        graph.xAxis.AxisMinValue = 0;
        // The axis keeps its full span whatever the point count, so 4 points still sit on an axis
        // from 0 to 11.
        graph.xAxis.AxisMaxValue = rangeMonths - 1;

        graph.xAxis.AxisNumTicks = rangeMonths;

        return series;
    }
}
