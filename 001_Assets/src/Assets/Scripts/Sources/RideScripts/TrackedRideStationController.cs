/*
 * Adapts the generic station cycle to a tracked ride by answering each base-class query from the
 * train currently in the station. Trains report arrival through onTrainEnteredStation, which
 * records the train and activates the station; onStartRide sends it off again and clears the
 * reference. In race mode every train of the track counts as part of the station, so seat,
 * restraint and readiness checks cover all trains, and a start releases all of them. The station
 * end index also places a state display at the end of the station segment.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// The base class of the controller that controls all stations of a tracked ride attraction.
/// </summary>
public class TrackedRideStationController : StationController
{
    /// <summary>
    /// Saved with the park but left out of blueprints.
    /// </summary>
    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private Train trainInStation;
    
    /// <summary>
    /// A reference to the ride attraction.
    /// </summary>
    private TrackedRide trackedRide;

    /// <summary>
    /// The track segment index for this station that references the station start.
    /// </summary>
    [Serialized]
    public int stationStartIndex { get; private set; }

    /// <summary>
    /// The track segment index for this station that references the station end.
    /// </summary>
    [Serialized]
    public int stationEndIndex { get; private set; }

    public override void initialize(Attraction attraction)
    {
        // Assigned before the display update, which reads the ride's track and mesh generator.
        trackedRide = (TrackedRide) attraction;
        updateStationStateDisplay();
        
        base.initialize(attraction);
    }

    protected override bool canLetMoreGuestsIn()
    {
        if (!trackedRide.canLetMoreGuestsIn()) {
            return false;
        }

        if (trackedRide.isRace) {
            // In race mode, any train with a free seat lets guests in.
            foreach (Train train in trackedRide.Track.trains) {
                if (train.getFreeSeat() != null) {
                    return true;
                }
            }
            
            return false;
        } else {
            return trainInStation.getFreeSeat() != null;
        }
    }

    protected override void onStartRide()
    {
        if (trackedRide.isRace) {
            foreach (Train train in trackedRide.Track.trains) {
                train.leaveStation(this);
            }
            // Resets the finish count for the new race.
            trackedRide.finishedRacers = 0;
        } else {
            if (trainInStation != null) {
                trainInStation.leaveStation(this);
            }
        }
        
        trainInStation = null;
    }

    protected override void onStopRide()
    {
    }

    protected override bool shouldLetGuestsOut()
    {
        return trainInStation != null && trainInStation.isReadyForLettingGuestsInAndOut();
    }

    protected override void letGuestIn(Guest guest)
    {
        Train seatedTrain = trainInStation;
        
        // Starting at a random train spreads racers over the trains; the train in the station
        // remains the fallback when none has a free seat.
        if (trackedRide.isRace) {
            int randOffset = Random.Range(0, trackedRide.Track.trains.Count);
            for (int i = 0; i < trackedRide.Track.trains.Count; i++) {
                Train alternateTrainInStation = trackedRide.Track.trains[(i + randOffset) % trackedRide.Track.trains.Count];
                if (alternateTrainInStation.getFreeSeat() != null) {
                    seatedTrain = alternateTrainInStation;
                    break;
                }
            }
        }
        
        // Picks a car by weight: with per-car values 1, 3, 3, 1 the total is 8, and a roll of 3.5
        // lands on car 1, whose running sum first reaches 4.
        int totalCarProbabilityValue = 0;
        int numberOfCars = seatedTrain.cars.Count;
        for (int i = 0; i < numberOfCars; i++) {
            totalCarProbabilityValue += trackedRide.carSeatSelectionProbabilityValue(i, numberOfCars);
        }
		
        float carSelectionRand = Random.Range(0f, (float) totalCarProbabilityValue);
		
        int selectedCarIndex = 0;
        float val = 0;
        for (int i = 0; i < numberOfCars; i++) {
            val += trackedRide.carSeatSelectionProbabilityValue(i, numberOfCars);
            if (val >= carSelectionRand) {
                selectedCarIndex = i;
                break;
            }
        }
		
        int selectionDirection = 1;
        // Cars in the lower half are searched downward and the rest upward, wrapping around; with
        // 4 cars, starting at 1 visits 1, 0, 3, 2, and starting at 2 visits 2, 3, 0, 1.
        if (selectedCarIndex < numberOfCars / 2) {
            selectionDirection = -1;
        }

        int counter = 0;
        for (int i = 0; i < numberOfCars; i++) {
            // Adding numberOfCars keeps the index non-negative, since counter goes no lower than
            // minus (numberOfCars - 1).
            var index = (numberOfCars + selectedCarIndex + counter) % numberOfCars;
            var car = seatedTrain.cars[index];
            var seat = car.seats.getFreeSeat();
            if (seat != null) {
                // The guest is sent to walk to the seat rather than being seated directly.
                WalkToSeatBehaviour seatBehaviour = guest.getBehaviour<WalkToSeatBehaviour>();
                seatBehaviour.Seat = seat;
                seatBehaviour.StationController = this;
                guest.changeBehaviour(seatBehaviour);
                return;
            }

            counter += selectionDirection;
        }
        
        Debug.LogError("No free seat found although there should be some available!");
    }

    protected override bool isReadyToStart()
    {
        if (trainInStation == null) {
            return false;
        }

        // In block-sectioned mode, departure also waits until isBlocked clears for this train at
        // the station end.
        if (trackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE && trackedRide.isBlocked(trainInStation, stationEndIndex)) {
            return false;
        }
        
        return base.isReadyToStart();
    }
    
    protected override bool isReadyToContinueWithSynchronisation()
    {
        bool trainsStillMoving = false;
        for (int i = 0; i < trackedRide.Track.trains.Count; i++) {
            if (trackedRide.Track.trains[i].velocity != 0) {
                trainsStillMoving = true;
                break;
            }
        }

        // Once every train has stopped and none is in this station, there is nothing left to wait
        // for.
        if (!trainsStillMoving && trainInStation == null) {
            return true;
        }
        
        return base.isReadyToContinueWithSynchronisation();
    }

    protected override bool letGuestsOut()
    {
        // Without a train there is nobody to unload, so this reports completion.
        if (trainInStation != null) {
            return trainInStation.letGuestsOut(this);
        }
        
        return true;
    }

    protected override bool rideIsReadyForNewGuests()
    {
        if (trackedRide.isRace) {
            foreach (Train train in trackedRide.Track.trains) {
                if (!train.isReadyForLettingGuestsInAndOut()) {
                    return false;
                }
            }

            return true;
        } else {
            return trainInStation != null && trainInStation.isReadyForLettingGuestsInAndOut();
        }
    }

    protected override bool restraintsOpened()
    {
        if (trackedRide.isRace) {
            // Combines all trains with AND; with no trains the result stays true.
            bool result = true;
            foreach (Train train in trackedRide.Track.trains) {
                result &= train.restraintsOpened();
            }

            return result;
        } else {
            if (trainInStation == null) {
                return false;
            }

            return trainInStation.restraintsOpened();
        }
    }

    protected override bool restraintsClosed()
    {
        if (trackedRide.isRace) {
            bool result = true;
            foreach (Train train in trackedRide.Track.trains) {
                result &= train.restraintsClosed();
            }

            return result;
        } else {
            if (trainInStation == null) {
                return false;
            }

            return trainInStation.restraintsClosed();
        }
    }

    protected override bool needsToWaitForMoreGuests()
    {
        if (trackedRide.isRace) {
            foreach (Train train in trackedRide.Track.trains) {
                if (train.needsToWaitForMoreGuests()) {
                    return true;
                }
            }
            return false;
        } else {
            // Without a train in the station, it keeps waiting.
            if (trainInStation == null) {
                return true;
            }

            return trainInStation.needsToWaitForMoreGuests();
        }
    }

    protected override bool guestsAreOut()
    {
        return !(trackedRide.guestsAreWalkingToExit(getExit()));
    }

    protected override bool shouldLetGuestsIn()
    {
        return true;
    }

    public void onTrainEnteredStation(Train train)
    {
        trainInStation = train;
        state = State.ACTIVE;
    }

    public override Vector3 getPosition()
    {
        if (trackedRide == null)
            return Vector3.zero;
        // Reports the start of the segment after the station end, or Vector3.zero before
        // initialize has set the ride.
        return trackedRide.Track.getPoint(stationEndIndex + 1, 0);
    }

    public void setStationStartIndex(int stationStartIndex)
    {
        this.stationStartIndex = stationStartIndex;
    }

    public void setStationEndIndex(int stationEndIndex)
    {
        this.stationEndIndex = stationEndIndex;
        // Moving the end rebuilds the display at the new segment.
        updateStationStateDisplay();
    }

    private void updateStationStateDisplay()
    {
        // Does nothing without a display prefab or with an index outside the segment list.
        if (trackedRide.meshGenerator.stationStateDisplayGO == null || stationEndIndex < 0 || stationEndIndex > trackedRide.Track.trackSegments.Count - 1) {
            return;
        }

        TrackSegment4 segment = trackedRide.Track.trackSegments[stationEndIndex];
        if (!(segment is Station)) {
            return;
        }
        // The old display is destroyed first, so only one exists per station.
        if (stationStateDisplay != null) {
            Object.Destroy(stationStateDisplay.gameObject);
            stationStateDisplay = null;
        }
        stationStateDisplay = Object.Instantiate<StationStateDisplay>(trackedRide.meshGenerator.stationStateDisplayGO);
        stationStateDisplay.stationController = this;

        stationStateDisplay.transform.parent = segment.transform;
        // Faces the display along the tangent at the segment end and places it at the track pivot
        // there.
        stationStateDisplay.transform.forward = segment.getTangentPoint(1);
        stationStateDisplay.transform.position = trackedRide.meshGenerator.getTrackPivot(segment.getEndpoint(), segment.getNormal(1));
    }

    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\nTrain: " + trainInStation;
        return debugInfo;
    }
}
