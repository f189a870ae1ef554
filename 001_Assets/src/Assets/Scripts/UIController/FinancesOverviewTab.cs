/*
 * Keeps a scrollable row of FinancesMonthColumn objects for the latest months. Awake builds the
 * columns and subscribes to money and month events. A month change appends columns only for
 * records added since the last build and drops the oldest. A money change refreshes just the
 * newest column.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class FinancesOverviewTab : MonoBehaviour
{
    public CategoryColumn categoryColumn;
    public Transform monthlyEntries;

    public ScrollRect scrollRect;

    /// <summary>
    /// Upper bound on visible month columns.
    /// </summary>
    private const int showLastXMonths = 12;
    /// <summary>
    /// Record count at the last build, so later builds only append months that are new.
    /// </summary>
    private int lastMonthlyTransactionsCount = 0;

    private void Awake()
    {
        rebuildMonthlyEntries();

        EventManager.Instance.OnMoneyChanged += onMoneyChanged;
        EventManager.Instance.OnMonthChanged += onMonthChanged;
    }

    private void Start()
    {
        // Scrolls to the right end so the newest month is in view.
        scrollRect.horizontalNormalizedPosition = 1;
    }

    private void OnDestroy()
    {
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }
        EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
        EventManager.Instance.OnMonthChanged -= onMonthChanged;
    }

    private void onMoneyChanged(float newMoney)
    {
        updateCurrentMonth();
    }

    private void onMonthChanged(int newMonth)
    {
        rebuildMonthlyEntries();
    }

    private void rebuildMonthlyEntries()
    {
        List<MonthlyTransactions> list = GameController.Instance.park.parkInfo.getMonthlyTransactions();

        // On the first build with 20 records, i runs from 7 to 19 and creates 13 columns. Destroy
        // is deferred to the end of the frame, so childCount does not drop inside the loop. The
        // 13th iteration finds 12 children and destroys the oldest, leaving 12. When the next
        // month adds record 21, the loop starts at 20: it adds one column and destroys the oldest.
        for (int i = Mathf.Max(lastMonthlyTransactionsCount, list.Count - showLastXMonths - 1); i < list.Count; i++)
        {
            if (monthlyEntries.childCount >= showLastXMonths)
            {
                Destroy(monthlyEntries.GetChild(0).gameObject);
            }

            MonthlyTransactions monthlyTransactions = list[i];

            FinancesMonthColumn moneyColumn = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO);
            moneyColumn.setMonthlyTransactions(monthlyTransactions);
            moneyColumn.transform.SetParent(monthlyEntries, false);
        }

        lastMonthlyTransactionsCount = list.Count;
    }

    private void updateCurrentMonth()
    {
        MonthlyTransactions monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions().Last();

        // Assumes the last child is the newest month's column and that at least one column exists.
        Transform child = monthlyEntries.GetChild(monthlyEntries.childCount - 1);
        FinancesMonthColumn moneyColumn = child.GetComponent<FinancesMonthColumn>();
        moneyColumn.updateBalances(monthlyTransactions);
    }
}
}
