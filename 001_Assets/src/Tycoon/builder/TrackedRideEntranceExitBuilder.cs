using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackedRideEntranceExitBuilder : BlockBuilder
{
    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool forceUseHeightMarker()
    {
        return true;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override BuildableObject.CanBuild canBuildAt()
    {
        // The adjacency search runs from the ghost's `Block` at `ghostPos`.
        Block componentInChildren = this.ghost.GetComponentInChildren<Block>();
        List<BlockNeighbour> list = componentInChildren.findAdjacent(this.ghostPos, this.gameController.park.blockData, false);
        foreach (BlockNeighbour blockNeighbour in list)
        {
            // Accepts only neighbours with almost no offset along the platform's forward. With
            // platform forward (0,0,1), an offset of (1,0,0) gives a dot product of 0 and is
            // accepted. An offset of (0,0,1) gives 1 and is rejected.
            if (Mathf.Abs(Vector3.Dot(blockNeighbour.block.centerPosition - this.ghostPos, blockNeighbour.block.transform.forward)) <= 0.1f)
            {
                if (blockNeighbour.block is StationPlatform)
                {
                    StationPlatform stationPlatform = (StationPlatform)blockNeighbour.block;
                    if (stationPlatform.trackSegment.track.TrackedRide == this.trackedRide)
                    {
                        // The base checks run only after a matching platform has been found. If
                        // none matches, the message about the platform is returned.
                        return base.canBuildAt();
                    }
                }
            }
        }
        return new BuildableObject.CanBuild
        {
            result = false,
            message = I18N.GetString("This has to be placed next to a station platform of {0}.", trackedRide.getCustomizedName())
        };
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        EntranceExit entranceExit = Instantiate<BuildableObject>(builtObjectGO) as EntranceExit;
        Block ghostBlock = ghost.GetComponentInChildren<Block>();
        StationPlatform stationPlatform = null;
        // This loop takes the first adjacent platform of the same ride. It skips the side-offset
        // test used in `canBuildAt`.
        foreach (BlockNeighbour blockNeighbour in ghostBlock.findAdjacent(ghostPos, gameController.park.blockData, false))
        {
            if (blockNeighbour.block is StationPlatform)
            {
                StationPlatform stationPlatform2 = blockNeighbour.block as StationPlatform;
                if (stationPlatform2.trackSegment.track.TrackedRide == trackedRide)
                {
                    stationPlatform = stationPlatform2;
                    break;
                }
            }
        }
        // When the platform's segment has a station controller, the existing entrance is killed
        // before a new `Entrance` is placed, and likewise the existing exit before a new `Exit`.
        // Each station thus keeps at most one of each.
        if (stationPlatform.trackSegment.stationController != null)
        {
            if (entranceExit is Entrance && stationPlatform.trackSegment.stationController.getEntrance() != null)
            {
                stationPlatform.trackSegment.stationController.getEntrance().Kill();
            }
            else if (entranceExit is Exit && stationPlatform.trackSegment.stationController.getExit() != null)
            {
                stationPlatform.trackSegment.stationController.getExit().Kill();
            }
        }
        entranceExit.transform.position = position;
        entranceExit.transform.forward = forward;
        entranceExit.attraction = this.trackedRide;
        entranceExit.Initialize();
        yield return entranceExit;
    }

    protected override Vector3 getAutoRotation()
    {
        Block componentInChildren = ghost.GetComponentInChildren<Block>();
        Block block = null;
        foreach (BlockNeighbour blockNeighbour in componentInChildren.findAdjacent(ghostPos, gameController.park.blockData, false))
        {
            StationPlatform stationPlatform = blockNeighbour.block as StationPlatform;
            if (stationPlatform != null && stationPlatform.trackSegment.track.TrackedRide == trackedRide)
            {
                block = stationPlatform;
                break;
            }
        }
        if (block != null)
        {
            // The facing is the offset from the platform's center to the ghost, so the piece
            // points away from the platform. This vector is not normalized.
            return ghostPos - block.centerPosition;
        }
        return forward;
    }

    /// <summary>
    /// Assigned by whoever opens this builder and not saved with it. Placement, building and
    /// rotation all compare platforms against this ride.
    /// </summary>
    [NonSerialized]
    public TrackedRide trackedRide;
}
