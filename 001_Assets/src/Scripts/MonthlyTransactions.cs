/*
 * Records one month's money movements as signed running sums per Transaction category, along with
 * snapshots of the end-of-month balance, population and ratings, all serialized with protobuf-net.
 * Static tables group the categories into SHOPS, RIDES and OTHER and hold their localized display
 * names. OVERALL or null stands for every category recorded this month. Income, expenses and net
 * totals come from walking getTransactionsForGroup and filtering on the sign of each sum.
 */
using ProtoBuf;
using System.Collections.Generic;

[ProtoContract]
public class MonthlyTransactions
{
    [ProtoMember(1)]
    public int month { get; private set; }

    [ProtoMember(2)]
    public int year { get; private set; }

    [ProtoMember(3)]
    public float endOfMonthBalance;

    /// <summary>
    /// Category to accumulated signed amount; a category that is missing was never recorded this
    /// month.
    /// </summary>
    [ProtoMember(4)]
    private Dictionary<Transaction, float> transactions = new Dictionary<Transaction, float>();

    [ProtoMember(5)]
    public int endOfMonthParkPopulation;

    [ProtoMember(7)]
    public float endOfMonthRatingPriceSatisfaction;

    [ProtoMember(8)]
    public float endOfMonthRatingExperiences;

    [ProtoMember(9)]
    public float endOfMonthRatingCleanliness;

    [ProtoMember(10)]
    public float endOfMonthRatingHappiness;

    [ProtoMember(11)]
    public float endOfMonthRatingOverall;

    /// <summary>
    /// With this constructor month and year stay 0.
    /// </summary>
    public MonthlyTransactions()
    {
    }

    public MonthlyTransactions(int month, int year) : this()
    {
        this.month = month;
        this.year = year;
    }

    public void addTransaction(Transaction type, float value)
    {
        // The first value is inserted and later ones are added; income is stored as positive and
        // costs as negative, as getIncome and getExpenses split on the sign. E.g. FOOD +10 then +5
        // gives 15.
        if (!transactions.ContainsKey(type))
        {
            transactions.Add(type, value);
        }
        else
        {
            transactions[type] += value;
        }
    }

    public float getSum(Transaction type)
    {
        // An unrecorded category counts as 0.
        if (!transactions.ContainsKey(type))
        {
            return 0f;
        }

        return transactions[type];
    }

    /// <summary>
    /// Both comparers test enum values for equality and hash by their integer, e.g. RIDES hashes to
    /// 1.
    /// </summary>
    private static Dictionary<Group, List<Transaction>> groupTransactionMappings = new Dictionary<Group, List<Transaction>>(GroupComparer.Instance);

    private static Dictionary<Transaction, string> transactionNameMappings = new Dictionary<Transaction, string>(TransactionComparer.Instance);

    private static Dictionary<Group, string> groupNameMappings = new Dictionary<Group, string>(GroupComparer.Instance);

    /// <summary>
    /// Runs the I18N lookups once, so the names use the language in effect when the type is first
    /// used.
    /// </summary>
    static MonthlyTransactions()
    {
        groupTransactionMappings.Add(Group.SHOPS, new List<Transaction>
        {
            Transaction.FOOD,
            Transaction.SOUVENIR,
            Transaction.SHOP_ADMISSION,
            Transaction.SUPPLIES
        });

        groupTransactionMappings.Add(Group.RIDES, new List<Transaction>
        {
            Transaction.RIDE_ADMISSION,
            Transaction.RIDE_MAINTENANCE
        });

        groupTransactionMappings.Add(Group.OTHER, new List<Transaction>
        {
            Transaction.PARK_ADMISSION,
            Transaction.CONSTRUCTION,
            Transaction.WAGES,
            Transaction.LAND,
            Transaction.LOAN,
            Transaction.ADVERTISING,
            Transaction.RESEARCH,
            Transaction.REWARD
        });

        transactionNameMappings.Add(Transaction.FOOD, I18N.GetString("Food/Drinks"));
        transactionNameMappings.Add(Transaction.SOUVENIR, I18N.GetString("Souvenirs"));
        transactionNameMappings.Add(Transaction.SUPPLIES, I18N.GetString("Supplies"));
        transactionNameMappings.Add(Transaction.PARK_ADMISSION, I18N.GetString("Park Admissions"));
        transactionNameMappings.Add(Transaction.SHOP_ADMISSION, I18N.GetString("Shop Admissions"));
        transactionNameMappings.Add(Transaction.RIDE_ADMISSION, I18N.GetString("Ride Admissions"));
        transactionNameMappings.Add(Transaction.CONSTRUCTION, I18N.GetString("Construction"));
        transactionNameMappings.Add(Transaction.WAGES, I18N.GetString("Wages"));
        transactionNameMappings.Add(Transaction.LAND, I18N.GetString("Land"));
        transactionNameMappings.Add(Transaction.RIDE_MAINTENANCE, I18N.GetString("Ride Maintenance"));
        transactionNameMappings.Add(Transaction.LOAN, I18N.GetString("Loan"));
        transactionNameMappings.Add(Transaction.ADVERTISING, I18N.GetString("Advertising"));
        transactionNameMappings.Add(Transaction.RESEARCH, I18N.GetString("Research"));
        transactionNameMappings.Add(Transaction.REWARD, I18N.GetString("Rewards"));

        groupNameMappings.Add(Group.SHOPS, I18N.GetString("Shops"));
        groupNameMappings.Add(Group.RIDES, I18N.GetString("Rides"));
        groupNameMappings.Add(Group.OTHER, I18N.GetString("Other"));
        // OVERALL has a name but no category list; getTransactionsForGroup treats it as all
        // recorded categories.
        groupNameMappings.Add(Group.OVERALL, I18N.GetString("Overall"));
    }

    public static string getGroupName(Group group)
    {
        // Unmapped groups and transactions display as "?".
        if (!groupNameMappings.ContainsKey(group))
        {
            return "?";
        }

        return groupNameMappings[group];
    }

    public static string getTransactionName(Transaction transaction)
    {
        if (!transactionNameMappings.ContainsKey(transaction))
        {
            return "?";
        }

        return transactionNameMappings[transaction];
    }

    public IEnumerable<TransactionValue> getTransactionsForGroup(Group? group)
    {
        IEnumerable<Transaction> transactionsEnumeration;
        // A specific group lists all of its mapped categories, including unrecorded ones with
        // value 0; OVERALL or null lists only the recorded keys.
        if (group.HasValue && group.Value != Group.OVERALL)
        {
            transactionsEnumeration = groupTransactionMappings[group.Value];
        }
        else
        {
            // The iterator is lazy and reads the live dictionary, so calling addTransaction with a
            // new category while it is enumerating makes the Dictionary throw.
            transactionsEnumeration = transactions.Keys;
        }

        foreach (var t in transactionsEnumeration)
        {
            yield return new TransactionValue()
            {
                transaction = t,
                value = this.getSum(t)
            };
        }
    }

    public float getIncome(Group group)
    {
        float value = 0f;
        foreach (var t in getTransactionsForGroup(group))
        {
            // E.g. OTHER with PARK_ADMISSION 300, WAGES -120 and LAND -50 gives income 300,
            // expenses -170 and an overall total of 130.
            if (t.value > 0f)
            {
                value += t.value;
            }
        }

        return value;
    }

    public float getExpenses(Group group)
    {
        float value = 0f;
        foreach (var t in getTransactionsForGroup(group))
        {
            // Expenses come back as a negative sum, not a magnitude.
            if (t.value < 0f)
            {
                value += t.value;
            }
        }

        return value;
    }

    public float getOverall()
    {
        // Net of every category recorded this month.
        return getOverall(null);
    }

    public float getOverall(Group? group)
    {
        float value = 0f;
        foreach (var t in getTransactionsForGroup(group))
        {
            value += t.value;
        }

        return value;
    }

    public enum Transaction
    {
        FOOD,
        SOUVENIR,
        SUPPLIES,
        PARK_ADMISSION,
        SHOP_ADMISSION,
        RIDE_ADMISSION,
        CONSTRUCTION,
        WAGES,
        LAND,
        RIDE_MAINTENANCE,
        LOAN,
        ADVERTISING,
        RESEARCH,
        REWARD
    }

    public enum Group
    {
        SHOPS,
        RIDES,
        OTHER,
        OVERALL
    }

    private class TransactionComparer : IEqualityComparer<Transaction>
    {
        public static readonly TransactionComparer Instance = new TransactionComparer();

        public bool Equals(Transaction x, Transaction y)
        {
            return x == y;
        }

        public int GetHashCode(Transaction obj)
        {
            return (int)obj;
        }
    }
    private class GroupComparer : IEqualityComparer<Group>
    {
        public static readonly GroupComparer Instance = new GroupComparer();

        public bool Equals(Group x, Group y)
        {
            return x == y;
        }

        public int GetHashCode(Group obj)
        {
            return (int)obj;
        }
    }
}
