/// <summary>
/// A goal that is complete while the park has no active loans. Its progress is all or nothing, 0 or
/// 1, and it can become incomplete again if a new loan is taken.
/// </summary>
public class NoLoanDebtsGoal : ScenarioGoal
{
    public NoLoanDebtsGoal() : base(I18N.GetString("No loan debts")) { }

    public override string description { get { return I18N.GetString("Have no loan debts"); } }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.loanController.activeLoanCount == 0; }
    }

    public override float progress { get { return isCompleted ? 1 : 0; } }
}
