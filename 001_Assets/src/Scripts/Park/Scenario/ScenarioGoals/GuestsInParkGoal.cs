/*
 * A goal that requires at least a set number of guests in the park at once. The default is 800,
 * and the editor can set it from 1 to 5000 in steps of 10.
 */
using UnityEngine;

public class GuestsInParkGoal : NumberScenarioGoal
{
    public GuestsInParkGoal() : base(I18N.GetString("Guest count"), 800, 1, 5000, 10) { }

    public override string description
    {
        get { return I18N.GetPluralString("Have at least {0} guest in your park", "Have at least {0} guests in your park", value); }
    }

    public override bool isCompleted
    {
        get { return GameController.Instance.park.getGuests().Count >= value; }
    }

    /// <summary>
    /// The cast avoids integer division. With 400 guests and a target of 800, the result is 0.5;
    /// with 900 guests it is clamped to 1.
    /// </summary>
    public override float progress { get { return Mathf.Clamp01(GameController.Instance.park.getGuests().Count/(float)value); } }
}
