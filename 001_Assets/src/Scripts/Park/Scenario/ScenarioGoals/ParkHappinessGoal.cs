/*
 * A goal that requires the park's happiness rating to reach a set fraction, 0.5 by default. The
 * description shows that fraction as a whole percentage.
 */
using UnityEngine;

public class ParkHappinessGoal : PercentageScenarioGoal
{
    public ParkHappinessGoal() : base(I18N.GetString("Happiness rating"), 0.5f) { }

    public override string description
    {
        get { return I18N.GetString("Have a happiness rating of at least {0}", TextUtility.formatPercentage(value, 0)); }
    }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.parkInfo.RatingHappiness >= value; }
    }

    /// <summary>
    /// A rating of 0.4 against a target of 0.5 gives 0.8; ratings above the target clamp to 1.
    /// </summary>
    public override float progress { get { return Mathf.Clamp01(GameController.Instance.park.parkInfo.RatingHappiness/value); } }
}
