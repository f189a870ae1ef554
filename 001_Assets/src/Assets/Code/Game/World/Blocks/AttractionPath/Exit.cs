/*
 * Builds the exit block of an attraction. It links one adjoining side path, with plain paths keyed
 * 0 and queues -1, and the attraction platform. It places a gate, two fences, a repair box and an
 * optional ramp, and registers as the station controller's exit, killing any previous one.
 * Initialize registers with the attraction and hands the repair box the attraction before the base
 * class connects neighbours. Guests may step onto it only from the platform, and mirroring the
 * path look also refreshes a flat ride's path tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class Exit : EntranceExit
{
    public GameObject fenceGO;

    private GameObject fenceInstance1;
    private GameObject fenceInstance2;
    private GameObject rampInstance;

    /// <summary>
    /// Created in spawnGate, which Awake runs, so it exists by the time Initialize uses it.
    /// </summary>
    public AttractionRepairBox attractionRepairBox { get; private set; }

    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        // EntranceExit repeats this computation, which depends only on walkFrom, the centre and
        // the direction; with a positive length it yields the same point again.
        float magnitude = (walkFrom - centerPosition).magnitude;
        Vector3 normalized = (walkTo - walkFrom).normalized;
        walkTo = walkFrom + normalized * (magnitude - 0.45f);
        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }

    public override void Initialize()
    {
        // Registration and repair box setup come before base.Initialize, which connects neighbours
        // and requests the remap; previews skip both.
        if (attraction != null && !isPreview)
        {
            attraction.onAddExit(this);
            attractionRepairBox.setAttraction(attraction);
        }

        base.Initialize();
    }

    protected override void onConnectedToAttractionPlatform()
    {
        assignToStationController();

        // As with the entrance, the ramp is created once, and the negated platform direction turns
        // it away from the platform.
        if (rampInstance == null && connectedAttractionPlatform.platformRampGO != null)
        {
            rampInstance = GameObject.Instantiate(connectedAttractionPlatform.platformRampGO);
            rampInstance.transform.parent = transform;
            rampInstance.transform.localPosition = Vector3.zero;
        }

        if (rampInstance != null)
        {
            var xAxis = (connectedAttractionPlatform.centerPosition - centerPosition);
            xAxis.y = 0;
            xAxis.Normalize();

            rampInstance.transform.forward = -xAxis;
        }
    }

    public void assignToStationController()
    {
        if (connectedAttractionPlatform == null)
        {
            Debug.LogError("This exit isn't connected to any AttractionPlatform!");
            return;
        }

        var stationController = connectedAttractionPlatform.getStationController();
        if (stationController != null)
        {
            // A station controller holds one exit: a different existing exit is killed before this
            // one is set.
            var oldExit = stationController.getExit();
            if (oldExit != null && oldExit != this)
            {
                oldExit.Kill();
            }

            stationController.setExit(this);
        }
    }

    protected override void connectWithNeighbours()
    {
        var pathsByPriority = new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());

        foreach (var adjacent in getAdjacent())
        {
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
                // Plain paths get key 0 and queues -1, unlike Entrance, where queues get the
                // higher keys.
                int priority = 0;
                if (adjacent.block is Queue)
                {
                    priority--;
                }

                pathsByPriority.Add(priority, (Path) adjacent.block);
            }
        }

        foreach(var currentPair in pathsByPriority)
        {
            connectWith(currentPair.Value);
        }
    }

    protected override void spawnGate()
    {
        base.spawnGate();

        // Each prop is created once, on the first call from Awake, and later spawnDecorators calls
        // only re-orient it.
        if (attractionGate == null)
        {
            attractionGate = Instantiate(gateGO);
            attractionGate.transform.parent = transform;
            attractionGate.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance1 == null)
        {
            fenceInstance1 = Instantiate(fenceGO);
            fenceInstance1.transform.parent = transform;
            fenceInstance1.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance2 == null)
        {
            fenceInstance2 = Instantiate(fenceGO);
            fenceInstance2.transform.parent = transform;
            fenceInstance2.transform.localPosition = Vector3.zero;
        }

        if (attractionRepairBox == null)
        {
            attractionRepairBox = Instantiate(ScriptableSingleton<AssetManager>.Instance.attractionRepairBoxGO);
            attractionRepairBox.transform.parent = transform;
            attractionRepairBox.transform.localPosition = Vector3.zero;
        }

        Vector3 pathDir = getPathDirection();
        Vector3 platformDir = -transform.forward;
        if (connectedAttractionPlatform != null)
        {
            platformDir = connectedAttractionPlatform.centerPosition - centerPosition;
            platformDir.y = 0;
            platformDir.Normalize();
        }

        attractionGate.transform.forward = -pathDir;

        // In a corner layout (|dot| of 0.1 or less) the repair box and first fence face the
        // platform and the second fence faces the path. In a straight layout the box and first
        // fence face Cross(platformDir, up) and the second fence the opposite way; platformDir
        // (1,0,0) gives (0,0,1).
        if (Mathf.Abs(Vector3.Dot(platformDir, pathDir)) <= 0.1f)
        {
            attractionRepairBox.transform.forward = platformDir;
            fenceInstance1.transform.forward = platformDir;
            fenceInstance2.transform.forward = pathDir;
        }
        else
        {
            attractionRepairBox.transform.forward = Vector3.Cross(platformDir, Vector3.up);
            fenceInstance1.transform.forward = Vector3.Cross(platformDir, Vector3.up);
            fenceInstance2.transform.forward = -Vector3.Cross(platformDir, Vector3.up);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (attraction != null)
        {
            // Unregisters from the attraction; the base onKill has already requested the
            // connectivity remap.
            attraction.onRemoveExit(this);
        }
    }

    protected override void mirrorBlock(Block changedBlock)
    {
        base.mirrorBlock(changedBlock);

        // After the base class has mirrored the path look, a flat ride refreshes its path tile
        // material.
        updateFlatRidePlatform();
    }

    private void updateFlatRidePlatform()
    {
        if (attraction != null && attraction is FlatRide)
        {
            (attraction as FlatRide).setPathTilesMaterial();
        }
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Guests wander onto the exit only from the attraction platform, and then only if the base
        // allows it.
        return fromBlock is AttractionPlatform && base.canBeWanderedOn(fromBlock, byPerson);
    }
}
