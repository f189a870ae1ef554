/*
 * Shows one month of finances as a column: a month and year heading plus one MoneyBalanceEntry per
 * MonthlyTransactions.Group. setMonthlyTransactions creates the entries, and updateBalances later
 * refreshes them from newer data for that month.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class FinancesMonthColumn : MonoBehaviour
{
    public Text monthText;

    /// <summary>
    /// Filled by setMonthlyTransactions and read by updateBalances.
    /// </summary>
    private Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry> balanceEntries = new Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry>();

    public void setMonthlyTransactions(MonthlyTransactions monthlyTransactions)
    {
        monthText.text = Calendar.getMonthName(monthlyTransactions.month) + " " + monthlyTransactions.year;

        int index = 0;
        // Each call creates a new entry per group. A second call adds more children, while the
        // dictionary keeps only the newest entry for each group.
        foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
        {
            MoneyBalanceEntry moneyEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceEntryGO);
            moneyEntry.setValues(group, monthlyTransactions);
            moneyEntry.transform.SetParent(this.transform, false);

            balanceEntries[group] = moneyEntry;

            index++;
        }
    }

    /// <summary>
    /// Does nothing until setMonthlyTransactions has filled balanceEntries.
    /// </summary>
    public void updateBalances(MonthlyTransactions monthlyTransactions)
    {
        foreach (KeyValuePair<MonthlyTransactions.Group, MoneyBalanceEntry> pair in balanceEntries)
        {
            pair.Value.updateValues(pair.Key, monthlyTransactions);
        }
    }
}
}
