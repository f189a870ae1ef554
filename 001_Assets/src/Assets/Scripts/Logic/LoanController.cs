/*
 * Keeps the park's four-slot board of bank loan offers, each slot holding a LoanPlan whose size
 * grows with its slot index. initialize must run once the park exists: it creates the slots for a
 * new park, hooks up plans restored from a save, fills empty slots and subscribes to month
 * changes. Every third month, generateLoanPlans swaps out stale offers that are not taken and
 * raises onLoanPlansChanged. Whenever a plan reports a state change, the controller passes it on
 * as onActiveLoansChanged. Offers are rolled from a fixed table of banks, each with
 * NumberGenerator triples for interest, amount and months.
 */
using System;
using System.Linq;
using UnityEngine;

public class LoanController : SerializedRawObject
{
    public delegate void OnActiveLoansChangedHandler();
    public event OnActiveLoansChangedHandler onActiveLoansChanged;

    public delegate void OnLoanPlansChangedHandler();
    public event OnLoanPlansChangedHandler onLoanPlansChanged;

    [Serialized]
    public LoanPlan[] loanPlans { get; private set; }
    /// <summary>
    /// Cap checked by mayTakeAnotherLoan; with 2, a third plan can only be taken after one of the
    /// active ones ends.
    /// </summary>
    public int maxLoans = 2;

    [Serialized]
    public int totalLoansTaken { get; set; }

    [Serialized]
    public int totalLoansPayedBack { get; set; }
    
    /// <summary>
    /// Counts the plans that are currently taken; mayTakeAnotherLoan compares this count to
    /// maxLoans.
    /// </summary>
    public int activeLoanCount
    {
        get
        {
            return GameController.Instance.park.loanController.loanPlans.Count(l => l.isActive);
        }
    }

    public void initialize(Park park)
    {
        if (loanPlans == null)
        {
            // A fresh park gets four empty slots; a loaded park keeps its deserialized array, so
            // the slot count comes from the save.
            loanPlans = new LoanPlan[4];
        }

        // plans loaded with the park report their state as generated ones do
        foreach (LoanPlan plan in loanPlans)
        {
            if (plan != null)
            {
                plan.onLoanPlanStateChanged += onLoanPlanStateChanged;
            }
        }

        // Fills null slots and replaces stale offers at once; unlike the monthly path, no
        // onLoanPlansChanged is raised here.
        generateLoanPlans();
        EventManager.Instance.OnMonthChanged += onMonthChanged;
    }

    private void onMonthChanged(int newMonth)
    {
        bool shouldUpdateOnHandler = false;
        // Only months divisible by 3 refresh offers, e.g. months 3, 6 and 9 do, 4 and 5 do not.
        if (newMonth % 3 == 0)
        {
            shouldUpdateOnHandler = generateLoanPlans();
        }

        if (shouldUpdateOnHandler && onLoanPlansChanged != null)
        {
            onLoanPlansChanged();
        }
    }

    private Bank getRandomBank()
    {
        Bank[] banks = new Bank[]
        {
            new Bank(I18N.GetString("Happy Co. Finance"), new NumberGenerator(0.01f, 7, 14, 4, 8), new NumberGenerator(1000f, 8, 12, 12, 18), new NumberGenerator(3f, 4, 8)),
            new Bank(I18N.GetString("Flathead Bank"), new NumberGenerator(0.01f, 3, 7, 4, 8), new NumberGenerator(1000f, 2, 6, 7, 9), new NumberGenerator(3f, 2, 8)),
            new Bank(I18N.GetString("East River Bank"), new NumberGenerator(0.01f, 5, 10, 4, 8), new NumberGenerator(1000f, 3, 8, 9, 12), new NumberGenerator(3f, 2, 8)),
            new Bank(I18N.GetString("Bank Forward"), new NumberGenerator(0.01f, 2, 8, 4, 8), new NumberGenerator(1000f, 3, 8, 9, 12), new NumberGenerator(3f, 2, 8)),
            new Bank(I18N.GetString("Bank Of Elmwood"), new NumberGenerator(0.01f, 8, 15, 4, 9), new NumberGenerator(1000f, 6, 10, 12, 20), new NumberGenerator(3f, 4, 12)),
            new Bank(I18N.GetString("Currie State Bank"), new NumberGenerator(0.01f, 5, 10, 4, 8), new NumberGenerator(1000f, 3, 8, 9, 12), new NumberGenerator(3f, 2, 8)),
            new Bank(I18N.GetString("Lake National Bank"), new NumberGenerator(0.01f, 5, 12, 4, 8), new NumberGenerator(1000f, 4, 9, 10, 12), new NumberGenerator(3f, 2, 9)),
            new Bank(I18N.GetString("Peoples State Bank Of Commerce"), new NumberGenerator(0.01f, 6, 9, 4, 8), new NumberGenerator(1000f, 4, 9, 10, 12), new NumberGenerator(3f, 4, 9))
        };

        // Range with int bounds excludes the upper bound, so each of the 8 bank indices is equally
        // likely; the table is rebuilt on every call.
        return banks[UnityEngine.Random.Range(0, banks.Length)];
    }

    private LoanPlan generatePlan(int level)
    {
        LoanPlan plan = getRandomBank().generatePlan(level);
        
        // Every new plan is hooked up so that taking, paying off or ending it reaches
        // onActiveLoansChanged.
        plan.onLoanPlanStateChanged += onLoanPlanStateChanged;

        return plan;
    }

    private void onLoanPlanStateChanged()
    {
        if (onActiveLoansChanged != null)
        {
            onActiveLoansChanged();
        }
    }

    public bool mayTakeAnotherLoan()
    {
        return activeLoanCount < maxLoans;
    }

    private bool generateLoanPlans()
    {
        bool shouldUpdateOnHandler = false;
        for (int i = 0; i < loanPlans.Length; i++)
        {
            // A slot is kept when its plan is taken, or when its age in park time is at most 300
            // times a roll of 2 to 5, i.e. 600 to 1500, rolled afresh per slot on each call.
            // Example: appeared at 1000, now 2000, age 1000 survives a roll of 4 (limit 1200) but
            // is replaced on a roll of 3 (limit 900).
            if (loanPlans[i] != null && (loanPlans[i].isActive || ParkInfo.ParkTime - loanPlans[i].appearedTime <= 300 * UnityEngine.Random.Range(2, 6)))
            {
                continue;
            }
            
            // The slot index is the level, so slot 3 draws larger level terms than slot 0.
            loanPlans[i] = generatePlan(i);
            shouldUpdateOnHandler = true;
        }

        return shouldUpdateOnHandler;
    }

    /// <summary>
    /// Produces multiplier * (levelRoll * level + baseRoll), with both rolls from int Range and
    /// exclusive upper bounds. Example with (0.01, 7, 14, 4, 8) at level 2: rolls of 5 and 9 give
    /// 0.01 * (10 + 9) = 0.19. When both level bounds keep their default of 0, the level term is 0.
    /// </summary>
    struct NumberGenerator
    {
        private int randomMin, randomMax;
        private int levelRandomMin, levelRandomMax;
        private float multiplier;

        public NumberGenerator(float multiplier, int randomMin, int randomMax, int levelRandomMin = 0, int levelRandomMax = 0)
        {
            this.randomMin = randomMin;
            this.randomMax = randomMax;

            this.levelRandomMin = levelRandomMin;
            this.levelRandomMax = levelRandomMax;

            this.multiplier = multiplier;
        }

        public float generate(int level)
        {
            return multiplier * ((UnityEngine.Random.Range(levelRandomMin, levelRandomMax) * level) + UnityEngine.Random.Range(randomMin, randomMax));
        }
    }

    struct Bank
    {
        private string name;
        private NumberGenerator interest, amount, months;

        public Bank(string name, NumberGenerator interest, NumberGenerator amount, NumberGenerator months)
        {
            this.name = name;
            this.interest = interest;
            this.amount = amount;
            this.months = months;
        }

        /// <summary>
        /// appearedTime stamps park time for the age check in generateLoanPlans. Interest comes out
        /// as a fraction that LoanPlan.totalCost adds to 1. months is cast to int, and with
        /// multiplier 3 it is a multiple of 3, e.g. a roll of 4 gives 12.
        /// </summary>
        public LoanPlan generatePlan(int level)
        {
            return new LoanPlan()
            {
                name = name,
                amount = amount.generate(level),
                appearedTime = ParkInfo.ParkTime,
                interest = interest.generate(level),
                months = (int)months.generate(level),
                isActive = false,
            };
        }
    }
}
