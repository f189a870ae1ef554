using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/**
 * A track is a number of segments that defines the path a coaster train follows.
**/
public class Track4 : SerializedMonoBehaviour
{
    public delegate void OnAddTrackSegmentHandler(TrackSegment4 trackSegment);
    public delegate void OnRemoveTrackSegmentHandler(TrackSegment4 trackSegment);
    public event OnAddTrackSegmentHandler OnAddTrackSegment;
    public event OnRemoveTrackSegmentHandler OnRemoveTrackSegment;

    /// <summary>
    /// Segment order is track order. A track position t is a segment index plus a fraction inside
    /// that segment, so t runs over [0, Count). Neighbouring indices wrap through
    /// getNextSegmentIndex and getPreviousSegmentIndex.
    /// </summary>
    public List<TrackSegment4> trackSegments = new List<TrackSegment4>();
    /// <summary>
    /// Each train's trainNumber equals its index in this list; addTrain and removeTrain keep that
    /// true.
    /// </summary>
    public List<Train> trains = new List<Train>();

    public TrackedRide TrackedRide
    {
        get => __trackedRide;
        // Reparents the track under the ride with zero local position and rotation, so track
        // coordinates are in the ride's local space.
        set
        {
            __trackedRide = value;
            transform.parent = __trackedRide.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Recomputed only after addSegment or removeSegment has set the dirty flag. Recomputing also
    /// rewrites every segment's isConnectedToNextSegment and isConnectedToPreviousSegment flags.
    /// Those flags are written nowhere else in this class.
    /// </summary>
    public bool isClosedTrack
    {
        get
        {
            if (__isClosedTrackDirty)
            {
                __isClosedTrack = recalculateIsClosedTrack();
                __isClosedTrackDirty = false;
            }
            return __isClosedTrack;
        }
    }

    /// <summary>
    /// Cached list, rebuilt on first read after a segment is added or removed or onCarTypeChanged
    /// runs.
    /// </summary>
    private List<TrainSpawnLocation> TrainSpawnLocations
    {
        get
        {
            if (__trainSpawnLocationsDirty)
            {
                __trainSpawnLocations = findTrainSpawnLocations();
                __trainSpawnLocationsDirty = false;
            }
            return __trainSpawnLocations;
        }
    }

    bool __isClosedTrack;
    bool __isClosedTrackDirty;
    bool __trainSpawnLocationsDirty;
    /// <summary>
    /// Starts empty and not dirty, so reads before the first addSegment return an empty list
    /// without searching.
    /// </summary>
    List<TrainSpawnLocation> __trainSpawnLocations = new List<TrainSpawnLocation>();
    TrackedRide __trackedRide;

    /// <summary>
    /// A track with no ride is killed and the base initialization is skipped.
    /// </summary>
    public override void Initialize()
    {
        if (TrackedRide == null)
        {
            Debug.LogWarning("Track (" + getDebugData() + ") doesn't belong to any tracked ride! Killing.");
            Kill();
            return;
        }
        base.Initialize();
    }

    public void addSegment(TrackSegment4 segment, int position)
    {
        // The previous segment is looked up before the insert, using the wrapping index. With 3
        // segments and position 0, it is index 2, which is still last after the insert. At
        // position 2 it is index 1, and the old index 2 moves to 3.
        TrackSegment4 previousSegment = null;
        if (trackSegments.Count > 0)
        {
            previousSegment = trackSegments[getPreviousSegmentIndex(position)];
        }
        trackSegments.Insert(position, segment);
        __isClosedTrackDirty = true;
        __trainSpawnLocationsDirty = true;
        // The track is set before the segment's initiation and length calculation run.
        segment.setTrack(this);
    
        // some initiation stuff
        if (!segment.isInitiated)
        {
            segment.initiateFromPreviousSegment(previousSegment);
        }
        segment.calculateLengthAndNormals(previousSegment);
        segment.onAddedToTrack();

        segment.transform.parent = transform;

        // handle block areas specific settings
        if (segment.enforcesBlockSectionedMode())
        {
            TrackedRide.operationMode = TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
        }

        if (OnAddTrackSegment != null)
        {
            OnAddTrackSegment(segment);
        }
    }

    /// <summary>
    /// No index wrapping here, so position must be a valid index. The removed segment is neither
    /// reparented nor killed by this method.
    /// </summary>
    public void removeSegment(int position)
    {
        TrackSegment4 removedSegment = trackSegments[position];
        trackSegments.RemoveAt(position);
        __isClosedTrackDirty = true;
        __trainSpawnLocationsDirty = true;
        removedSegment.onRemovedFromTrack();
    
        // The operation mode is rescanned only when a block segment leaves the track.
        if (removedSegment.isBlockSegment())
        {
            redetermineOperationMode();
        }

        if (OnRemoveTrackSegment != null)
        {
            OnRemoveTrackSegment(removedSegment);
        }
    }

    void redetermineOperationMode()
    {
        // Resets to continuous first; the first segment that enforces block sectioning switches
        // the mode and ends the scan.
        TrackedRide.operationMode = TrackedRide.OperationMode.CONTINUOUS_CIRCUIT_MODE;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            if (trackSegments[i].enforcesBlockSectionedMode())
            {
                TrackedRide.operationMode = TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
                return;
            }
        }
    }

    public int getPreviousSegmentIndex(int currentIndex)
    {
        // Index 0 wraps to the last index. With 5 segments, 0 gives 4 and 3 gives 2.
        int previousSegmentIndex = currentIndex - 1;
        if (previousSegmentIndex < 0)
        {
            previousSegmentIndex = trackSegments.Count - 1;
        }
        return previousSegmentIndex;
    }

    public int getNextSegmentIndex(int currentIndex)
    {
        // The last index wraps to 0: with 5 segments, 4 gives 0. This needs at least one segment,
        // since a modulo by zero throws.
        return (currentIndex + 1) % trackSegments.Count;
    }

    public void onCarTypeChanged()
    {
        // Only invalidates the spawn-location cache; the rebuild happens on the next read of
        // TrainSpawnLocations.
        __trainSpawnLocationsDirty = true;
    }

    public void assignStationControllers()
    {
        // For each station spawn location, a controller already held by one of its segments is
        // reused, otherwise a new one is created. The controller is registered with the ride and
        // written to every segment of the station. Controllers that were registered but not reused
        // are then unlinked from synchronization.
        List<TrainSpawnLocation> blocks = TrainSpawnLocations;
        // Copied before clearStationControllers runs, so the previously registered controllers are
        // still known afterwards.
        List<StationController> unassignedStationControllers = new List<StationController>(TrackedRide.getStationControllers());
        TrackedRide.clearStationControllers();
        foreach (TrainSpawnLocation spawnLocation in blocks)
        {
            if (!spawnLocation.isStation)
            {
                continue;
            }

            // get controller to assign
            int i = spawnLocation.getBlockStartIndex();
            // Start and end are inclusive indices. For start 3 and end 5 the count is 5 - 3 + 1 =
            // 3. When the station wraps past the last index, Count + 1 is added instead: with 10
            // segments, start 8 and end 1, -7 + 11 = 4, covering segments 8, 9, 0 and 1.
            int stationSegmentCount = spawnLocation.getBlockEndIndex() - spawnLocation.getBlockStartIndex();
            if (stationSegmentCount < 0)
            {
                stationSegmentCount += (trackSegments.Count + 1);
            }
            else
            {
                // because the starting point is the start of the startBlock, it counts as a station segment as well.
                stationSegmentCount++;
            }
            i = spawnLocation.getBlockStartIndex();
            TrackedRideStationController stationControllerToAssign = null;

            // First pass only looks for an existing controller; when several segments hold one,
            // the last one met wins.
            for (int j = 0; j < stationSegmentCount; j++)
            {
                Station station = trackSegments[i] as Station;
                if (station == null)
                {
                    Debug.LogError("Segment #" + i + " is supposed to be a station, there's something wrong here!");
                }
                if (station.stationController != null && station.stationController != null)
                {
                    stationControllerToAssign = station.stationController;
                }
                i = getNextSegmentIndex(i);
            }

            // assign to blocks
            if (stationControllerToAssign == null)
            {
                stationControllerToAssign = (TrackedRideStationController)TrackedRide.getNewStationControllerInstance();
            }
            else
            {
                // A reused controller is taken off the leftover list so it is not unlinked below.
                unassignedStationControllers.Remove(stationControllerToAssign);
            }

            // update block info
            i = spawnLocation.getBlockStartIndex();
            // The controller records the station's inclusive start and end segment indices.
            TrackedRide.addStationController(stationControllerToAssign);
            stationControllerToAssign.setStationStartIndex(i);
            stationControllerToAssign.setStationEndIndex(spawnLocation.getBlockEndIndex());

            // Second pass writes the chosen controller into every segment of the station, so they
            // all share one.
            for (int j = 0; j < stationSegmentCount; j++)
            {
                Station station = trackSegments[i] as Station;
                if (station == null)
                {
                    Debug.LogError("Segment #" + i + " is supposed to be a station, there's something wrong here!");
                }
                station.stationController = stationControllerToAssign;

                i = getNextSegmentIndex(i);
            }
        }

        // remove leftover StationControllers from the synchronized StationControllers
        foreach (StationController unassignedStationController in unassignedStationControllers)
        {
            // Every controller synchronized with a leftover drops it; the loop runs over a copy of
            // the synchronized list.
            List<StationController> synchronizedStationControllers = new List<StationController>(unassignedStationController.getSynchronizedStations());
            foreach (StationController synchronizedStationController in synchronizedStationControllers)
            {
                synchronizedStationController.removeSynchronizedStation(unassignedStationController);
            }
        }

        // Entrances and exits are assigned only after every station has its controller.
        TrackedRide.assignEntrancesAndExistsToStationControllers();
    }

    /// <summary>
    /// Walks spawn locations from last to first. Starting at each block's end T, it lays trains
    /// back to back backwards by one train length, and returns the T where the wanted train's slot
    /// begins. With no spawn locations it returns 0.
    /// </summary>
    float getTrainStartingPosition(int trainNumber)
    {
        List<TrainSpawnLocation> trainSpawnLocations = new List<TrainSpawnLocation>(TrainSpawnLocations);
        if (trainSpawnLocations.Count <= 0)
        {
            return 0;
        }

        // if using multiple lanes, train numbers go up incrementally on each lane so we need to figure out what number this train is in the current lane
        int trainNumberOnTrack = trainNumber;
        if (TrackedRide.laneOffsets != null && TrackedRide.laneOffsets.Length > 0)
        {
            // Train numbers alternate between lanes, so the position within one lane is the number
            // divided by the lane count. With 3 lanes, train 4 is the second train (index 1) on
            // its lane.
            trainNumberOnTrack /= TrackedRide.laneOffsets.Length;
        }

        float desiredTrainLength = calculateTrainLengthInUnits(TrackedRide.trainLength);

        // go in reverse through the track
        trainSpawnLocations.Reverse();
        IEnumerator<TrainSpawnLocation> spawnLocationEnumerator = trainSpawnLocations.GetEnumerator();
        spawnLocationEnumerator.MoveNext();
        float distanceFromStartOfSpawnSearch = spawnLocationEnumerator.Current.getLength();
        float startingPositionT = spawnLocationEnumerator.Current.getBlockEndT();
        float endingPositionT = startingPositionT;
        int trainsPlaced = -1;
        // When part of the track length is reserved for spawns, every step places a train and
        // blocks are never advanced. Trains are then packed back to back from the last location's
        // end, wrapping around through getTForDistance.
        bool ignoreStations = TrackedRide.trackLengthPercentageUsedForTrainSpawns > 0;
        do
        {
            // Station trace: with block length 30 and train length 10, the remaining space goes
            // 20, 10, 0, placing three trains. The next step gives -10, which moves on to the next
            // block.
            distanceFromStartOfSpawnSearch -= desiredTrainLength;

            // if we have enough space, move the entire train downwards
            if (distanceFromStartOfSpawnSearch >= 0 || ignoreStations)
            {
                endingPositionT = startingPositionT;
                trainsPlaced++;
                startingPositionT = getTForDistance(startingPositionT, -desiredTrainLength);
            }

            // if this isn't a station or there's no space left, move to the next block after placing this train
            if (!ignoreStations && (!spawnLocationEnumerator.Current.isStation || distanceFromStartOfSpawnSearch < 0))
            {
                // If the blocks run out first, the loop ends and the last placed slot, or the
                // first block's end T if none fitted, is returned.
                if (!spawnLocationEnumerator.MoveNext())
                {
                    break;
                }

                distanceFromStartOfSpawnSearch = spawnLocationEnumerator.Current.getLength();
                startingPositionT = spawnLocationEnumerator.Current.getBlockEndT();
            }
        }
        while (trainsPlaced < trainNumberOnTrack);

        // because we return the point at the end of a train, we wrap around if t gets below 0.
        if (endingPositionT < 0)
        {
            endingPositionT += trackSegments.Count;
        }
        spawnLocationEnumerator.Dispose();

        return endingPositionT;
    }

    public void setTrainToStartingPosition(Train train)
    {
        // this places the train to the last valid position, in reverse tracking from the end of the track
        // this prevents the train from being placed too close to the immediate next one (which causes all sorts of issues with the anti collision system)
        if (TrackedRide.laneOffsets != null && TrackedRide.laneOffsets.Length > 0)
        {
            // Lanes are numbered from 1: with 3 lanes, train 4 goes to lane 2.
            train.lane = (train.trainNumber % TrackedRide.laneOffsets.Length) + 1;
        }
        train.setToPosition(getTrainStartingPosition(train.trainNumber));
    }

    /// <summary>
    /// Each car adds the absolute z of its backAxis child plus its front and back offsets. Three
    /// cars with backAxis at z -1.5 and offsets 0.3 and 0.2 give 2.0 each, 6.0 in total. Cars are
    /// fetched by index and train length.
    /// </summary>
    public float calculateTrainLengthInUnits(int trainLengthInCars)
    {
        float result = 0;

        // spacing includes all individual cars and the spacing between the front axis and the back axis on each car
        CoasterCarInstantiator carInstantiator = TrackedRide.getCarInstantiator();
        for (int i = 0; i < trainLengthInCars; i++)
        {
            GameObject carGO = carInstantiator.getCarGO(i, trainLengthInCars);
            Car currentCar = carGO.GetComponent<Car>();
            float length = Mathf.Abs(carGO.transform.Find("backAxis").localPosition.z) + currentCar.offsetBack + currentCar.offsetFront;

            result += length;
        }

        return result;
    }

    /// <summary>
    /// Finds the largest car count whose train length stays below the shortest spawn location, with
    /// a floor of 1 and the instantiator's maximum as the ceiling. Instantiator maximums of 1 or
    /// less are returned unchanged.
    /// </summary>
    public int calculateMaxTrainLength()
    {
        CoasterCarInstantiator carInstantiator = TrackedRide.getCarInstantiator();

        if (carInstantiator.maxTrainLength <= 1)
        {
            return TrackedRide.getCarInstantiator().maxTrainLength;
        }

        List<TrainSpawnLocation> trainSpawnLocations = TrainSpawnLocations;
        // With no spawn locations this stays at float.MaxValue, so the result becomes the
        // instantiator's maximum.
        float smallestLengthForSpawnableBlock = float.MaxValue;
        foreach (TrainSpawnLocation trainSpawnLocation in trainSpawnLocations)
        {
            smallestLengthForSpawnableBlock = Mathf.Min(smallestLengthForSpawnableBlock, trainSpawnLocation.getLength());
        }

        int maxTrainLength = 1;
        // Example with 2-unit cars and a shortest block of 9: 2, 3 and 4 cars (4, 6, 8 units) fit,
        // and 5 cars (10 units) does not, so the result is 4.
        while (maxTrainLength < carInstantiator.maxTrainLength)
        {
            if (calculateTrainLengthInUnits(maxTrainLength + 1) >= smallestLengthForSpawnableBlock)
            {
                break;
            }
            maxTrainLength++;
        }

        return maxTrainLength;
    }

    public int calculateMaxTrainCount()
    {
        List<TrainSpawnLocation> trainSpawnLocations = TrainSpawnLocations;
        float desiredTrainLength = calculateTrainLengthInUnits(TrackedRide.trainLength);
        int trainCount = 0;

        if (TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
        {
            // In block-sectioned mode the count is one fewer than the number of spawn locations.
            trainCount = trainSpawnLocations.Count - 1;
        }
        else
        {
            foreach (TrainSpawnLocation trainSpawnLocation in trainSpawnLocations)
            {
                if (trainSpawnLocation.isStation)
                {
                    // A station holds as many whole trains as fit, while any other block holds one
                    // train only when it is strictly longer than a train.
                    trainCount += (int)Mathf.Floor(trainSpawnLocation.getLength() / desiredTrainLength);
                }
                else if (trainSpawnLocation.getLength() > desiredTrainLength)
                {
                    trainCount++;
                }
            }

            if (TrackedRide.trackLengthPercentageUsedForTrainSpawns > 0)
            {
                // Reserved-share example: total length 200, share 0.5 and train length 20 give
                // floor(100 / 20) = 5, used if it beats the block count.
                trainCount = Mathf.Max(trainCount, Mathf.FloorToInt(calculateLength() * TrackedRide.trackLengthPercentageUsedForTrainSpawns / desiredTrainLength));
            }
        }

        // Never below 1, even with no spawn locations.
        return Mathf.Max(1, trainCount);
    }

    public float calculateLength()
    {
        float length = 0;
        foreach (TrackSegment4 segment in trackSegments)
        {
            length += segment.getLength();
        }
        return length;
    }

    /// <summary>
    /// Groups consecutive spawn segments into spawn locations in three steps. First it finds any
    /// spawn segment, then the last segment of that segment's chain, then it walks once around the
    /// whole track from the segment after that chain. Starting there keeps a chain from being split
    /// where the walk begins.
    /// </summary>
    List<TrainSpawnLocation> findTrainSpawnLocations()
    {
        List<TrainSpawnLocation> newTrainSpawnLocations = new List<TrainSpawnLocation>();

        if (trackSegments.Count <= 0)
        {
            return newTrainSpawnLocations;
        }

        // find an appropriate entry point to the tracksegments list before proceeding
        // we first need to find a spawn segment
        int currentSegmentIndex = 0;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            TrackSegment4 currentSegment = trackSegments[currentSegmentIndex];
            if (currentSegment.isSpawnSegment())
            {
                break;
            }
            currentSegmentIndex = getNextSegmentIndex(currentSegmentIndex);
        }

        // this check is for if we've traversed through the track but found no spawn nodes. in that case we need to early quit
        if (!trackSegments[currentSegmentIndex].isSpawnSegment())
        {
            return newTrainSpawnLocations;
        }

        // after finding a spawn segment, we want to traverse the list until we find
        // the start of this particular spawn segment chain (or String if you will)
        currentSegmentIndex = getNextSegmentIndex(currentSegmentIndex);
        // Stops on the last segment of the chain. On a non-spawn segment it steps back one; on a
        // disconnected segment it stays, since that segment ends the chain. At most Count - 1
        // steps, so a track made only of spawn segments cannot loop endlessly.
        for (int i = 0; i < trackSegments.Count - 1; i++)
        {
            TrackSegment4 currentSegment = trackSegments[currentSegmentIndex];
            if (!currentSegment.isSpawnSegment())
            {
                // rewind back a little bit. This will cause our spawn block count to
                // start at the previous (non spawn segment's) next segment. This is the ideal
                // position for spawn segment traversal to start
                currentSegmentIndex = getPreviousSegmentIndex(currentSegmentIndex);
                break;
            }
            if (!currentSegment.isConnectedToNextSegment)
            {
                break;
            }

            currentSegmentIndex = getNextSegmentIndex(currentSegmentIndex);
        }

        float currentBlockDistanceToPrevious = 0;
        TrainSpawnLocation currentTrainSpawnLocation = null;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            // Advances before reading, so the walk begins on the segment after the chain found
            // above.
            currentSegmentIndex = getNextSegmentIndex(currentSegmentIndex);
            TrackSegment4 currentSegment = trackSegments[currentSegmentIndex];

            // check if the new spawn block segment has the same type as the old one
            bool newSpawnBlock = false;
            if (currentTrainSpawnLocation != null)
            {
                // the current block can't be a station and the new segment is a train spawn, or vice versa
                if (!currentSegment.isSpawnSegment() || ((currentTrainSpawnLocation.isStation) != (currentSegment as Station != null)))
                {
                    currentTrainSpawnLocation = null;
                }
            }

            // create new train spawn location if need be
            if (currentTrainSpawnLocation == null && currentSegment.isSpawnSegment())
            {
                currentTrainSpawnLocation = new TrainSpawnLocation(currentSegmentIndex);
                newTrainSpawnLocations.Add(currentTrainSpawnLocation);
                newSpawnBlock = true;
            }

            // add the length to the block spawn
            if (currentTrainSpawnLocation != null)
            {
                currentTrainSpawnLocation.addLength(currentSegment.getLength());
                currentTrainSpawnLocation.isStation |= (currentSegment as Station != null);
                // The end T is the index after this segment, which is the t value at this
                // segment's far end; for the last segment it equals Count.
                currentTrainSpawnLocation.updateBlockEnd(currentSegmentIndex + 1, currentSegmentIndex);

                // if this is a station, ensure the additional offset is applied
                if (currentTrainSpawnLocation.isStation)
                {
                    // Stations take the ride's stop-position offset, which TrainSpawnLocation
                    // clamps to at least 0.001.
                    currentTrainSpawnLocation.setBlockStartOffset(TrackedRide.stationStopPositionOffset);
                }

                // if this is a new spawn block, ensure the distance to the last spawn block is registered
                if (newSpawnBlock)
                {
                    // Lengths of the non-spawn segments passed since the previous location are
                    // stored on the next new location, then the counter restarts.
                    currentTrainSpawnLocation.addDistanceToPreviousSpawnLocation(currentBlockDistanceToPrevious);
                    currentBlockDistanceToPrevious = 0;
                }
            }
            else
            {
                currentBlockDistanceToPrevious += currentSegment.getLength();
            }

            // A disconnected segment closes the current group and discards the gap counted so far.
            if (!currentSegment.isConnectedToNextSegment)
            {
                currentTrainSpawnLocation = null;
                currentBlockDistanceToPrevious = 0;
            }
        }

        return newTrainSpawnLocations;
    }

    public void addTrain(Train train)
    {
        // The number is the list index before adding, so numbers stay 0, 1, 2, and so on.
        train.trainNumber = trains.Count;
        trains.Add(train);
    }

    public void removeTrain(Train train)
    {
        // Renumbers all remaining trains from 0 in list order, so numbers stay contiguous; this
        // runs even when the train was not in the list.
        trains.Remove(train);
        // update train numbers
        int trainNumber = 0;
        foreach (Train ourTrain in trains)
        {
            ourTrain.trainNumber = trainNumber;
            trainNumber++;
        }
    }

    public Train getNextTrain(int trainNumber)
    {
        // Returns the train numbered one lower, wrapping train 0 to the last.
        // getTrainStartingPosition places lower numbers further forward from the block ends, so
        // this is the train that starts ahead.
        int nextTrainIndex = trainNumber - 1;
        if (nextTrainIndex < 0)
        {
            nextTrainIndex += trains.Count;
        }

        return trains[nextTrainIndex];
    }

    public Vector3 getPoint(float t, int lane = 0)
    {
        float currentSegmentPosition;
        TrackSegment4 currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);
        return currentSegment.getPoint(currentSegmentPosition, lane);
    }

    /// <summary>
    /// Moves from t by a distance in world units, forward when positive and backward when negative,
    /// crossing segment boundaries. Forward example with 10-unit segments, t 2.5 at 5 units and
    /// distance 12: 17 overshoots, leaving 7 from t 3, so the result is 3 plus segment 3's t for 7
    /// units.
    /// </summary>
    public float getTForDistance(float t, float distance, int lane = 0)
    {
        if (distance == 0)
        {
            return t;
        }

        float totalSegmentLength;
        float unclampedSegmentDistance;
        int tIndex;
        TrackSegment4 currentTrackSegment;
        bool startFromEnd = false;
        do
        {
            if (t < 0)
            {
                t += trackSegments.Count;
            }

            t %= trackSegments.Count;
            tIndex = (int)t;
            float deltaT = t - tIndex;
            currentTrackSegment = trackSegments[tIndex];
            totalSegmentLength = currentTrackSegment.getLength(lane);

            float startDistanceFromSegmentStart = 0;
            if (startFromEnd)
            {
                // After stepping backward, the next segment is measured from its end. Example: t
                // 2.5 at 5 units with distance -8 gives -3, so distance becomes -3 and t 1. Then
                // 10 - 3 = 7 is used inside segment 1.
                startDistanceFromSegmentStart = totalSegmentLength;
            }
            else
            {
                startDistanceFromSegmentStart = currentTrackSegment.getDistanceForT(deltaT, lane);
            }
            unclampedSegmentDistance = startDistanceFromSegmentStart + distance;

            if (unclampedSegmentDistance > totalSegmentLength)
            {
                distance -= totalSegmentLength - startDistanceFromSegmentStart;
                // On the last segment, tIndex + 1 equals Count and is wrapped to 0 by the modulo
                // at the top of the next pass.
                t = tIndex + 1;
            }
            else if (unclampedSegmentDistance < 0)
            {
                distance += startDistanceFromSegmentStart;
                t = tIndex - 1;
                startFromEnd = true;
            }
        }
        while ((unclampedSegmentDistance > totalSegmentLength || unclampedSegmentDistance < 0) && Mathf.Abs(distance) > 0);

        return tIndex + currentTrackSegment.getTForDistance(unclampedSegmentDistance, lane);
    }

    /// <summary>
    /// Sums segment lengths from startIndex through endIndex inclusive, wrapping past the end. With
    /// 5 segments, start 3 and end 1 add segments 3, 4, 0 and 1. At most Count - 1 segments are
    /// added.
    /// </summary>
    public float getDistanceBetween(int startIndex, int endIndex, int lane = 0)
    {
        int currentSegmentIndex = startIndex;
        float distance = 0;
        for (int i = 0; i < trackSegments.Count - 1; i++)
        {
            distance += trackSegments[currentSegmentIndex].getLength(lane);
            if (currentSegmentIndex == endIndex)
            {
                break;
            }
            currentSegmentIndex = getNextSegmentIndex(currentSegmentIndex);
        }
        return distance;
    }

    public Vector3 getTangentPoint(float t)
    {
        float currentSegmentPosition;
        TrackSegment4 currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);
        return currentSegment.getTangentPoint(currentSegmentPosition);
    }

    public Vector3 getNormalPoint(float t)
    {
        float currentSegmentPosition;
        TrackSegment4 currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);
        return currentSegment.getNormal(currentSegmentPosition);
    }

    /// <summary>
    /// Splits a track t into a segment and a fraction. With 5 segments, t 6.25 becomes segment 1 at
    /// 0.25, and t -0.5 becomes 4.5, so segment 4 at 0.5.
    /// </summary>
    TrackSegment4 getCurrentTrackSegment(float t, out float currentSegmentPosition)
    {
        if (t < 0)
        {
            t += trackSegments.Count;
        }

        t = t % trackSegments.Count;
        int currentSegmentIndex = (int)t;
        currentSegmentPosition = t - currentSegmentIndex;
        return trackSegments[currentSegmentIndex];
    }

    /// <summary>
    /// Checks every segment against the next one, including last against first, without stopping
    /// early. Every connection flag is refreshed even after a gap is found. An empty track counts
    /// as not closed, and a single segment is checked against itself.
    /// </summary>
    bool recalculateIsClosedTrack()
    {
        if (trackSegments.Count < 1)
        {
            return false;
        }

        bool isClosed = true;
        for (int i = 0; i < trackSegments.Count; i++)
        {
            int nextTrackSegmentIndex = ((i + 1) % trackSegments.Count);

            // If the current turn segment is not connected to the next segment, this track is not closed.
            TrackSegment4 currentSegment = trackSegments[i];
            TrackSegment4 nextSegment = trackSegments[nextTrackSegmentIndex];

            bool isConnected = currentSegment.isConnectedTo(nextSegment);
            currentSegment.isConnectedToNextSegment = isConnected;
            nextSegment.isConnectedToPreviousSegment = isConnected;

            if (!isConnected)
            {
                isClosed = false;
            }
        }

        return isClosed;
    }

    public void triggerFindHeadChoppers()
    {
        // The coroutine handles one segment per frame, spreading the work over several frames.
        StartCoroutine(findHeadChoppers());
    }

    IEnumerator findHeadChoppers()
    {
        for (int i = 0; i < trackSegments.Count; i++)
        {
            trackSegments[i].findHeadChoppers();
            yield return null;
        }
    }

    protected override void onKill()
    {
        base.onKill();
        // The segments are killed along with the track.
        foreach (TrackSegment4 segment in trackSegments)
        {
            segment.Kill();
        }
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        // Collects this object's own items first, then each segment's items, in track order.
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        for (int i = 0; i < trackSegments.Count; i++)
        {
            trackSegments[i].retrieveObjectsBelongingToThis(objectsBelongingToThis);
        }
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        if (TrackedRide == null)
        {
            return null;
        }
        // The root is the owning ride's root; with no ride there is no root.
        return TrackedRide.getRootObject();
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // Segments are saved in track order as an array of their ids.
        values.Add("trackSegments", trackSegments.Select(trackSegment => trackSegment.getId()).ToArray());
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Deferred until deserialization finishes, so the segment references can be resolved. Ids
        // that do not resolve are skipped and leave no gap, because i only advances on success.
        // Older saves then get binormal and rotation upgrades: version 0 gets both passes. Saves
        // before version 14 also get a fresh station-controller assignment.
        Deserializer.Instance.addAfterDeserializationHandler(delegate ()
        {
            var trackSegmentIds = (List<object>)values["trackSegments"];
            int i = 0;
            foreach (string trackSegmentId in trackSegmentIds)
            {
                TrackSegment4 otherTrackSegment = Deserializer.Instance.resolveReference<TrackSegment4>(trackSegmentId);
                if (otherTrackSegment != null)
                {
                    // Marked initiated so addSegment keeps the loaded shape and only recalculates
                    // lengths and normals.
                    otherTrackSegment.isInitiated = true;
                    addSegment(otherTrackSegment, i);
                    i++;
                }
            }

            if (context.header.savegameVersion == 0)
            {
                TrackSegment4 previousSegment = null;
                foreach (TrackSegment4 cSegment in trackSegments)
                {
                    if (previousSegment != null)
                    {
                        // Each segment's total rotation gains the previous segment's delta
                        // rotation wrapped to under 360 degrees in magnitude.
                        cSegment.totalRotation += (previousSegment.deltaRotation % 360.0f);
                    }

                    cSegment.upgradeSavegameRecalculateBinormal(previousSegment);
                    previousSegment = cSegment;
                }
            }

            if (context.header.savegameVersion <= 6)
            {
                TrackSegment4 previousSegment = null;
                foreach (TrackSegment4 cSegment in trackSegments)
                {
                    cSegment.upgradeSavegameRecalculateBinormal(previousSegment);
                    previousSegment = cSegment;
                }
            }

            // block sectioned mode added in v14
            // reassign controlled blocks to take block sectioned mode into account
            if (context.header.savegameVersion < 14)
            {
                assignStationControllers();
            }
        });
    }
}

/// <summary>
/// One run of consecutive spawn segments, all stations or all non-stations, with its length and its
/// position on the track.
/// </summary>
internal class TrainSpawnLocation
{
    public bool isStation;

    float length;
    float distanceToPreviousSpawnLocation;
    int blockStartIndex;
    int blockEndIndex;
    /// <summary>
    /// The t value at the far end of the block's last segment, which is that segment's index plus
    /// one.
    /// </summary>
    int blockEndT;
    /// <summary>
    /// The default offset moves getBlockEndT just inside the last segment. For example, end T 5
    /// becomes 4.999, which lies in segment 4 instead of at the start of segment 5.
    /// </summary>
    float blockStartOffset = 0.001f;

    public TrainSpawnLocation(int blockStartIndex)
    {
        this.blockStartIndex = blockStartIndex;
    }

    public void updateBlockEnd(int blockEndT, int blockEndIndex)
    {
        this.blockEndT = blockEndT;
        this.blockEndIndex = blockEndIndex;
    }

    public void setBlockStartOffset(float blockStartOffset)
    {
        // Never below 0.001, so the end point stays inside the block.
        this.blockStartOffset = Mathf.Max(blockStartOffset, 0.001f);
    }

    public void addLength(float deltaLength)
    {
        length += deltaLength;
    }

    public void addDistanceToPreviousSpawnLocation(float deltaLength)
    {
        distanceToPreviousSpawnLocation += deltaLength;
    }

    public float getBlockEndT()
    {
        return blockEndT - blockStartOffset;
    }

    public int getBlockEndIndex()
    {
        return blockEndIndex;
    }

    public int getBlockStartIndex()
    {
        return blockStartIndex;
    }

    /// <summary>
    /// Returns length minus the start offset. Non-stations also count the open track back to the
    /// previous spawn location. Example: a non-station of 8 with a 12-unit gap gives 19.999, while
    /// a station of 8 with offset 2 gives 6.
    /// </summary>
    public float getLength()
    {
        // station stop lengths calculations include station stop offsetting
        // as such the additional distance doesn't count
        float lengthToUse = length - blockStartOffset;
        if (!isStation)
        {
            lengthToUse += distanceToPreviousSpawnLocation;
        }
        return lengthToUse;
    }
}
