/*
 * One row in the loan list, tied to a LoanPlan through setObject. Its labels show the plan's terms
 * and, while the plan is active, the payment and time left. The button takes an inactive plan or
 * pays off an active one. updateButtonState disables the button and shows a tooltip when the
 * payoff cannot be afforded or the loan limit is reached. Plan state, money and active-loan events
 * trigger refreshes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoanPlanEntry : UIListPanelEntry<LoanPlan>
{
	[SerializeField] private Text nameLabel;
	[SerializeField] private Text infoLabel;
	[SerializeField] private Text paymentInfoLabel;
	[SerializeField] private Button takeButton;

	private Parkitect.UI.UITooltip tooltip;

	private void Awake()
	{
		takeButton.onClick.AddListener(clickedTakeButton);
		GameController.Instance.park.loanController.onActiveLoansChanged += updateButtonState;

		// The tooltip sits on the button and is enabled only while the button is disabled.
		tooltip = takeButton.gameObject.AddComponent<Parkitect.UI.UITooltip>();
	}

	private void Start()
	{
		updateButtonState();
	}

	private void OnEnable()
	{
		EventManager.Instance.OnMoneyChanged += onMoneyChanged;
	}

	private void OnDisable()
	{
		// Unsubscribes from the plan passed to setObject.
		getObject().onLoanPlanStateChanged -= updateLabels;
		EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
		GameController.Instance.park.loanController.onActiveLoansChanged -= updateButtonState;
	}

	private void onMoneyChanged(float money)
	{
		updateButtonState();
	}

	private void updateButtonState()
	{
		// Resets to enabled with no tooltip; each branch below may disable it again.
		takeButton.interactable = true;

		tooltip.enabled = false;

		if (getObject().isActive)
		{
			// Paying off an active plan requires the purchase check to pass for the full
			// amountLeft.
			if (!GameController.Instance.park.parkInfo.mayDoPurchase(getObject().amountLeft))
			{
				takeButton.interactable = false;

				tooltip.enabled = true;
				tooltip.text = I18N.GetString("You don't have enough money");
			}

			takeButton.GetComponentInChildren<Text>().text = I18N.GetString("Pay All");
		}
		else
		{
			// Taking a plan is blocked once the controller allows no more loans; the message
			// includes maxLoans.
			if (!GameController.Instance.park.loanController.mayTakeAnotherLoan())
			{
				takeButton.interactable = false;

				tooltip.enabled = true;
				tooltip.text = I18N.GetString("You may not take more than {0} loans at once",
					GameController.Instance.park.loanController.maxLoans);
			}

			takeButton.GetComponentInChildren<Text>().text = I18N.GetString("Take");
		}


	}

	public override void setObject(LoanPlan plan)
	{
		base.setObject(plan);

		// Subscribing before the first updateLabels lets later state changes of the plan refresh
		// the row.
		plan.onLoanPlanStateChanged += updateLabels;
		updateLabels();
	}

	private void updateLabels()
	{
		nameLabel.text = "<b>" + getObject().name + "</b>";

		// Interest is multiplied by 100 for display, so 0.05 is shown as 5 percent.
		infoLabel.text = I18N.GetString("<b>Amount</b> {0}", TextUtility.formatMoney(getObject().amount)) + '\n' +
		                 I18N.GetString("<b>Payment Plan</b> {0} months", getObject().months) + '\n' +
		                 I18N.GetString("<b>Interest</b> {0}%", TextUtility.formatNumber(getObject().interest * 100, 2)) + '\n' +
		                 I18N.GetString("<b>Monthly Cost</b> {0}", TextUtility.formatMoney(getObject().monthlyAmount)) + '\n' +
		                 I18N.GetString("<b>Total</b> {0}", TextUtility.formatMoney(getObject().totalCost));

		if (getObject().isActive)
		{
			paymentInfoLabel.text = I18N.GetString("<b>Payment Left</b> {0}",
				TextUtility.formatMoney(getObject().amountLeft)) + '\n' +
			                        I18N.GetString("<b>Time Left</b> {0} months", getObject().monthsRemaining);
		}
		else
		{
			paymentInfoLabel.text = String.Empty;
		}

		// The button text depends on isActive, so every label refresh also refreshes the button.
		updateButtonState();
	}

	private void clickedTakeButton()
	{
		// One button serves both actions. Its new state arrives through the plan and loan events
		// rather than from this method.
		if (getObject().isActive)
		{
			getObject().payRemainder();
		}
		else
		{
			getObject().take();
		}
	}
}
