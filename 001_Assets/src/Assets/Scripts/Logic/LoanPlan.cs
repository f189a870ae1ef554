/*
 * Holds one loan offer and, once taken, the loan itself. take credits the amount to the park and
 * starts a monthly LoanPaymentProcessor; each processed payment calls paymentMade to add one
 * installment to paidAmount. The loan ends when the balance is nearly gone or when payRemainder
 * settles it. Every change of state raises onLoanPlanStateChanged, which LoanController passes on
 * to its listeners. Derived amounts follow from amount, interest and months, e.g. 10000 at 0.1
 * over 12 months costs 11000 in total, or 916.67 a month.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoanPlan : SerializedRawObject
{
    public delegate void OnLoanPlanStateChangedHandler();
    public event OnLoanPlanStateChangedHandler onLoanPlanStateChanged;

    [Serialized]
    public string name;

    [Serialized]
    public float amount;

    [Serialized]
    public float interest;

    [Serialized]
    public int months;

    [Serialized]
    public bool isActive;

    [Serialized]
    public float paidAmount;

    [Serialized]
    public int appearedTime;

    [Serialized]
    private LoanPaymentProcessor paymentProcessor;

    public float monthlyAmount
    {
        get
        {
            return totalCost / months;
        }
    }

    public int monthsRemaining
    {
        get
        {
            if (isActive)
            {
                // Truncates the remaining balance counted in installments, e.g. 8250 left at
                // 916.67 a month gives 9 months.
                return (int)(amountLeft / monthlyAmount);
            }

            return 0;
        }
    }

    public float totalCost
    {
        get
        {
            return amount * (1f + interest);
        }
    }

    public float amountLeft
    {
        get
        {
            return totalCost - paidAmount;
        }
    }

    public void take()
    {
        // Does nothing for a plan that is already taken or when the park is at its loan cap; no
        // event is raised then.
        if (isActive || !GameController.Instance.park.loanController.mayTakeAnotherLoan())
        {
            return;
        }

        GameController.Instance.park.parkInfo.moneyTransaction(amount, MonthlyTransactions.Transaction.LOAN);

        GameController.Instance.park.loanController.totalLoansTaken += 1;

        isActive = true;
        // Reset so the balance starts at the full totalCost.
        paidAmount = 0f;

        paymentProcessor = new LoanPaymentProcessor(this);
        paymentProcessor.initialize();

        if (onLoanPlanStateChanged != null)
        {
            onLoanPlanStateChanged();
        }
    }

    public void payRemainder()
    {
        if (isActive)
        {
            // The whole remaining balance must be affordable; otherwise nothing happens and the
            // monthly payments go on.
            if (GameController.Instance.park.parkInfo.mayDoPurchase(amountLeft))
            {
                GameController.Instance.park.parkInfo.moneyTransaction(-amountLeft, MonthlyTransactions.Transaction.LOAN);
                end();
            }
        }
    }

    private void end()
    {
        // Ending twice would count the same loan twice in totalLoansPayedBack, so an inactive plan
        // returns at once.
        if (!isActive)
        {
            return;
        }

        isActive = false;
        paidAmount = 0f;

        GameController.Instance.park.loanController.totalLoansPayedBack += 1;

        if (paymentProcessor != null)
        {
            // Killing and dropping the processor stops any further monthly charges for this loan.
            paymentProcessor.kill();
            paymentProcessor = null;
        }
        if (onLoanPlanStateChanged != null)
        {
            onLoanPlanStateChanged();
        }
    }

    private void paymentMade()
    {
        paidAmount += monthlyAmount;

        // Ends once less than half an installment remains, so float rounding after the last
        // installment cannot keep the loan open. With 12 installments, the twelfth leaves about 0,
        // well under half of 916.67.
        if (amountLeft < monthlyAmount * 0.5f)
        {
            end();
        }
        else
        {
            if (onLoanPlanStateChanged != null)
            {
                onLoanPlanStateChanged();
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // A processor restored from a save gets its plan link back before initialize runs again,
        // since its plan field carries no [Serialized] marker.
        if (paymentProcessor != null)
        {
            paymentProcessor.plan = this;
            paymentProcessor.initialize();
        }
    }

    class LoanPaymentProcessor : PaymentProcessor
    {
        public LoanPlan plan;

        /// <summary>
        /// Leaves plan null; plan must be set before the processor asks for its due amount, as
        /// deserialize does.
        /// </summary>
        public LoanPaymentProcessor()
        {

        }

        public LoanPaymentProcessor(LoanPlan plan)
        {
            this.plan = plan;
        }

        protected override float getMonthlyDueAmount()
        {
            return plan.monthlyAmount;
        }

        public override bool shouldPayWeekly()
        {
            return false;
        }

        protected override MonthlyTransactions.Transaction getTransactionType()
        {
            return MonthlyTransactions.Transaction.LOAN;
        }

        /// <summary>
        /// The amount passed in is not used: each payment adds exactly monthlyAmount in
        /// paymentMade.
        /// </summary>
        protected override void onPaid(float amount)
        {
            plan.paymentMade();
        }
    }
}
