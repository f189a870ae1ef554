/*
 * Effect a consumed product has on one of a person's needs, scaled by a multiplier; food and drink
 * also raise toilet urgency.
 */
using System;

[Serializable]
public class ConsumableEffect
{
    public enum AffectedStat
    {
        HUNGER,
        THIRST,
        HAPPINESS,
        TIREDNESS,
        SUGARBOOST
    };

    public AffectedStat affectedStat;
    public float amount;

    /*
     * Apply the effect to the person while using a multiplicator for the amount.
     */
    public void applyTo(Person person, float multiplicator)
    {
        // For example, an amount of -0.5 with a multiplicator of 2 changes the stat by -1.
        float adjustedAmount = amount * multiplicator;

        switch (affectedStat)
        {
            case AffectedStat.HUNGER:
                person.Hunger += adjustedAmount;
                break;

            case AffectedStat.THIRST:
                person.Thirst += adjustedAmount;
                break;

            case AffectedStat.HAPPINESS:
                person.Happiness += adjustedAmount;
                break;

            case AffectedStat.TIREDNESS:
                person.Tiredness += adjustedAmount;
                break;

            case AffectedStat.SUGARBOOST:
                person.SugarBoost += adjustedAmount;
                break;
        }

        // Thirst effects add 40% of the absolute change to toilet urgency and hunger effects 20%,
        // so the example above raises it by 0.4 for thirst.
        if (this.affectedStat == AffectedStat.THIRST)
        {
            person.ToiletUrgency += Math.Abs(adjustedAmount) * 0.4f;
        }
        else if (this.affectedStat == AffectedStat.HUNGER)
        {
            person.ToiletUrgency += Math.Abs(adjustedAmount) * 0.2f;
        }
    }
}
