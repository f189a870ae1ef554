/*
 * Every tenth tick, and only while roaming, an entertainer collects the persons within three units
 * and cheers each guest not cheered in the last 120 park-time units: it stamps the guest's time,
 * sets their entertainer influence to 1 and counts them, raising the stats event per guest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks around in a costume and cheers up the guests close to them.
/// </summary>
public class Entertainer : Employee
{
    private const float entertainRadius = 3f;
    private const int entertainAgainAfter = 120;

    [Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public int guestsEntertained { get; private set; }

    private readonly List<Person> nearbyPeople = new List<Person>();

    protected override void tick()
    {
        base.tick();
        // With decisionFrameOffset 3 the search runs when tickCount is 7, 17, 27, so different
        // offsets spread employees over different ticks.
        if ((tickCount + decisionFrameOffset) % 10 != 0 || !(currentBehaviour is RoamingBehaviour))
            return;
        gameController.park.getNearbyPersons(transform.position, entertainRadius, nearbyPeople);
        foreach (Person person in nearbyPeople)
        {
            Guest guest = person as Guest;
            if (guest == null || ParkInfo.ParkTime - guest.lastEntertainedTime < entertainAgainAfter)
                continue;
            guest.lastEntertainedTime = ParkInfo.ParkTime;
            guest.entertainerInfluence = 1f;
            guestsEntertained++;
            raiseOnCompletedTasksStatChanged();
        }
    }

    public override string getCompletedTasksString()
    {
        return I18N.GetString("Guests entertained: {0}", TextUtility.formatNumber(guestsEntertained));
    }

    public override string getJobName()
    {
        return I18N.GetString("Entertainer");
    }
}
