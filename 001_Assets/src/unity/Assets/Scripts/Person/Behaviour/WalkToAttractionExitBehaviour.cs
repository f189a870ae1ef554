/*
 * Takes a guest off a finished ride. The behaviour tree follows a waypoint path to the station's
 * exit, then rates the attraction. The caller sets stationController, and fromSeat on tracked
 * rides, before switching here. If the station, its attraction or its exit is missing, the guest
 * is teleported instead. Changing away clears fromSeat and takes the guest off the attraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guest whose ride has ended walks from its seat out through the station's exit and rates the ride.
/// </summary>
public class WalkToAttractionExitBehaviour : TreeBehaviour
{
    [NonSerialized, SerializedReference]
    public StationController stationController;

    /// <summary>
    /// The seat the guest got up from (only known on tracked rides).
    /// </summary>
    [NonSerialized, SerializedReference]
    public Seat fromSeat;

    private Attraction attraction;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FollowWaypointPathAction("path", 0.1f, false),
            new RateAttractionAction("attraction")
        );
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // Without a station, attraction or exit there is no route to build, so base setup is
        // skipped and the guest is placed at a valid position.
        if (stationController == null || stationController.getAttraction() == null || stationController.getExit() == null)
        {
            person.teleportToValidPosition();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        attraction = stationController.getAttraction();
        dataContext.set("attraction", attraction);
        dataContext.set("path", getPathToExit(stationController.getExit()));
    }

    private List<Vector3> getPathToExit(Exit exit)
    {
        TrackedRide trackedRide = attraction as TrackedRide;
        // A tracked ride with a known seat builds the whole route from seat to exit itself.
        // Otherwise a flat ride links the waypoints closest to the guest and to the exit, and any
        // other case starts from an empty list.
        if (trackedRide != null && fromSeat != null)
            return trackedRide.getPathFromSeatToExit(fromSeat, exit);

        List<Vector3> path = null;
        FlatRide flatRide = attraction as FlatRide;
        if (flatRide != null)
        {
            path = flatRide.getPathFromTo(flatRide.getClosestWaypointTo(person.transform.position),
                flatRide.getClosestWaypointTo(exit.centerPosition));
        }
        if (path == null)
            path = new List<Vector3>();

        // After both inserts at index 0, the list begins with a point 0.55 units out along the
        // exit's path direction, then the exit centre, then any ride waypoints. The tracked-ride
        // route gets neither point.
        path.Insert(0, exit.centerPosition);
        path.Insert(0, exit.centerPosition + exit.getPathDirection() * 0.55f);
        return path;
    }

    protected override void onFinished()
    {
        // The experience records the guest's position and the station at the moment the route and
        // rating are done.
        person.experienceLog.addExperience(new LeftAttractionExperience(person.transform.position, stationController));

        base.onFinished();
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        fromSeat = null;
        // attraction is only set by Initialize, so a guest that was teleported away is not removed
        // here.
        if (attraction != null)
        {
            attraction.removeGuestOnRide((Guest) person);
            attraction.onGuestLeft((Guest) person);
        }
    }

    public override string getDescription()
    {
        return I18N.GetString("Leaving {0}", stationController.getAttraction().getCustomizedName());
    }
}
