/*
 * Depot is a utility building that owns two child objects, a transport system connector and a
 * deliveries pad, and tracks the product shops linked to it. Initialize creates and configures
 * both children and, outside preview, adds the depot to the park's trash bag receivers. Each
 * frame, Update runs a connectivity check, throttled to about once per second. The check shows a
 * "no connection" info pip while no deliveries building of the park can reach the depot's
 * connector. Trash bags it receives go on to the first deliveries building, and onKill unlinks the
 * shops, kills both children and unregisters the depot.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Serialization;


public class Depot : UtilityBuilding, ITrashBagReceiver
{
    public Vector3 transportSystemConnectorLocalPosition;

    public TransportSystemConnector transportSystemConnector { get; private set; }
    [Serialized] public DeliveriesPad deliveriesPlatform { get; private set; }

    private Block buildingBlock;
    private InfoPip notConnectedInfoPip;

    private List<ProductShop> connectedShops = new List<ProductShop>();
    
    /// <summary>
    /// The connector is always created fresh. The deliveries pad is created only while the property
    /// is still null; an existing pad is reused and only reconfigured by the steps after the if
    /// block.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        //init transportSystemConnector
        transportSystemConnector = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        transportSystemConnector.transform.parent = transform;
        transportSystemConnector.transform.localPosition = transportSystemConnectorLocalPosition;
        // Preview copies of the connector are marked as preview and do not register a block, so a
        // placement ghost leaves nothing behind in the park.
        transportSystemConnector.isPreview = isPreview;
        transportSystemConnector.dontRegisterBlock = isPreview;
        transportSystemConnector.setCanBeDestroyed(false);
        transportSystemConnector.Initialize();

        //init deliveries platform
        if (deliveriesPlatform == null)
        {
            deliveriesPlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<DeliveriesPad>(Prefabs.DeliveriesPadDepot);
            // The pad gets its world position from tile (1, 0) of the footprint before it is
            // parented, so the parenting below keeps that world position.
            deliveriesPlatform.transform.position = getTilePos(1, 0);
            deliveriesPlatform.isPreview = isPreview;
            deliveriesPlatform.dontRegisterBlock = isPreview;
            deliveriesPlatform.Initialize();
        }

        // These three steps run for both a newly created pad and a reused one. The pickup point is
        // always moved to the depot's entrance tile.
        deliveriesPlatform.setCanBeDestroyed(false);
        deliveriesPlatform.transform.parent = transform;
        deliveriesPlatform.setPickupPositionOverride(getTilePos(entranceX, entranceZ));

        // Preview depots never join the trash bag receivers and never show the connection pip.
        if (!isPreview)
        {
            gameController.park.trashBagReceivers.Add(this);
            updateNotConnectedInfoPip();
        }
    }

    protected override void OnDestroy()
    {
        if (notConnectedInfoPip != null)
        {
            Destroy(notConnectedInfoPip.gameObject);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Starting at float.MinValue makes the first call pass the one-second throttle at once.
    /// </summary>
    private float lastNotConnectedInfoPipUpdate = float.MinValue;

    private void updateNotConnectedInfoPip()
    {
        // Unscaled time keeps the check running at the same real-time rate whatever the game's
        // time scale is.
        if (isPreview || Time.unscaledTime - lastNotConnectedInfoPipUpdate < 1f)
        {
            return;
        }

        lastNotConnectedInfoPipUpdate = Time.unscaledTime;
        
        bool hasConnection = false;
        // Reaching any one deliveries building is enough; the loop stops at the first hit.
        for (int i = 0; i < gameController.park.deliveriesBuildings.Count; i++)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(gameController.park.deliveriesBuildings[i].transportSystemConnector, transportSystemConnector))
            {
                hasConnection = true;
                break;
            }
        }
        
        // The pip is only created or killed when the connection state changes, so repeated checks
        // in the same state do nothing.
        if (hasConnection && notConnectedInfoPip != null)
        {
            notConnectedInfoPip.Kill();
            notConnectedInfoPip = null;
        }
        else if (!hasConnection && notConnectedInfoPip == null)
        {
            notConnectedInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoConnection);
            notConnectedInfoPip.targetLocalOffset = new Vector3(-0.5f, 0, 0);
            notConnectedInfoPip.target = transform;
        }
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        // The pad is reported as belonging to this depot, in addition to whatever the base class
        // collects.
        objectsBelongingToThis.Add(deliveriesPlatform);
    }

    public void receiveDelivery(ResourceDelivery delivery)
    {
        // The pad takes the delivery first, and only then is the delivery job started.
        deliveriesPlatform.receiveDelivery(delivery);
        delivery.startDeliveryJob();
    }

    /// <summary>
    /// Unlike the base class, which fills the whole grid, only the entrance tile is spawned.
    /// spawnPlatformTile returns null when there is no terrain there, so buildingBlock, and with it
    /// getTrashDumpBlock, can be null.
    /// </summary>
    protected override void spawnPlatformTiles()
    {
        foreach (UtilityBuildingPlatform platform in this.platformTiles)
        {
            platform.Kill();
        }
        this.platformTiles.Clear();

        this.buildingBlock = this.spawnPlatformTile(this.entranceX, this.entranceZ);
    }

    public void onShopConnectionAdded(ProductShop shop)
    {
        // The check keeps the list free of duplicates if the same shop is added twice.
        if (!connectedShops.Contains(shop))
        {
            connectedShops.Add(shop);
        }
    }

    public void onShopConnectionRemoved(ProductShop shop)
    {
        connectedShops.Remove(shop);
    }

    public ReadOnlyCollection<ProductShop> getConnectedShops()
    {
        return connectedShops.AsReadOnly();
    }

    public void onTrashBagReceived(TrashBag trashBag)
    {
        // When the park has no deliveries buildings, the bag is not passed anywhere.
        if (gameController.park.deliveriesBuildings.Count > 0)
        {
            gameController.park.deliveriesBuildings[0].receiveTrashBag(trashBag);
        }
    }

    public bool canReceiveTrashBag()
    {
        foreach (var depot in gameController.park.deliveriesBuildings)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(transportSystemConnector, depot.transportSystemConnector))
            {
                return true;
            }
        }
        return false;
    }

    public Block getTrashDumpBlock()
    {
        return buildingBlock;
    }

    /// <summary>
    /// The depot is available only while the park has at least one deliveries building, on top of
    /// the base conditions.
    /// </summary>
    public override bool isAvailable()
    {
        return (GameController.Instance.park.deliveriesBuildings.Count > 0) && base.isAvailable();
    }

    public override void onOpenInfoWindow()
    {
        DepotInfoWindow window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<DepotInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.depotInfoWindowGO, this);
        window.setObject(this);
    }

    void Update()
    {
        updateNotConnectedInfoPip();
    }

    protected override void onKill()
    {
        base.onKill();
        // The loop runs from the end, so it stays valid even if setDepot removes the shop from
        // this list through onShopConnectionRemoved.
        for (int i = connectedShops.Count - 1; i >= 0; --i)
        {
            connectedShops[i].setDepot(null);
        }
        
        transportSystemConnector.Kill();
        deliveriesPlatform.Kill();

        gameController.park.trashBagReceivers.Remove(this);
    }
}
