/*
 * A goal on park tickets, default 2000, which the editor can set from 1 to 1,000,000 in steps of
 * 100. It is measured by the park's running totalGuests count, not by the guests in the park right
 * now.
 */
using UnityEngine;

public class ParkTicketsGoal : NumberScenarioGoal
{
    public ParkTicketsGoal() : base(I18N.GetString("Park tickets"), 2000, 1, 1000000, 100) { }

    public override string description
    {
        get { return I18N.GetPluralString("Sell at least {0} park ticket", "Sell at least {0} park tickets", value); }
    }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.parkInfo.totalGuests >= value; }
    }

    /// <summary>
    /// The cast avoids integer division: 500 of 2000 gives 0.25.
    /// </summary>
    public override float progress { get { return Mathf.Clamp01(GameController.Instance.park.parkInfo.totalGuests/(float)value); } }
}
