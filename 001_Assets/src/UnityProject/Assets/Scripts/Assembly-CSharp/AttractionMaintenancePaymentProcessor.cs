/// <summary>
/// Charges the attraction's maintenance cost as a monthly ride-maintenance payment and, once paid,
/// books that amount as a negative transaction in the attraction's history.
/// </summary>
public class AttractionMaintenancePaymentProcessor : PaymentProcessor {

    public Attraction attraction;

    protected override float getMonthlyDueAmount() {
        return attraction.getMaintenanceCost();
    }

    protected override MonthlyTransactions.Transaction getTransactionType() {
        return MonthlyTransactions.Transaction.RIDE_MAINTENANCE;
    }

    protected override void onPaid(float amount) {
        attraction.transactionHistories.addTransaction(-amount);
    }

}
