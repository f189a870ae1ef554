/*
 * Shows the park's money and income in the HUD, coloured by sign; hovering opens a finance tooltip
 * and clicking opens the finance window. Values refresh from money and income events, and Start
 * fills them once with the current money and an income of zero. In a sandbox park without the
 * sandboxMoney setting the money reads "Unlimited", but hovering reveals the real amount.
 */
using System;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class MoneyVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IEventSystemHandler
	{
		[SerializeField]
		private Color positiveMoneyColor;

		[SerializeField]
		private Color negativeMoneyColor;

		[SerializeField]
		private Color positiveIncomeColor;

		[SerializeField]
		private Color negativeIncomeColor;

		[SerializeField]
		private Text moneyText;

		[SerializeField]
		private Text incomeText;

		[SerializeField]
		private FinancesTooltip financesTooltipGO;

		private FinancesTooltip financesTooltipInstance;

		private bool hovered;

		private bool showMoney
		{
			get
			{
				return this.hovered || !GameController.Instance.park.isSandbox || Settings.Instance.sandboxMoney;
			}
		}

		private void Awake()
		{
			EventManager.Instance.OnIncomeChanged += new EventManager.OnIncomeChangedHandler(this.updateIncome);
			EventManager.Instance.OnMoneyChanged += new EventManager.OnMoneyChangedHandler(this.updateMoney);
		}

		private void Start()
		{
			this.updateIncome(0f);
			this.updateMoney();
		}

		private void updateIncome(float newIncome)
		{
			string str = TextUtility.formatMoney(newIncome);
			if (newIncome >= 0f)
			{
				// Zero and positive income get a "+" prefix and the positive colour.
				str = "+" + str;
			}
			this.incomeText.text = str;
			if (newIncome < 0f)
			{
				this.incomeText.color = this.negativeIncomeColor;
			}
			else
			{
				this.incomeText.color = this.positiveIncomeColor;
			}
		}

		public void updateMoney()
		{
			this.updateMoney(GameController.Instance.park.parkInfo.money);
		}

		private void updateMoney(float newMoney)
		{
			if (!this.showMoney)
			{
				// The "Unlimited" label always uses the positive colour, whatever the balance.
				this.moneyText.color = this.positiveMoneyColor;
				this.moneyText.text = I18N.GetString("Unlimited");
				return;
			}
			this.setMoneyText(newMoney);
		}

		private void setMoneyText(float money)
		{
			this.moneyText.text = TextUtility.formatMoney(money);
			if (money < 0f)
			{
				this.moneyText.color = this.negativeMoneyColor;
			}
			else
			{
				this.moneyText.color = this.positiveMoneyColor;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			UIWindowsController.Instance.spawnWindowFromPrefab<ParkFinanceWindow>(ScriptableSingleton<UIAssetManager>.Instance.parkFinanceWindowGo, null);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.hovered = true;
			// Re-rendering on enter and exit switches between the real amount and "Unlimited" as
			// the pointer moves.
			this.updateMoney();
			// The tooltip is created on first hover and reused afterwards; exit only hides it.
			if (this.financesTooltipInstance == null)
			{
				this.financesTooltipInstance = UnityEngine.Object.Instantiate<FinancesTooltip>(this.financesTooltipGO);
			}
			this.financesTooltipInstance.show();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.hovered = false;
			this.updateMoney();
			if (this.financesTooltipInstance != null)
			{
				this.financesTooltipInstance.hide();
			}
		}
	}
}
