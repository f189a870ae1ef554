/*
 * Links queue path tiles into a chain that leads to an attraction entrance. Each tile holds at
 * most two connections. connectWith fills them, asks a joined queue to link back, and spreads the
 * entrance reference along the chain through connectToEntrance. The tile touching the entrance
 * then walks the chain, numbering each tile's distanceToEntrance and listing it in the entrance's
 * pathToAttractionTiles; getNextQueueTowardsEntrance steps along those numbers. The tile where the
 * chain meets an ordinary path is the end of the queue and carries a sign kept by spawnQueueSign
 * and QueueSignController. Removals, neighbour changes and onKill undo links and the entrance
 * assignment.
 */
using System.Collections.Generic;
using UnityEngine;

public class Queue : Path, PathToAttraction
{
    [SerializedReference]
    public Block connection1;

    [SerializedReference]
    public Block connection2;

    [SerializedReference]
    public Entrance entrance;

    /// <summary>
    /// Number of steps from the tile touching the entrance, which has 0.
    /// </summary>
    public int distanceToEntrance { get; private set; }

    /// <summary>
    /// Set by spawnQueueSign when this tile has an entrance with an attraction and links to a block
    /// that is not a PathToAttraction.
    /// </summary>
    public bool isEndOfQueue { get; private set; }

    private PathTextSign queueSign;

    /// <summary>
    /// Half-width of the square around the tile center that walk targets are clamped into.
    /// </summary>
    private const float maxCenterDist = 0.1f;

    private CustomColors customColors;

    protected override void Awake()
    {
        base.Awake();

        customColors = GetComponent<CustomColors>();

        if (customColors != null)
        {
            customColors.OnColorsChanged += onCustomColorsChanged;
        }
    }

    public override void Start()
    {
        base.Start();

        spawnQueueSign();
    }

    public override void Initialize()
    {
        base.Initialize();

        // New tiles search their neighbours. Loaded tiles already carry their stored connections
        // and only rebuild distances.
        if (!isDeserialized)
        {
            connectWithNeighbours();
        }
        else
        {
            triggerDistanceToEntranceCalculation();
        }
    }

    protected void connectWithNeighbours()
    {
        // Scores: an Entrance gets 10, a Queue with a free slot 2, a full Queue 1 and any other
        // block 0. Higher scores connect first, so an entrance takes a slot before queues do, and
        // queues before plain paths.
        SortedList<int, Block> blocks = new SortedList<int, Block>(new QueueConnectionOrderComparer<int>());

        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            // Neighbours with any of the upper four side bits set are skipped.
            if ((neighbour.sideBit & 0xf0) != 0)
                continue;

            Block block = neighbour.block;

            int priority = 0;

            if (block is Entrance)
            {
                priority += 10;
            }
            else
            {
                Queue queue = block as Queue;

                if (queue != null)
                {
                    priority++;
                    if (queue.connection1 == null || queue.connection2 == null)
                        priority++;
                }
            }

            blocks.Add(priority, block);
        }

        foreach (KeyValuePair<int, Block> sortedBlock in blocks)
        {
            connectWith(sortedBlock.Value);
        }
    }

    public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        base.onNeighbouringBlockChanged(changedBlock, removed);

        if (removed)
        {
            // A removed neighbour frees its slot, then the remaining neighbours compete for it
            // again.
            removeConnection(changedBlock);
            connectWithNeighbours();
        }
        else
        {
            // A neighbouring queue is not linked from here, because queue pairs link both ways
            // inside connectWith.
            if (changedBlock is Queue)
                return;

            connectWith(changedBlock);
        }
    }

    protected override void onConnectivityChanged()
    {
        base.onConnectivityChanged();

        // Connections that can no longer be walked are dropped. The sign is then checked again,
        // since the end of the queue may have moved.
        if (!canMoveBetweenThisAnd(connection1))
            connection1 = null;

        if (!canMoveBetweenThisAnd(connection2))
            connection2 = null;

        spawnQueueSign();
    }

    public override void recalculateConnections()
    {
        base.recalculateConnections();

        connectWithNeighbours();
    }

    /// <summary>
    /// An existing connection always has room. When both slots hold PathToAttraction blocks nothing
    /// else fits, and two queues already tied to different entrances never join.
    /// </summary>
    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        if (connection1 == otherBlock || connection2 == otherBlock)
            return true;

        if (connection1 is PathToAttraction && connection2 is PathToAttraction)
            return false;

        if (otherBlock is Queue)
        {
            Queue otherQueue = (Queue)otherBlock;

            if (entrance != null && otherQueue.entrance != null && entrance != otherQueue.entrance)
                return false;
        }

        return base.hasOpenSlotForConnectingWith(otherBlock, forward);
    }

    /// <summary>
    /// Free slots fill first. When both slots are full, a PathToAttraction block replaces
    /// connection1 if that is not a PathToAttraction, otherwise it replaces connection2. Any other
    /// block is refused, so a tile linked to two plain paths still accepts a queue.
    /// </summary>
    public void connectWith(Block block)
    {
        //block not yet connected with queue
        if (connection1 == block || connection2 == block)
            return;

        if (!openConnectionSlotsExistBetweenThisAnd(block))
            return;

        if (!canMoveBetweenThisAnd(block))
            return;

        if (connection1 == null)
        {
            connection1 = block;
        }
        else if (connection2 == null)
        {
            connection2 = block;
        }
        else
        {
            if (block is PathToAttraction)
            {
                if (!(connection1 is PathToAttraction))
                {
                    connection1 = block;
                }
                else
                {
                    connection2 = block;
                }
            }
            else
            {
                return;
            }
        }

        // A joined queue passes its entrance to this tile and is asked to link back. Its call back
        // into this tile stops at the first check, because the queue is already stored here.
        if (block is Queue)
        {
            Queue connectingQueue = (Queue)block;
            // With removal false a null entrance is ignored, so joining a queue without an
            // entrance keeps this tile's own entrance.
            connectToEntrance(connectingQueue.entrance, false);
            connectingQueue.connectWith(this);
        }
        else if (block is Entrance)
            connectToEntrance(block as Entrance, false);

        informNeighboursAboutChange(false);
        onConnectivityChanged();

        // Distances are rebuilt from the first queue tile found among the entrance's connections,
        // since only a tile joined to the entrance can start the walk.
        if (entrance != null)
        {
            foreach (var connectedBlock in entrance.getConnected())
            {
                Queue queue = connectedBlock.block as Queue;

                if (queue != null)
                {
                    queue.triggerDistanceToEntranceCalculation();
                    break;
                }
            }
        }
        DelayedExecution.add(gameObject, spawnDecorators);
    }

    /// <summary>
    /// Decides whether this tile is the end of the queue and keeps a sign there. It reuses a
    /// PathTextSign already attached, and otherwise creates the default sign, which is neither
    /// saved nor destroyable by the player. A tile that is not the end kills its sign.
    /// </summary>
    private void spawnQueueSign()
    {
        isEndOfQueue = false;

        bool blockAtConnection1 = connection1 != null && !(connection1 is PathToAttraction);
        bool blockAtConnection2 = connection2 != null && !(connection2 is PathToAttraction);

        if (entrance != null && entrance.attraction != null && (blockAtConnection1 || blockAtConnection2))
        {
            isEndOfQueue = true;

            bool newSignSpawned = false;
            
            if (queueSign == null)
            {
                foreach (PathAttachment attachment in attachments)
                {
                    if (attachment is PathTextSign)
                    {
                        queueSign = attachment as PathTextSign;
                        break;
                    }
                }

                if (queueSign == null)
                {
                    queueSign = Instantiate(ScriptableSingleton<AssetManager>.Instance.defaultQueueSignGO);
                    queueSign.dontSerialize = true;
                    queueSign.setCanBeDestroyedByPlayer(false);
                    newSignSpawned = true;
                }
            }

            QueueSignController queueSignController = queueSign.GetComponent<QueueSignController>();
            if (queueSignController == null)
            {
                queueSignController = queueSign.gameObject.AddComponent<QueueSignController>();
            }

            queueSignController.setAttraction(entrance.attraction);

            Vector3 positionOfConnectedBlock = Vector3.zero;
            if (blockAtConnection1)
            {
                positionOfConnectedBlock = connection1.centerPosition;
            }
            else if (blockAtConnection2)
            {
                positionOfConnectedBlock = connection2.centerPosition;
            }
            
            // The sign faces the plain path, in the ground plane, and sits half a unit from the
            // center. For example, a center of (2.5, 0, 3.5) with the path toward +x gives forward
            // (1, 0, 0) and position (3, top, 3.5).
            Vector3 forward = (positionOfConnectedBlock - centerPosition);
            forward.y = 0;
            forward.Normalize();

            Vector3 position = centerPosition + (forward / 2);
            position.y = getTopSideY(position);

            queueSign.transform.forward = forward;
            // Only a sign created here is attached and initialized; a reused attachment is just
            // turned and moved.
            if (newSignSpawned)
            {
                queueSign.attachToPath(this);
                queueSign.Initialize();
            }
            queueSign.transform.position = position;

            updateQueueSignColor();
        }
        else
        {
            if (queueSign != null)
            {
                queueSign.Kill();
                queueSign = null;
            }
        }
    }

    public override void addAttachment(PathAttachment attachment)
    {
        base.addAttachment(attachment);

        // A text sign the player can destroy, placed on the end tile, makes this tile drop its
        // current sign reference and search the attachments again.
        if (attachment is PathTextSign && isEndOfQueue && attachment.canBeDestroyedByPlayer())
        {
            queueSign = null;
            spawnQueueSign();
        }
    }

    public override void onAttachmentRemoved(PathAttachment attachment)
    {
        base.onAttachmentRemoved(attachment);

        // When the player removes the sign in use, another attached sign or the default one takes
        // its place.
        if (queueSign == attachment && attachment.canBeDestroyedByPlayer())
        {
            queueSign = null;
            spawnQueueSign();
        }
    }

    protected override PathTileMapper getTileMapper()
    {
        return ScriptableSingleton<AssetManager>.Instance.queueTileMapper;
    }

    private void updateQueueSignColor()
    {
        // The sign copies this tile's colors only when both have a CustomColors component.
        var customColors = queueSign.GetComponent<CustomColors>();
        var parentCustomColors = GetComponent<CustomColors>();
        if (customColors != null && parentCustomColors != null)
        {
            customColors.setColors(parentCustomColors.getColors());
        }
    }

    /// <summary>
    /// Runs only on a tile directly joined to its entrance. It clears the entrance's tile list,
    /// sets this tile to 0 and walks along the other connection. For a chain entrance, A, B, C this
    /// gives A 0, B 1 and C 2, with B and C added to the list.
    /// </summary>
    private void triggerDistanceToEntranceCalculation()
    {
        if (entrance == null) return;
        if (connection1 != entrance && connection2 != entrance) return;

        entrance.resetPathToAttractionTilesList();

        distanceToEntrance = 0;

        if (!(connection1 is Queue || connection2 is Queue))
            return;

        if (connection1 == entrance)
        {
            ((Queue)connection2).updateDistanceToEntrance(this);
        }
        else
        {
            ((Queue)connection1).updateDistanceToEntrance(this);
        }
    }

    private void updateDistanceToEntrance(Queue previousQueue)
    {
        if (entrance == null) return;

        // A tile already in the list means the walk has come round again, and stopping here ends
        // the recursion.
        if (entrance.pathToAttractionTiles.Contains(this))
        {
            Debug.LogWarning("Cycle detected wile trying to update distance to entrance. Aborting.");
            return;
        }

        if (previousQueue != connection1 && previousQueue != connection2)
        {
            Debug.LogWarning("updateDistanceToEntrance() called from a queue this tile is not connected with!");
            return;
        }

        entrance.pathToAttractionTiles.Add(this);
        distanceToEntrance = previousQueue.distanceToEntrance + 1;

        // The walk continues through whichever connection did not make this call.
        Block nextConnection = connection1;
        if (connection1 == previousQueue)
        {
            nextConnection = connection2;
        }

        if (nextConnection is Queue)
        {
            ((Queue) nextConnection).updateDistanceToEntrance(this);
        }
    }

    protected override void spawnCorrectTile()
    {
        base.spawnCorrectTile();

        // The tile object is replaced when it respawns, so colors are applied to the new tile
        // transform.
        if (customColors != null)
        {
            customColors.applyToTransform = tile.transform;
            customColors.apply();
        }
    }
    
    void onCustomColorsChanged()
    {
        // EntranceExit neighbours are told to mirror their connected block, so they follow the new
        // colors.
        if (connection1 is EntranceExit)
        {
            (connection1 as EntranceExit).mirrorConnectedBlock();
        }

        if (connection2 is EntranceExit)
        {
            (connection2 as EntranceExit).mirrorConnectedBlock();
        }
        
        if (queueSign != null)
        {
            updateQueueSignColor();
        }
    }
    
    public void connectToEntrance(Entrance entrance, bool removal)
    {
        // With removal false a null entrance is ignored. An unchanged entrance also returns, which
        // ends the recursion once every linked tile has the new value.
        if (entrance == null && !removal || this.entrance == entrance)
            return;

        this.entrance = entrance;
        spawnQueueSign();

        if (connection1 != null && connection1 is Queue)
            ((Queue)connection1).connectToEntrance(entrance, removal);

        if (connection2 != null && connection2 is Queue)
            ((Queue)connection2).connectToEntrance(entrance, removal);

        triggerDistanceToEntranceCalculation();
    }

    /// <summary>
    /// A side needs a handrail when its neighbour is missing or not connected to this tile. On a
    /// flat tile, an unconnected side is exempt when a wall on that side with
    /// removeAdjacentHandrails stands at this tile's height, judged by the wall's rounded y.
    /// </summary>
    protected override bool needsHandrailAt(int dx, int dz, int side)
    {
        Block neighbourBlock = blockData.getBlock(centerPosition, dx, 0, dz);
        bool noConnectionToNeighbour = neighbourBlock == null || !neighbourBlock.isConnectedTo(this);
        if (noConnectionToNeighbour && !slope)
        {
            foreach (var wall in gameController.park.walls.getWallsForSide(intPosition.x, intPosition.z, side))
            {
                if (wall.removeAdjacentHandrails)
                {
                    if (Mathf.RoundToInt(wall.transform.position.y) == intPosition.y)
                    {
                        return false;
                    }
                }
            }
        }

        return noConnectionToNeighbour;
    }
    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        // Each axis of the target is clamped to within maxCenterDist of the center. With center x
        // 5.5 and target x 5.9, dt is 0.4, so x moves by 0.1 - 0.4 to 5.6.
        Vector3 dt = walkTo - centerPosition;

        //clamp, so that people don't walk in middle of the next tile
        if (dt.x < -maxCenterDist)
            walkTo.x += -maxCenterDist - dt.x;
        else if (dt.x > maxCenterDist)
            walkTo.x += maxCenterDist - dt.x;

        if (dt.z < -maxCenterDist)
            walkTo.z += -maxCenterDist - dt.z;
        else if (dt.z > maxCenterDist)
            walkTo.z += maxCenterDist - dt.z;

        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }
    public override float getMinWalkRange()
    {
        return 0.4f;
    }

    public override float getMaxWalkRange()
    {
        return 0.6f;
    }

    public void removeConnection(Block other)
    {
        // Losing a linked Entrance clears it from this tile and, through connectToEntrance with
        // removal set, from the queues linked along the chain.
        if ((connection1 == other || connection2 == other) && other is Entrance)
        {
            connectToEntrance(null, true);
        }

        if (connection1 == other)
            connection1 = null;
        else if (connection2 == other)
            connection2 = null;

        // Handrails and the tile shape are rebuilt for the freed side.
        spawnHandrails();
        spawnCorrectTile();
    }

    public override PathStyleContainer getPathStyleContainer()
    {
        return ScriptableSingleton<AssetManager>.Instance.queueStyles;
    }

    protected override bool canConnectWith(Block otherBlock, Vector3 forward)
    {
        // Only blocks in the two slots count as connectable, whatever the base class would allow.
        return (otherBlock == connection1 || otherBlock == connection2) && base.canConnectWith(otherBlock, forward);
    }

    public override List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
    {
        // An attachment not allowed on queues gets no attachment points.
        if (!forPathAttachment.canBuildOnQueues)
            return new List<PathAttachmentPoint>();

        return base.getAttachmentPoints(forPathAttachment);
    }

    /// <summary>
    /// Returns the linked queue with a lower distance, checking connection1 first. Returns null at
    /// the entrance end or when neither is lower.
    /// </summary>
    public Queue getNextQueueTowardsEntrance()
    {
        Queue connection1Queue = connection1 as Queue;
        Queue connection2Queue = connection2 as Queue;

        if (connection1Queue != null && connection1Queue.distanceToEntrance < distanceToEntrance)
            return connection1Queue;

        if (connection2Queue != null && connection2Queue.distanceToEntrance < distanceToEntrance)
            return connection2Queue;

        return null;
    }

    protected override void onKill()
    {
        // Slots are cleared first, so the entrance removal below cannot pass back through this
        // tile. Only a neighbour farther from the entrance loses it, since its side of the chain
        // is cut off; the nearer side keeps its link.
        Block connection1 = this.connection1;
        Block connection2 = this.connection2;

        this.connection1 = null;
        this.connection2 = null;

        if (connection1 is Queue)
        {
            Queue connection1Queue = connection1 as Queue;
            if (connection1Queue.distanceToEntrance > distanceToEntrance)
            {
                connection1Queue.connectToEntrance(null, true);
            }
        }

        if (connection2 is Queue)
        {
            Queue connection2Queue = connection2 as Queue;
            if (connection2Queue.distanceToEntrance > distanceToEntrance)
            {
                connection2Queue.connectToEntrance(null, true);
            }
        }

        base.onKill();
    }

    public override void onOpenInfoWindow()
    {
        base.onOpenInfoWindow();
        
        if (entrance != null)
        {
            entrance.onOpenInfoWindow();
        }
    }

    public StationController getStationController()
    {
        if (entrance == null)
        {
            return null;
        }

        return entrance.getStationController();
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
    
        // Saves with savegame version 4 or below rebuild the entrance link after loading, from
        // whichever connection is an Entrance.
        if (context.header.savegameVersion <= 4)
        {
            Deserializer.Instance.addAfterDeserializationHandler(delegate
            {
                if (connection1 is Entrance)
                {
                    connectToEntrance(connection1 as Entrance, false);
                }
                else if (connection2 is Entrance)
                {
                    connectToEntrance(connection2 as Entrance, false);
                }
            });
        }
    }
    
    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\nConnection1: " + connection1;
        debugInfo += "\nConnection2: " + connection2;
        debugInfo += "\nDistance to Entrance: " + distanceToEntrance;
        debugInfo += "\nIs end of Queue: " + isEndOfQueue;
        debugInfo += "\nEntrance: " + (entrance != null);
        debugInfo += "\nStationController: " + (getStationController() != null);

        return debugInfo;
    }
}

/// <summary>
/// Sorts keys from highest to lowest and never reports equality, so SortedList accepts several
/// neighbours with the same score instead of throwing on a duplicate key.
/// </summary>
public class QueueConnectionOrderComparer<TKey> : IComparer<TKey> where TKey : System.IComparable
{
    public int Compare(TKey x, TKey y)
    {
        int result = y.CompareTo(x);

        if (result == 0)
            return 1;
        else
            return result;
    }
}
