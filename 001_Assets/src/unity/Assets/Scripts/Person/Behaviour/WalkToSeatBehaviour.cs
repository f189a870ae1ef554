/*
 * Walks a guest admitted to a ride to its seat. The caller sets StationController and Seat first.
 * Initialize counts the guest on the ride, reserves the seat and builds the path, and the tree
 * follows it. On finishing, the seat is occupied, the guest sits, the attraction and the
 * experience log are told, and OnAttractionBehaviour takes over with the attraction set. On
 * failure or on leaving early, a seat that was reserved but not yet occupied is freed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A guest that has been let into an attraction walks from the entrance to its seat and sits down.
/// </summary>
public class WalkToSeatBehaviour : TreeBehaviour
{
    [NonSerialized, SerializedReference]
    public StationController StationController;

    [NonSerialized, SerializedReference]
    public Seat Seat;

    private Attraction attraction;

    protected override BehaviourTree.Node setupTree()
    {
        return new FollowWaypointPathAction("path", 0.1f, false);
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // A missing station, attraction or seat fails the behaviour before Initialize, so nothing
        // is reserved or counted yet.
        if (StationController == null || StationController.getAttraction() == null || Seat == null)
        {
            onFailed();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        attraction = StationController.getAttraction();
        attraction.addGuestOnRide((Guest) person);
        Seat.reserve();

        dataContext.set("path", getPathToSeat());
    }

    private List<Vector3> getPathToSeat()
    {
        TrackedRide trackedRide = attraction as TrackedRide;
        // A tracked ride routes from the station's entrance to the seat. A flat ride links the
        // waypoints nearest the guest and the seat, and otherwise the list starts empty.
        if (trackedRide != null && StationController.getEntrance() != null)
            return trackedRide.getPathFromEntranceToSeat(StationController.getEntrance(), Seat);

        List<Vector3> path = null;
        FlatRide flatRide = attraction as FlatRide;
        if (flatRide != null)
        {
            path = flatRide.getPathFromTo(flatRide.getClosestWaypointTo(person.transform.position),
                flatRide.getClosestWaypointTo(Seat.transform.position));
        }
        if (path == null)
            path = new List<Vector3>();

        // Only the flat-ride and empty cases get the seat position put at the front; the
        // tracked-ride route is returned as built.
        path.Insert(0, Seat.transform.position);
        return path;
    }

    protected override void onFinished()
    {
        Seat.beOccupied(person);
        person.sitDownOn(Seat);

        Guest guest = (Guest) person;
        attraction.onGuestEntered(guest);
        person.experienceLog.addExperience(new EnteredAttractionExperience(person.transform.position, StationController));

        // The person's own OnAttractionBehaviour instance is given the attraction before the
        // switch, because it is taken from the person rather than created here.
        OnAttractionBehaviour onAttractionBehaviour = person.getBehaviour<OnAttractionBehaviour>();
        onAttractionBehaviour.attraction = attraction;
        person.changeBehaviour(onAttractionBehaviour);
    }

    protected override void onFailed()
    {
        // A null occupiedByPerson means the seat was only reserved, so freeing it undoes
        // Initialize's reserve. A seat already sat on is left alone.
        if (Seat != null && Seat.occupiedByPerson == null)
            Seat.beFreed();

        // This takes back the addGuestOnRide done in Initialize; attraction stays null when the
        // behaviour failed before Initialize.
        if (attraction != null)
            attraction.removeGuestOnRide((Guest) person);

        base.onFailed();
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        if (Seat != null && Seat.occupiedByPerson == null) // he left before sitting down: the seat he reserved is free again
            Seat.beFreed();
    }

    public override string getDescription()
    {
        return I18N.GetString("Getting on {0}", StationController.getAttraction().getCustomizedName());
    }
}
