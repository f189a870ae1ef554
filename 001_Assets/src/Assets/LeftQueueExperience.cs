/*
 * Experience of giving up a queue, storing the station and the time waited. The description shows
 * the attraction's name or "?", plus the wait formatted by TextUtility.formatTime. Without an
 * override of isEqualTo, any two of these match regardless of station.
 */
using UnityEngine;

public class LeftQueueExperience : Experience
{
    [SerializedReference] public StationController stationController;
    [Serialized] public int waitedTime;

    public LeftQueueExperience() : base()
    {
    }

    public LeftQueueExperience(Vector3 position, StationController stationController, int waitedTime) : base(position)
    {
        this.stationController = stationController;
        this.waitedTime = waitedTime;
    }

    public override string getDescription()
    {
        return I18N.GetString("Left the queue of {0} after {1}", stationController != null && stationController.getAttraction() != null ? stationController.getAttraction().getCustomizedName() : "?", TextUtility.formatTime(waitedTime));
    }
}
