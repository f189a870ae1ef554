/*
 * A goal that requires the park's price satisfaction rating to reach a set fraction, 0.5 by
 * default. The description shows that fraction as a whole percentage.
 */
using UnityEngine;

public class ParkPricesGoal : PercentageScenarioGoal
{
    public ParkPricesGoal() : base(I18N.GetString("Price satisfaction rating"), 0.5f) { }

    public override string description
    {
        get { return I18N.GetString("Have a price satisfaction rating of at least {0}", TextUtility.formatPercentage(value, 0)); }
    }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.parkInfo.RatingPriceSatisfaction >= value; }
    }

    public override float progress
    {
        // A rating of 0.1 against a target of 0.5 gives 0.2; ratings above the target clamp to 1.
        get { return Mathf.Clamp01(GameController.Instance.park.parkInfo.RatingPriceSatisfaction/value); }
    }
}
