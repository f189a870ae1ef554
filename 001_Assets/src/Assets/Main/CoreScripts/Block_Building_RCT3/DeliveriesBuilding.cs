using System.Collections.Generic;
using System.Collections;
using UnityEngine;


//-------- Structure for the transport station building ---------
public class DeliveriesBuilding : UtilityBuilding
{
    /// <summary>
    /// Children are positioned and parented here; this connector is parented before its Initialize
    /// runs, and its position is applied locally afterwards.
    /// </summary>
    public TransportSystemConnector transportSystemConnector { get; private set; }

    public Vector3 transportSystemConnectorLocalPosition;
    public Vector3 deliveriesPlatformLocalPosition;

    //---------Special platforms----------
    // Serializing this since this needs to hook into an OnDeliveryReceivedHandler thats already hooked in
    [Serialized]
    private DeliveriesPad deliveriesPlatform;

    private TrashDump trashDumpPlatform;


    //--------- Component initialization ---------
    public override void Initialize()
    {
        base.Initialize();

        //Transport system conector
        transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        transportSystemConnector.transform.parent = transform;
        transportSystemConnector.transform.localPosition = transportSystemConnectorLocalPosition;
        transportSystemConnector.isPreview = isPreview;
        // Previews get the same flag on each child so that a placement preview never registers its
        // blocks with the park.
        transportSystemConnector.dontRegisterBlock = isPreview;
        // The building owns this connector and kills it in onKill, so the connector cannot be
        // removed on its own.
        transportSystemConnector.setCanBeDestroyed(false);
        transportSystemConnector.Initialize();
        
        //Delivery platform
        if (deliveriesPlatform == null)
        {
            deliveriesPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<DeliveriesPad>(Prefabs.DeliveriesPadDeliveriesBuilding);
            // The world position is set before the parent is assigned. Assigning transform.parent
            // keeps the world position, so the pad stays on tile (2, 0).
            deliveriesPlatform.transform.position = this.getTilePos(2, 0);
            deliveriesPlatform.isPreview = isPreview;
            deliveriesPlatform.dontRegisterBlock = isPreview;
            deliveriesPlatform.Initialize();
        }
        deliveriesPlatform.setCanBeDestroyed(false);
        // Deliveries are dispatched as soon as they arrive, and the coroutine in Start retries any
        // that are still waiting.
        deliveriesPlatform.OnDeliveryReceived += dispatchDelivery;
        deliveriesPlatform.transform.parent = transform;

        //Trash delivery platform
        trashDumpPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrashDump>(Prefabs.TrashDump);
        trashDumpPlatform.transform.position = this.getTilePos(3, 0);
        trashDumpPlatform.isPreview = isPreview;
        trashDumpPlatform.dontRegisterBlock = isPreview;
        // Unlike the deliveries pad, the trash dump is not saved and has no null check, so every
        // Initialize creates a new one.
        trashDumpPlatform.dontSerialize = true;
        trashDumpPlatform.setCanBeDestroyed(false);
        trashDumpPlatform.Initialize();
        trashDumpPlatform.transform.parent = transform;


        //Add to park's list of transport stations
        if (!isPreview)
        {
            // Previews are never added, and the Remove in onKill does nothing for an instance that
            // was never added.
            gameController.park.deliveriesBuildings.Add(this);
        }
    }

    public override void Start()
    {
        base.Start();

        StartCoroutine(dispatchDeliveries());
    }

    /// <summary>
    /// Polls the pad every 10 seconds for deliveries that could not be handed over when they
    /// arrived.
    /// </summary>
    private IEnumerator dispatchDeliveries()
    {
        while (true)
        {
            foreach (ResourceDelivery delivery in deliveriesPlatform.getDeliveries())
            {
                dispatchDelivery(delivery);
            }
            yield return new WaitForSeconds(10f);
        }
    }

    /// <summary>
    /// A delivery is handed straight to its depot only when it has a target, the target has a
    /// depot, and employees can get from this building's connector to the depot's connector. In
    /// every other case it falls back to a delivery job.
    /// </summary>
    private void dispatchDelivery(ResourceDelivery delivery)
    {
        if (delivery.deliverTo != null &&
            delivery.deliverTo.depot != null &&
            ConnectivityMapper.Instance.canReachEmployees(delivery.deliverTo.depot.transportSystemConnector, transportSystemConnector))
        {
            // The delivery is taken off the pad and its job stopped before the depot receives it.
            deliveriesPlatform.removeDelivery(delivery);
            delivery.stopDeliveryJob();
            delivery.deliverTo.depot.receiveDelivery(delivery);
        } else
        {
            // Add a job to deliver because it's not possible to deliver this delivery
            // without spawning a job (which was stopped) might be separate workloads individually.
            // Multiple deliveries will likely share a deliveryjob and that's fine, in the future maybe have only
            // one job but have the deliveries just attach/detach spawns as "drivers" leave etc.
            delivery.startDeliveryJob();
        }
    }


    //--------- Spawn platform tiles ---------
    //For the delivery building it's as long as the width of the attraction, but only two tiles tall
    //and the third tile is for the config building
    protected override void spawnPlatformTiles()
    {
        // Existing tiles are killed and cleared first, so calling this again does not stack
        // duplicates.
        foreach (UtilityBuildingPlatform platformTile in platformTiles)
        {
            platformTile.Kill();
        }
        platformTiles.Clear();

        //Spawns the platform tiles that will be spawned in a 2d grid
        for (int xIter = 0; xIter < xSize; xIter++)
        {
            // This spawns rows z = 0..4 for each x, which is xSize × 5 tiles.
            for (int zIter = 0; zIter <= 4; zIter++)
            {
                //Spawns tile mesh
                spawnPlatformTile(xIter, zIter);
            }
        }
    }

    // Method to drop a bag of garbage when receiving it in the platform
    public void receiveTrashBag(TrashBag trashBag)
    {
        // The bag lands at a random point within one unit in +x and +z of the dump's position.
        trashBag.transform.position = trashDumpPlatform.intPosition + new Vector3(UnityEngine.Random.value, 0.0f, UnityEngine.Random.value);
        trashBag.onDrop();
    }

    //--------- Cleaning up ---------
    protected override void onKill()
    {
        base.onKill();

        transportSystemConnector.Kill();
        // Unsubscribe before killing, so the dead pad holds no reference back to this building.
        deliveriesPlatform.OnDeliveryReceived -= dispatchDelivery;
        deliveriesPlatform.Kill();

        gameController.park.deliveriesBuildings.Remove(this);
    }

    public override bool isAvailable()
    {
        // This can only be placed, and only destroyed, while in the scenario editor.
        return GameController.Instance.isInScenarioEditor && base.isAvailable();
    }

    public override bool canBeDestroyed()
    {
        return GameController.Instance.isInScenarioEditor;
    }

    public override BuildableObject.CanBuild canBuild()
    {
        BuildableObject.CanBuild result = base.canBuild();
        if (!result.result)
        {
            return result;
        }

        // Check if any Tiles of the the two front are ON parks land. (Similar to what gates require)
        for (int zIter = zSize - 2; zIter < zSize; zIter++)
        {
            for (int xIter = 0; xIter < xSize; xIter++)
            {
                Vector3 tilePos = this.getTilePos(xIter, zIter);
                LandPatch terrain = gameController.park.getTerrain(tilePos);
                switch (terrain.Ownership)
                {
                    case LandPatch.OwnershipState.FOR_SALE:
                        result.message = I18N.GetString("This cannot be placed on purchasable terrain.");
                        result.result = false;
                        return result;
                    case LandPatch.OwnershipState.OWNED:
                        result.message = I18N.GetString("This should be placed on the border of the park.");
                        result.result = false;
                        return result;
                }
            }
        }

        for (int zIter = 0; zIter < 2; zIter++)
        {
            for (int xIter = 0; xIter < xSize; xIter++)
            {
                Vector3 tilePos = this.getTilePos(xIter, zIter);
                LandPatch terrain = gameController.park.getTerrain(tilePos);
                if (terrain.Ownership != LandPatch.OwnershipState.OWNED)
                {
                    result.message = I18N.GetString("This should be placed on the border of the park.");
                    result.result = false;
                    return result;
                }
            }
        }

        return result;
    }

}
