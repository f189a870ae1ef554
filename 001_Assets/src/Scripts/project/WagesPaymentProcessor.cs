/// <summary>
/// WagesPaymentProcessor is a payment processor whose monthly amount is the sum of all park
/// employees' wages, booked as WAGES; with no employees the amount is zero.
/// </summary>
public class WagesPaymentProcessor : PaymentProcessor
{
    protected override float getMonthlyDueAmount()
    {
        float wages = 0;
        foreach (Employee employee in GameController.Instance.park.getEmployees())
        {
            wages += employee.wage;
        }
        return wages;
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.WAGES;
    }
}
