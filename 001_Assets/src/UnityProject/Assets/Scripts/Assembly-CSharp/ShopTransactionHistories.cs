/*
 * Records a shop's money per park month: each transaction goes into the current month's entry and
 * adds to total profit, to income for positive amounts only, and to a running total per name.
 */
using System.Collections.Generic;
using ProtoBuf;

public class ShopTransactionHistories : TransactionHistories<ShopTransactionHistories.HistoryEntry> {

    protected override HistoryEntry createNewTransactionHistoryInstance(int month, int year) {
        return new HistoryEntry(month, year);
    }

    // name: the sold product's reference name, or e.g. "Supplies" for costs
    public void addTransaction(string name, float amount) {
        getCurrentEntry().addTransaction(name, amount);
    }

    [ProtoContract]
    public class HistoryEntry : BaseHistoryEntry {
        [ProtoMember(3)]
        public float totalProfit;

        [ProtoMember(4)]
        public float totalIncome;

        [ProtoMember(5)]
        private Dictionary<string, float> sales = new Dictionary<string, float>();

        public HistoryEntry(int month, int year) : base(month, year) {
        }

        public HistoryEntry() {
        }

        public void addTransaction(string name, float amount) {
            totalProfit += amount;
            // A negative amount lowers profit but not income: +5 then -2 gives profit 3 and income
            // 5.
            if (amount > 0) {
                totalIncome += amount;
            }
            float sum;
            // A name not seen before reads as 0, so its first amount starts its total.
            sales.TryGetValue(name, out sum);
            sales[name] = sum + amount;
        }

        public float getSales(string name) {
            float sum;
            sales.TryGetValue(name, out sum);
            return sum;
        }
    }
}
