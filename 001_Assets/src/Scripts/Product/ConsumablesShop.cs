// Shop selling food and drinks.
public class ConsumablesShop : ProductShop
{
    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.FOOD;
    }
}
