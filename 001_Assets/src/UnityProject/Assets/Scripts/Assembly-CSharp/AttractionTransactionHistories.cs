/*
 * Keeps monthly profit, income and outcome totals for one attraction, saved with protobuf-net.
 * Every transaction goes to the current month's entry, and new month entries come from the factory
 * override below.
 */
using ProtoBuf;

public class AttractionTransactionHistories : TransactionHistories<AttractionTransactionHistories.HistoryEntry> {
    
    protected override HistoryEntry createNewTransactionHistoryInstance(int month, int year) {
        return new HistoryEntry(month, year);
    }

    public void addTransaction(float amount) {
        getCurrentEntry().addTransaction(amount);
    }

    [ProtoContract]
    public class HistoryEntry : BaseHistoryEntry {
        [ProtoMember(3)]
        public float totalProfit;
        
        [ProtoMember(4)]
        public float totalIncome;
        
        [ProtoMember(5)]
        public float totalOutcome;
        
        public HistoryEntry(int month, int year) : base(month, year) {
        }

        /// <summary>
        /// The parameterless constructor lets the serializer create entries when loading.
        /// </summary>
        public HistoryEntry() {
        }

        public void addTransaction(float amount) {
            totalProfit += amount;
            
            // Only positive amounts count as income. Zero and negative amounts go to totalOutcome,
            // so outcome builds up as a negative sum: a payment of -50 adds -50 to both
            // totalProfit and totalOutcome.
            if(amount > 0) {
                totalIncome += amount;
            }
            else {
                totalOutcome += amount;
            }
        }
    }

}
