/*
 * Configures a scenic tracked ride under the transport category and research type.
 */
using UnityEngine;

public class TransportRide : TrackedRide
{
    protected override void Reset()
    {
        base.Reset();
        categoryTag = "Attractions/Tracked Rides/Transport Ride";
        isScenicRide = true;
    }

    public override ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.TRANSPORT_RIDE;
    }
}
