/*
 * Fills one group block of the finances label column. The Text on this object is the group header,
 * and one category row is added under it for each transaction in the group. The OVERALL group is
 * the exception: it gets a blank header and a single row with its own name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CategoryColumnGroup : MonoBehaviour
    {
        public void setTransactionGroup(MonthlyTransactions transactions, MonthlyTransactions.Group group)
        {
            base.GetComponent<Text>().text = MonthlyTransactions.getGroupName(group);
            if (group == MonthlyTransactions.Group.OVERALL)
            {
                // A single space replaces the header set above, so the OVERALL name appears only
                // in the row added below.
                base.GetComponent<Text>().text = " ";
                CategoryColumnCategory categoryColumnCategory = UnityEngine.Object.Instantiate<CategoryColumnCategory>(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnCategoryGO);
                categoryColumnCategory.text.text = MonthlyTransactions.getGroupName(group);
                categoryColumnCategory.transform.SetParent(base.transform, false);
                // Removing the row's Image leaves the OVERALL row as text only, without the
                // background the other category rows keep.
                UnityEngine.Object.Destroy(categoryColumnCategory.GetComponent<Image>());
            }
            else
            {
                // The group is passed as a nullable value to match the getTransactionsForGroup
                // parameter; each returned transaction becomes one row, labelled by its
                // transaction name.
                foreach (TransactionValue current in transactions.getTransactionsForGroup(new MonthlyTransactions.Group?(group)))
                {
                    CategoryColumnCategory categoryColumnCategory2 = UnityEngine.Object.Instantiate<CategoryColumnCategory>(ScriptableSingleton<UIAssetManager>.Instance.categoryColumnCategoryGO);
                    categoryColumnCategory2.text.text = MonthlyTransactions.getTransactionName(current.transaction);
                    categoryColumnCategory2.transform.SetParent(base.transform, false);
                }
            }
        }
    }
}
