/*
 * Builds and maintains an attraction entrance block. On Initialize it picks one adjoining side
 * path, ranked by how queue-like it is, and the attraction's platform, then turns its gate, booth,
 * fence and optional ramp to sit between the two. When it attaches to a platform it registers as
 * the station controller's entrance and kills any other entrance held there. Initialize subscribes
 * to the attraction's condition changes and onKill removes that subscription; while the ride is
 * broken, a floating pip is shown.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class Entrance : EntranceExit, PathToAttraction
{
    public GameObject boothGO;
    public GameObject fenceGO;

    private GameObject boothInstance;
    private GameObject fenceInstance;
    private GameObject rampInstance;
    private InfoPip brokenInfoPip;

    /// <summary>
    /// Reset in Awake by resetPathToAttractionTilesList so that the entrance itself is the first
    /// and only entry; NonSerialized, so the list is rebuilt rather than saved.
    /// </summary>
    [System.NonSerialized] public List<Block> pathToAttractionTiles = new List<Block>(); //list of tiles on the path from entrance to attraction.

    /// <summary>
    /// The entrance is the start of its own path, so its distance is zero.
    /// </summary>
    public int distanceToEntrance => 0;

    protected override void Awake()
    {
        base.Awake();
        resetPathToAttractionTilesList();
    }

    protected override void connectWithNeighbours()
    {
        // Side paths are keyed by a priority, and connectWith is tried on each in the order the
        // comparer sorts those keys; which path ends up as the connection depends on that order
        // and on the checks inside connectWith.
        var pathsByPriority = new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());

        foreach (var adjacent in getAdjacent())
        {
            // Blocks above or below are skipped, so only side neighbours can become the path or
            // the platform.
            if ((adjacent.sideBit & (int) (BlockSide.UP | BlockSide.DOWN)) != 0)
            {
                continue;
            }

            if (adjacent.block is AttractionPlatform)
            {
                connectToAttractionPlatform(adjacent.block as AttractionPlatform);
            }
            else if (adjacent.block is Path)
            {
                // Scoring: a plain path gets 0, a queue 1, and a queue with connection1 or
                // connection2 still empty gets 2. For example, a queue whose far end is
                // unconnected scores 2.
                int priority = 0;

                Queue q = adjacent.block as Queue;
                if (q != null)
                {
                    priority++;

                    if (q.connection1 == null || q.connection2 == null)
                        priority++;
                }

                pathsByPriority.Add(priority, (Path) adjacent.block);
            }
        }

        foreach (var currentPair in pathsByPriority)
        {
            connectWith(currentPair.Value);
        }
    }

    public StationController getStationController()
    {
        if (connectedAttractionPlatform == null)
        {
            return null;
        }

        return connectedAttractionPlatform.getStationController();
    }

    public override void Initialize()
    {
        base.Initialize();

        // Previews neither register with the attraction nor subscribe to its condition changes.
        if (attraction != null && !isPreview)
        {
            attraction.onAddEntrance(this);

            attraction.OnConditionChanged += onAttractionConditionChanged;
            // Called once directly so that a ride already broken at placement gets its pip without
            // waiting for the next change.
            onAttractionConditionChanged();
        }
    }

    private void onAttractionConditionChanged()
    {
        if (attraction.isBroken())
        {
            // The pip is created only once, and repeated broken notifications reuse it.
            if (brokenInfoPip == null)
            {
                brokenInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipBroken);
                // The pip floats 0.75 units above the entrance and follows its transform.
                brokenInfoPip.worldOffset = Vector3.up * 0.75f;
                brokenInfoPip.target = transform;
            }
        }
        else
        {
            if (brokenInfoPip != null)
            {
                brokenInfoPip.Kill();
                // Cleared so that a later breakdown spawns a fresh pip.
                brokenInfoPip = null;
            }
        }
    }

    protected override void onConnectedToAttractionPlatform()
    {
        assignToStationController();

        // The platform's ramp prefab is optional; the ramp is created once and kept across
        // reconnections, and only its direction is updated.
        if (rampInstance == null && connectedAttractionPlatform.platformRampGO != null)
        {
            rampInstance = GameObject.Instantiate(connectedAttractionPlatform.platformRampGO);
            rampInstance.transform.parent = transform;
            rampInstance.transform.localPosition = Vector3.zero;
        }

        if (rampInstance != null)
        {
            // xAxis points from the entrance to the platform on the ground plane, so the negated
            // value turns the ramp to face away from the platform.
            var xAxis = (connectedAttractionPlatform.centerPosition - centerPosition);
            xAxis.y = 0;
            xAxis.Normalize();

            rampInstance.transform.forward = -xAxis;
        }
    }

    public void assignToStationController()
    {
        if (isPreview)
        {
            return;
        }

        if (connectedAttractionPlatform == null)
        {
            Debug.LogError("This entrance isn't connected to any AttractionPlatform!");
            return;
        }

        var stationController = connectedAttractionPlatform.getStationController();
        if (stationController != null)
        {
            // A station controller holds one entrance here: a different existing entrance is
            // killed before this one takes its place.
            var oldEntrance = stationController.getEntrance();
            if (oldEntrance != null && oldEntrance != this)
            {
                oldEntrance.Kill();
            }

            stationController.setEntrance(this);
        }
    }

    protected override void spawnGate()
    {
        base.spawnGate();

        // Runs from Awake and again on every spawnDecorators, so each prop is instantiated once
        // and only re-oriented afterwards.
        if (attractionGate == null)
        {
            attractionGate = Instantiate(gateGO);
            attractionGate.transform.parent = transform;
            attractionGate.transform.localPosition = Vector3.zero;
        }

        if (boothInstance == null)
        {
            boothInstance = Instantiate(boothGO);
            boothInstance.transform.parent = transform;
            boothInstance.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance == null)
        {
            fenceInstance = Instantiate(fenceGO);
            fenceInstance.transform.parent = transform;
            fenceInstance.transform.localPosition = Vector3.zero;
        }

        // Without a path or platform the defaults are forward and -forward; in Awake, before any
        // connection exists, that gives a dot product of -1 and the straight-through branch.
        Vector3 pathDir = transform.forward;
        if (connection != null)
        {
            pathDir = connection.centerPosition - centerPosition;
            pathDir.y = 0;
            pathDir.Normalize();
        }

        Vector3 platformDir = -transform.forward;
        if (connectedAttractionPlatform != null)
        {
            platformDir = connectedAttractionPlatform.centerPosition - centerPosition;
            platformDir.y = 0;
            platformDir.Normalize();
        }

        attractionGate.transform.forward = -pathDir;

        // A |dot| of 0.1 or less means the path and platform directions are nearly perpendicular
        // (about 84° to 96°), a corner layout: the booth faces the platform and the fence faces
        // the path.
        if (Mathf.Abs(Vector3.Dot(platformDir, pathDir)) <= 0.1f)
        {
            boothInstance.transform.forward = platformDir;
            fenceInstance.transform.forward = pathDir;
        }
        else
        {
            // In a straight layout the booth and fence face opposite sides across the platform
            // direction. For example, platformDir (0,0,1) gives Cross = (-1,0,0), so the booth
            // faces -x and the fence faces +x.
            boothInstance.transform.forward = Vector3.Cross(platformDir, Vector3.up);
            fenceInstance.transform.forward = -Vector3.Cross(platformDir, Vector3.up);
        }
    }

    public void resetPathToAttractionTilesList()
    {
        // Clearing before adding keeps the entrance as the single starting entry, however often
        // this is called.
        pathToAttractionTiles.Clear();
        pathToAttractionTiles.Add(this);
    }

    protected override void onKill()
    {
        base.onKill();

        if (attraction != null)
        {
            attraction.onRemoveEntrance(this);
            // Removes the handler added in Initialize; removing a delegate that was never added,
            // as for previews, leaves the event unchanged.
            attraction.OnConditionChanged -= onAttractionConditionChanged;
        }

        if (brokenInfoPip != null)
        {
            // The pip is a separate object, so it is killed together with the entrance.
            brokenInfoPip.Kill();
            brokenInfoPip = null;
        }
    }

    protected override bool canMirrorQueueTiles()
    {
        // Lets mirrorBlock copy a connected queue's style onto the entrance tile, which the base
        // class refuses.
        return true;
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Guests never wander onto an entrance.
        return false;
    }
}
