/*
 * Loan tab that lists one LoanPlanEntry per plan and shows active loans against the maximum, plus
 * the total still owed. While enabled it listens to the loan controller: plan changes rebuild the
 * rows and labels, and active-loan changes refresh only the labels.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public class LoanTab : MonoBehaviour
{
    [SerializeField] private RectTransform content;
    [SerializeField] private LoanPlanEntry loanPlanEntryGO;

    public Text activeLoansLabel;
    public Text totalPaymentLabel;

    private void OnEnable()
    {
        GameController.Instance.park.loanController.onLoanPlansChanged += refreshPlans;
        GameController.Instance.park.loanController.onLoanPlansChanged += refreshLabels;

        GameController.Instance.park.loanController.onActiveLoansChanged += refreshLabels;
        refreshPlans();
        // Refreshed on every enable, since no events are received while the tab is disabled.
        refreshLabels();
    }

    private void OnDisable()
    {
        GameController.Instance.park.loanController.onLoanPlansChanged -= refreshPlans;
        GameController.Instance.park.loanController.onLoanPlansChanged -= refreshLabels;
        GameController.Instance.park.loanController.onActiveLoansChanged -= refreshLabels;
    }

    private void refreshLabels()
    {
        // Counts the active plans and sums their amountLeft. Two active plans with 500 and 1200
        // left show as 2 over the maximum, with a total of 1700.
        int activeLoans = 0;
        float totalPayment = 0;

        for (int i = 0; i < GameController.Instance.park.loanController.loanPlans.Length; i++)
        {
            LoanPlan plan = GameController.Instance.park.loanController.loanPlans[i];
            if (plan.isActive)
            {
                activeLoans++;
                totalPayment += plan.amountLeft;
            }
        }

        activeLoansLabel.text = activeLoans + "/" + GameController.Instance.park.loanController.maxLoans;
        totalPaymentLabel.text = TextUtility.formatMoney(totalPayment);
    }

    private void refreshPlans()
    {
        // Old rows are destroyed at the end of the frame, after the new rows are added below.
        foreach (LoanPlanEntry toDelete in content.GetComponentsInChildren<LoanPlanEntry>())
        {
            Destroy(toDelete.gameObject);
        }

        foreach (LoanPlan plan in GameController.Instance.park.loanController.loanPlans)
        {
            LoanPlanEntry require = Instantiate(loanPlanEntryGO);
            require.setObject(plan);
            require.transform.SetParent(content, false);
        }

        // Stripes are reapplied once the rows are rebuilt.
        content.GetComponent<ZebraStripes>().updateStripes();
    }
}
