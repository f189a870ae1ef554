/*
 * A goal that requires the park's money to reach a set amount. The default is 50,000, and the
 * editor can set it from 1,000 to 100,000 in steps of 1,000.
 */
using UnityEngine;

public class MoneyGoal : MoneyScenarioGoal
{
    public MoneyGoal() : base(I18N.GetString("Money"), 50000, 1000, 100000, 1000)
    { }

    public override string description
    {
        get { return I18N.GetString("Have at least {0}", TextUtility.formatMoney(value)); }
    }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.parkInfo.money >= value; }
    }

    /// <summary>
    /// With 25,000 money and a target of 50,000, the result is 0.5; a negative balance clamps to 0.
    /// </summary>
    public override float progress { get { return Mathf.Clamp01(GameController.Instance.park.parkInfo.money/value); } }
}
