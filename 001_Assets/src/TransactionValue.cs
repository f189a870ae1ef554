/// <summary>
/// Pairs a MonthlyTransactions.Transaction with a float value.
/// </summary>
public struct TransactionValue {
    public MonthlyTransactions.Transaction transaction;
    
    public float value;
}
