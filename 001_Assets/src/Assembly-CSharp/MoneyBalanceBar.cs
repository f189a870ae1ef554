/*
 * Splits a bar between income and expenses in proportion to their sizes and shows both amounts as
 * money text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MoneyBalanceBar : MonoBehaviour
    {
        public LayoutElement incomeLayoutElement;
        public LayoutElement expensesLayoutElement;
        public Text incomeText;
        public Text expensesText;

        public void setValues(float income, float expenses)
        {
            float total = income + Mathf.Abs(expenses);

            // When the total is zero, the widths keep their previous values; for example, income
            // 300 and expenses -100 give a total of 400 and widths of 0.25 and 0.75.
            if (total > 0)
            {
                this.expensesLayoutElement.flexibleWidth = Mathf.Abs(expenses)/total;
                this.incomeLayoutElement.flexibleWidth = Mathf.Abs(income)/total;
            }

            this.expensesText.text = TextUtility.formatMoney(expenses);
            this.incomeText.text = TextUtility.formatMoney(income);
        }
    }
}
