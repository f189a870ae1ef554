/*
 * Shows one monthly transaction group as a net total in green or red, plus one detail row per
 * transaction for any group except OVERALL. setValues creates the rows and records them by
 * transaction name in texts. updateValues only rewrites those rows, so it must follow setValues
 * for the same group, and a name missing from texts makes the dictionary lookup throw.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class MoneyBalanceEntry : MonoBehaviour
	{
		public Text overallText;
		public RectTransform details;

		/// <summary>
		/// Maps each transaction's display name to the detail row created for it.
		/// </summary>
		private Dictionary<string, MoneyBalanceDetailsEntry> texts = new Dictionary<string, MoneyBalanceDetailsEntry>();

		public void setValues(MonthlyTransactions.Group group, MonthlyTransactions monthlyTransactions)
		{
			float income = 0;
			float expenses = 0;

			foreach (TransactionValue transactionValue in monthlyTransactions.getTransactionsForGroup(group))
			{
				if (group != MonthlyTransactions.Group.OVERALL)
				{
					this.addEntry(MonthlyTransactions.getTransactionName(transactionValue.transaction), transactionValue.value);
				}

				// Zero counts as an expense. Because expenses accumulate as negatives, values of
				// 500 and -200 give an income of 500, expenses of -200 and an overall of 300.
				if (transactionValue.value > 0)
				{
					income += transactionValue.value;
				}
				else
				{
					expenses += transactionValue.value;
				}
			}

			this.setOverall(income + expenses);
		}

		public void updateValues(MonthlyTransactions.Group group, MonthlyTransactions monthlyTransactions)
		{
			float income = 0;
			float expenses = 0;

			foreach (TransactionValue transactionValue in monthlyTransactions.getTransactionsForGroup(group))
			{
				if (group != MonthlyTransactions.Group.OVERALL)
				{
					this.setDetailsEntryText(this.texts[MonthlyTransactions.getTransactionName(transactionValue.transaction)], transactionValue.value);
				}

				if (transactionValue.value > 0)
				{
					income += transactionValue.value;
				}
				else
				{
					expenses += transactionValue.value;
				}
			}

			this.setOverall(income + expenses);
		}

		private void addEntry(string label, float value)
		{
			MoneyBalanceDetailsEntry entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceDetailsEntryGO);

			this.setDetailsEntryText(entry, value);

			entry.transform.SetParent(this.details, false);

			// A duplicate label overwrites the dictionary entry, while the earlier row stays under
			// details.
			this.texts[label] = entry;
		}

		private void setOverall(float overall)
		{
			this.overallText.text = TextUtility.formatMoney(overall);

			// Zero counts as non-negative and is shown in green.
			if (overall >= 0)
			{
				this.overallText.color = new Color32(0, 105, 62, 255);
			}
			else
			{
				this.overallText.color = new Color32(196, 2, 51, 255);
			}
		}

		public void setDetailsEntryText(MoneyBalanceDetailsEntry details, float value)
		{
			details.moneyText.text = TextUtility.formatMoney(value);

			if (value >= 0)
			{
				details.moneyText.color = new Color32(0, 105, 62, 255);
			}
			else
			{
				details.moneyText.color = new Color32(196, 2, 51, 255);
			}
		}
	}
}
