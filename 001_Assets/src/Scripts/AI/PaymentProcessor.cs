/*
 * Base for recurring costs. Each tick turns time into debt from getMonthlyDueAmount, and pay
 * charges the rounded debt to the park as a transaction of the subclass's type. A subclass
 * instance must call initialize to be ticked and paid by PaymentProcessorManager, and kill to
 * stop.
 */
using UnityEngine;
using System;

public abstract class PaymentProcessor : SerializedRawObject {

	[Serialized]
	float accumulatedDebt;
	float deltaTime;

	protected abstract float getMonthlyDueAmount();
	protected abstract MonthlyTransactions.Transaction getTransactionType();

	protected PaymentProcessor() {
	}
	
	public void initialize() {
		PaymentProcessorManager.Instance.register(this);
	}

	public void kill() {
		PaymentProcessorManager.Instance.unregister(this);
	}

	public virtual bool shouldPayWeekly() {
		return true;
	}

	virtual protected void onPaid(float amount) {
	}

	public void pay() {
		// Rounded to cents before charging; the whole debt is cleared, including any rounding
		// remainder.
		float toPay = (float) Math.Round(accumulatedDebt, 2);
		accumulatedDebt = 0;
		GameController.Instance.park.parkInfo.moneyTransaction(-toPay, getTransactionType());
		onPaid(toPay);
	}

	public void tick() {
		deltaTime += Time.deltaTime;
		// Debt grows once per whole second elapsed and the remainder is kept. A monthly amount of
		// 600 adds 2 per second, and a 2.5 s frame adds 4 and leaves 0.5.
		while (deltaTime > 1f) {
			deltaTime--;

			accumulatedDebt += getMonthlyDueAmount() / 300f;
		}
	}

}
