/*
 * Serves as the shared base for attraction entrance and exit blocks, each of which links at most
 * one path tile to one attraction platform. The subclass's connectWithNeighbours picks the path
 * through connectWith, and connectToAttractionPlatform attaches the platform; both then notify
 * neighbours, update connectivity and defer spawnDecorators. spawnDecorators rebuilds the floor
 * tile from the path tile mapper, mirrors the connected path's look onto it and re-runs spawnGate
 * so the subclass props face the current connections. Neighbour changes re-run the path search,
 * and removal is refused while the attraction is not closed.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Parkitect.UI;

public abstract class EntranceExit : Block
{
    [Serialized] public Attraction attraction { get; set; }
    public Material mirroredPathMaterial { get; private set; }

    public AttractionGate gateGO;
    public AttractionPlatform connectedAttractionPlatform { get; private set; }
    /// <summary>
    /// This is the single path the block links to; hasOpenSlotForConnectingWith admits only this
    /// block, or any block the base allows while it is null.
    /// </summary>
    [SerializedReference] protected Path connection;
    public AttractionGate attractionGate { get; protected set; }
    public bool mirrorConnectedPathTile = true;

    private GameObject tile;

    protected override void Awake()
    {
        base.Awake();

        // Spawning here creates the subclass props before any connection exists, using default
        // directions; Exit.Initialize depends on its repair box already existing.
        spawnGate();
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        if (attraction == null)
        {
            return null;
        }

        return attraction.getRootObject();
    }

    protected override bool canConnectWith(Block otherBlock, Vector3 forward)
    {
        // Only the two stored partners count as connectable, and the base class must also accept
        // them.
        return (otherBlock == connection || otherBlock == connectedAttractionPlatform) && base.canConnectWith(otherBlock, forward);
    }

    public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        // If the stored path is no longer connected, it is forgotten and the neighbours are
        // searched again, before the base class handles the change.
        if (changedBlock is Path && !isConnectedTo(connection))
        {
            connection = null;
            connectWithNeighbours();
        }

        base.onNeighbouringBlockChanged(changedBlock, removed);

        // A removed station platform of this attraction's tracked ride kills this block if the
        // platform lay behind it: a dot product above 0.8 means the direction from the platform to
        // this block is within about 37° of transform.forward.
        if (removed && changedBlock is StationPlatform)
        {
            StationPlatform platform = (StationPlatform) changedBlock;
            if (platform.trackSegment.track.TrackedRide == attraction)
            {
                if (Vector3.Dot(transform.forward, (transform.position - platform.transform.position).normalized) > 0.8f)
                {
                    Kill();
                }
            }
        }

        // Any changed platform triggers a connection attempt; connectToAttractionPlatform itself
        // rejects platforms of other attractions and ones that cannot be walked to.
        if ((changedBlock is AttractionPlatform))
        {
            connectToAttractionPlatform(changedBlock as AttractionPlatform);
        }
    }

    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        // The current connection always keeps its slot; otherwise a slot is open only while no
        // path is stored and the base also allows it.
        if (connection == otherBlock)
        {
            return true;
        }

        return connection == null && base.hasOpenSlotForConnectingWith(otherBlock, forward);
    }

    public void connectWith(Path path)
    {
        // Connecting again to the stored path returns early, so neighbours are not notified again.
        if (connection == path)
        {
            return;
        }

        if (!openConnectionSlotsExistBetweenThisAnd(path))
        {
            return;
        }

        if (!canMoveBetweenThisAnd(path))
        {
            return;
        }

        // The order is: store the path, notify neighbours and connectivity, then hand
        // spawnDecorators to DelayedExecution so that the tile and gate are rebuilt from the new
        // connection.
        connection = path;

        informNeighboursAboutChange(false);

        onConnectivityChanged();

        DelayedExecution.add(this.gameObject, spawnDecorators);
    }

    protected abstract void connectWithNeighbours();

    /// <summary>
    /// Returns the unit direction to the connected path on the ground plane, or transform.forward
    /// when no path is connected.
    /// </summary>
    public Vector3 getPathDirection()
    {
        Vector3 pathDir = transform.forward;
        if (connection != null)
        {
            pathDir = connection.centerPosition - centerPosition;
            pathDir.y = 0;
            pathDir.Normalize();
        }

        return pathDir;
    }

    protected virtual void spawnGate()
    {
    }

    public override void Initialize()
    {
        base.Initialize();

        // Connections are made before the connectivity remap is requested, so the remap includes
        // them; previews skip the remap.
        connectWithNeighbours();
        if (!isPreview)
        {
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (!isPreview)
        {
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    public override bool TryKill()
    {
        // Removal is refused, with a localized message naming the ride, unless the attraction is
        // CLOSED; with no attraction the base decides.
        if (attraction != null && attraction.state != Attraction.State.CLOSED)
        {
            ErrorMessageController.showErrorMessage(
                I18N.GetString("You need to close \"{0}\" first before you can remove this.",
                    attraction.getCustomizedName()));
            return false;
        }

        return base.TryKill();
    }

    public override void onOpenInfoWindow()
    {
        if (attraction != null)
        {
            attraction.onOpenInfoWindow();
        }
    }

    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        // Walks are cut to the distance from walkFrom to the centre minus 0.45, along the
        // walkFrom-to-walkTo direction. For example, starting 1.2 from the centre gives a step of
        // 0.75; starting 0.3 away gives -0.15, a point behind walkFrom.
        float magnitude = (walkFrom - centerPosition).magnitude;
        Vector3 normalized = (walkTo - walkFrom).normalized;
        walkTo = walkFrom + normalized * (magnitude - 0.45f);

        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }


    protected void connectToAttractionPlatform(AttractionPlatform attractionPlatform)
    {
        // The platform must be walkable from here and must belong to the same attraction.
        if (!canMoveBetweenThisAnd(attractionPlatform))
        {
            return;
        }

        if (attractionPlatform.attraction != attraction)
        {
            return;
        }

        connectedAttractionPlatform = attractionPlatform;

        // The subclass hook (ramp, station registration) runs after the platform is stored and
        // before neighbours are told.
        onConnectedToAttractionPlatform();

        informNeighboursAboutChange(false);

        onConnectivityChanged();

        DelayedExecution.add(this.gameObject, spawnDecorators);
    }

    protected abstract void onConnectedToAttractionPlatform();

    protected override void spawnDecorators()
    {
        base.spawnDecorators();

        // The tile is built first and the gate after it, so the gate is oriented from the
        // connections current at decorator time.
        spawnCorrectTile();

        spawnGate();
    }

    public void mirrorConnectedBlock()
    {
        if (!mirrorConnectedPathTile)
        {
            return;
        }

        mirrorBlock(connection);
    }

    protected virtual void mirrorBlock(Block changedBlock)
    {
        if (!mirrorConnectedPathTile)
        {
            return;
        }

        // The default is the style for a null ID; when nothing is mirrored, only this property
        // changes and the tile renderer keeps its previous material.
        mirroredPathMaterial = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(null).material;


        if (changedBlock is Path && isConnectedTo(changedBlock))
        {
            // Reads as !(strict subclass of Path) || (canMirrorQueueTiles() && is Queue): plain
            // Path tiles always mirror, queues only when the subclass allows it, and other Path
            // subclasses never do.
            if (!changedBlock.GetType().IsSubclassOf(typeof(Path)) || canMirrorQueueTiles() && changedBlock is Queue)
            {
                Path path = (Path) changedBlock;

                mirroredPathMaterial = path.getPathStyleContainer().getPathStyle(path.pathStyleID).material;

                // tile must already exist here; spawnCorrectTile assigns it before calling
                // mirrorConnectedBlock.
                tile.GetComponent<Renderer>().sharedMaterial = mirroredPathMaterial;

                CustomColors cc = path.GetComponent<CustomColors>();

                if (cc != null)
                {
                    // Colours are copied onto the tile, and a CustomColors component is added the
                    // first time.
                    CustomColors cc2 = tile.GetComponent<CustomColors>();

                    if (cc2 == null)
                    {
                        cc2 = tile.AddComponent<CustomColors>();
                    }

                    cc2.setColors(cc.getColors());
                }
            }
        }
    }

    protected virtual bool canMirrorQueueTiles()
    {
        return false;
    }

    protected override bool canBeSplitByWalls()
    {
        return false;
    }

    private void spawnCorrectTile()
    {
        // The previous tile is destroyed so that rebuilt decorators never stack tiles.
        if (this.tile != null)
        {
            Destroy(tile);
        }

        // The bitmask from this block's connections selects which mapped tile is used.
        int tileMappingBitmask = this.getTileMappingBitmask();
        tile = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileFor(tileMappingBitmask);

        tile.transform.parent = this.transform;
        // The tile sits 0.004 units above the block origin.
        tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);

        // Mirroring runs after placement so that the new tile gets the path's material and
        // colours; colliders are attached last so that selection covers the finished tile.
        mirrorConnectedBlock();

        Utility.attachMouseSelectionCollidersRecursive(tile.transform);
    }


    public override bool enforceGuestYPosition()
    {
        return false;
    }

    public override string getDebugInfo()
    {
        string info = base.getDebugInfo();
        info += "\nConnection: " + connection;
        info += "\nConnected Platform: " + connectedAttractionPlatform;
        return info;
    }
}
