/*
 * Builds the label column of the finances table once, on Start. For the most recent month's
 * transactions it adds one group block per MonthlyTransactions.Group value, in ascending order of
 * the enum values, and each block lists its own category names.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
    public class CategoryColumn : MonoBehaviour
    {
        private void Start()
        {
            // Last throws if there are no monthly transactions yet.
            MonthlyTransactions monthlyTransactions = GameController.Instance.park.parkInfo.getMonthlyTransactions().Last<MonthlyTransactions>();
            MonthlyTransactions.Group[] array = (MonthlyTransactions.Group[])Enum.GetValues(typeof(MonthlyTransactions.Group));
            for (int i = 0; i < array.Length; i++)
            {
                MonthlyTransactions.Group group = array[i];
                CategoryColumnGroup categoryColumnGroup = UnityEngine.Object.Instantiate<CategoryColumnGroup>(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnGroupGO);
                categoryColumnGroup.transform.SetParent(base.transform, false);
                categoryColumnGroup.setTransactionGroup(monthlyTransactions, group);
            }
        }
    }
}
