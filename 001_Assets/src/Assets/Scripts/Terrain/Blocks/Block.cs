/*
 * An abstract tile of the park's build grid that registers itself in a BlockData (the ghost grid
 * for previews), snaps to its cell's centre and tells the blocks around it when it appears or is
 * killed. Its adjacent and connected neighbour arrays are built lazily and discarded by
 * onConnectivityChanged, which informNeighboursAboutChange runs on every neighbour before any
 * neighbour handles the change. Connections need both blocks to agree and feed a side bitmask that
 * picks the platform tile and decides which sides get support pillars; these are rebuilt through
 * DelayedExecution after initialization, neighbour changes and terraforming. Subclasses adjust
 * behaviour by overriding the virtual surface heights and movement and connection checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializedRotation]
[SerializedPosition]
public abstract class Block : BuildableObject, ITerraformListener, IExtractDebugInfo
{
    /// <summary>
    /// Distance from the centre along a side direction at which support pillars are placed; 0.425
    /// keeps them inside the 0.5 half-width of the cell.
    /// </summary>
    protected const float pillarDistance = 0.425f;

    /// <summary>
    /// How movement out of this block is judged in canMoveFromThisTo: DIRECTIONAL allows either way
    /// along the block's forward axis, FORWARD only ahead, WALKABLE any orthogonal move not blocked
    /// by a wall, NOT_WALKABLE none.
    /// </summary>
    public enum WalkableFlagType
    {
        NOT_WALKABLE,
        WALKABLE,
        DIRECTIONAL,
        FORWARD		// We need a flag for pathfinding to work for ride finding paths
    }

    /// <summary>
    /// When set, Initialize skips render(), so the transform is neither parented nor snapped to the
    /// cell centre.
    /// </summary>
    [NonSerialized]
    public bool dontRenderOnStart;
    /// <summary>
    /// Keeps the block out of BlockData: it is not registered or removed, does not notify
    /// neighbours and raises no warning on removal mismatches.
    /// </summary>
    [NonSerialized]
    public bool dontRegisterBlock;
    public WalkableFlagType walkableFlag = WalkableFlagType.WALKABLE;
    public bool hasPlatformAndSupports = true;

    [NonSerialized]
    public ushort connectivityIDGuests;
    [NonSerialized]
    public ushort connectivityIDStaff;

    [NonSerialized]
    public BlockData blockData;
    [NonSerialized]
    public List<Support> supports;

    private int peopleOnBlock;

    /// <summary>
    /// Indexed by side 0 to 3; each entry is the opposite of the matching attachmentDirections
    /// entry, so an attachment placed on a side faces back toward the block centre.
    /// </summary>
    protected static Vector3[] attachmentForwards = new Vector3[] { Vector3.forward, Vector3.left, Vector3.back, Vector3.right };
    /// <summary>
    /// World direction from the centre to each side: 0 is -z, 1 is +x, 2 is +z, 3 is -x, matching
    /// the side numbers BlockNeighbour.calculateSide gives neighbours in those directions.
    /// </summary>
    protected static Vector3[] attachmentDirections = new Vector3[] { Vector3.back, Vector3.right, Vector3.forward, Vector3.left };

    public GameObject platform { get; protected set; }

    public int PeopleOnBlock
    {
        get
        {
            return peopleOnBlock; 
        }
        set
        {
            // Clamped at zero so more decrements than increments can never leave a negative count.
            peopleOnBlock = value;
            if (peopleOnBlock < 0)
            {
                peopleOnBlock = 0;
            }
        }
    }

    /// <summary>
    /// Lazy caches for getConnected and getAdjacent; null means stale and triggers a rebuild on the
    /// next read.
    /// </summary>
    private BlockNeighbour[] connected;
    private BlockNeighbour[] adjacent;

    private Vector3 __centerPosition;
    private IntVector3 __intPosition;
    private bool __cachedCenterPosition;
    private bool __cachedIntPosition;

    public Vector3 centerPosition
    {
        get
        {
            // Previews are recomputed on every read; for other blocks the first value is kept, so
            // a registered block must not move after its position is read. Example: intPosition
            // (3, 2, 7) gives (3.5, 2, 7.5).
            if(!__cachedCenterPosition || isPreview) {
                __centerPosition = new Vector3();
                __centerPosition.x = intPosition.x + 0.5f;
                __centerPosition.y = intPosition.y;
                __centerPosition.z = intPosition.z + 0.5f;
                __cachedCenterPosition = true;
            }
            return __centerPosition;
        }
    }

    public IntVector3 intPosition
    {
        get
        {
            // x and z are floored and y rounded, so a transform at (3.5, 1.98, 7.5) maps to cell
            // (3, 2, 7).
            if (!__cachedIntPosition || isPreview) {
                __intPosition = new IntVector3(Mathf.FloorToInt(transform.position.x),
                    Mathf.RoundToInt(transform.position.y),
                    Mathf.FloorToInt(transform.position.z));
                __cachedIntPosition = true;
            }
            return __intPosition;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Every block starts on the park's live grid; Initialize may move previews to the ghost
        // grid.
        blockData = gameController.park.blockData;
    }

    public override void Initialize()
    {
        // The equality test only swaps a preview still pointing at the live grid, so a grid
        // assigned before Initialize is kept.
        if (isPreview && blockData == gameController.park.blockData)
        {
            blockData = gameController.park.ghostBlockData;
        }

        if (!dontRegisterBlock)
        {
            registerBlock();
        }

        if (!dontRenderOnStart)
        {
            render();
        }

        // Registration comes before neighbours are told, so when they rebuild their caches they
        // find this block in the grid.
        connected = null;
        adjacent = null;
        informNeighboursAboutChange(false);

        // Deferred rather than built here; the platform tile depends on neighbours' connections,
        // and each neighbour change schedules the same rebuild.
        DelayedExecution.add(gameObject, spawnDecorators);
        base.Initialize();
    }

    public override Builder instantiateBuilder()
    {
        Builder builder = (Builder)GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.blockBuilderGO);
        builder.builtObjectGO = this;
        return builder;
    }

    protected virtual void spawnDecorators()
    {
        spawnPlatformAndSupports();
        if (!isPreview)
        {
            Utility.attachMouseSelectionCollidersRecursive(transform);
        }
    }

    protected virtual void registerBlock()
    {
        blockData.addBlock(this);
    }

    public virtual void onTerraformed()
    {
        spawnPlatformAndSupports();
    }

    protected virtual void spawnPlatformAndSupports()
    {
        if (!hasPlatformAndSupports)
        {
            return;
        }

        // Earlier platform and pillars are destroyed first, so repeated calls rebuild rather than
        // stack them; if no terrain is found below, the block is left with neither.
        if (platform != null)
        {
            Destroy(platform);
            platform = null;
        }

        if (supports != null)
        {
            foreach (Support s in supports)
            {
                Destroy(s.gameObject);
            }
            supports.Clear();
        }

        LandPatch landPatch = gameController.park.getTerrain(centerPosition);
        if (landPatch == null)
        {
            return;
        }

        // platformY is the height of the underside at the centre; non-preview blocks whose
        // underside is level with or below the patch's highest height clear the patch's ground
        // decorators.
        float platformY = centerPosition.y + getLocalBottomSideY(Vector3.zero);
        if(!isPreview && platformY <= landPatch.getHighestHeight()) {
            landPatch.removeGroundDecorators();
        }

        int lowestHeight = landPatch.getLowestHeight();
        // Example: a block with its underside at y 3 over a patch whose lowest height is 2 gets a
        // platform; at y 2 it gets none unless alwaysSpawnPlatform returns true.
        if (platformY > lowestHeight || alwaysSpawnPlatform()) // Only spawn pillars if we are higher than the ground somewhere
        {
            // Bits 0 to 3 are connected sides and bits 4 to 7 the corner bits from
            // getTileMappingBitmask; only bits 0 to 3 are tested for pillars below.
            int connectedSides = getTileMappingBitmask();

            instantiatePlatform(connectedSides);

            // Only spawn pillars where we are not connected
            if ((connectedSides & (1 << 0)) == 0)
            {
                spawnSupportAt(landPatch, 0);
            }
            if ((connectedSides & (1 << 1)) == 0)
            {
                spawnSupportAt(landPatch, 1);
            }
            if ((connectedSides & (1 << 2)) == 0)
            {
                spawnSupportAt(landPatch, 2);
            }
            if ((connectedSides & (1 << 3)) == 0)
            {
                spawnSupportAt(landPatch, 3);
            }
        }
    }

    /**
     * Override me to always spawn platform, regardless of height
     */ 
    protected virtual bool alwaysSpawnPlatform()
    {
        return false;
    }

    protected virtual PathTileMapper getPlatformTileMapper()
    {
        return ScriptableSingleton<AssetManager>.Instance.platformTileMapper;
    }

    protected virtual void instantiatePlatform(int connectedSides)
    {
        // The tile mapper turns the full bitmask into a GameObject, which is then parented to the
        // block and set 0.001 above its origin.
        platform = getPlatformTileMapper().getTileFor(connectedSides);
        platform.transform.position = transform.position;
        platform.transform.parent = transform;
        platform.transform.localPosition = new Vector3(0, 0.001f, 0);
        platform.isStatic = true;
    }

    protected virtual GameObject getSupportPrefab()
    {
        return getPlatformTileMapper().supportPillarGO;
    }

    protected virtual void spawnSupportAt(LandPatch landPatch, int side)
    {
        // The pillar point lies 0.425 from the centre toward the side at the underside height, and
        // the terrain is looked up at that point.
        Vector3 position = getBottomSideWorldPosition(pillarDistance, side);

        LandPatch foundLandPatch = gameController.park.getTerrain(position);
        if (foundLandPatch == null) return;

        Vector3 ground = foundLandPatch.getPoint(position);
        // A pillar is only spawned when the gap to the ground exceeds 0.25: an underside at y 3
        // over ground at 2.5 gets one, over ground at 2.8 it does not.
        if (position.y - ground.y > 0.25f)
        {
            if (supports == null)
            {
                supports = new List<Support>();
            }

            SupportPillar pillar = GameObject.Instantiate(getSupportPrefab()).GetComponent<SupportPillar>();
            setBottomSidePosition(pillar.gameObject, pillarDistance, side);
            // Lowered by 0.04 before its bottom is set to the ground point.
            pillar.transform.Translate(0, -0.04f, 0);
            pillar.setBottom(ground);
            pillar.Initialize();
            supports.Add(pillar);
        }
    }

    public override bool isUnderground()
    {
        bool isUnder = false;
        LandPatch landPatch = gameController.park.getTerrain(centerPosition);
        if (landPatch == null) return isUnder;

        // Compares the top surface at the centre with the patch's highest height; only strictly
        // below counts, and no terrain means not underground.
        float platformY = transform.position.y + getLocalTopSideY(Vector3.zero);
        int highest = landPatch.getHighestHeight();

        isUnder = platformY < highest;
        return isUnder;
    }

    public virtual bool isUnderwater()
    {
        bool isUnder = false;
        LandPatch landPatch = gameController.park.getTerrain(centerPosition);
        // Without terrain or water the block is never underwater; otherwise its top at the centre
        // must be strictly below the water height.
        if (landPatch == null || !landPatch.hasWater()) return isUnder;

        float platformY = transform.position.y + getLocalTopSideY(Vector3.zero);
        isUnder = platformY < landPatch.WaterHeight;
        return isUnder;
    }

    protected Vector3 getTopSideLocalPosition(float distance, int side)
    {
        return getTopSideLocalPosition(transform, distance, side);
    }

    protected Vector3 getTopSideLocalPosition(Transform transform, float distance, int side)
    {
        // attachmentDirections are world directions, so converting them to local space keeps side
        // 0 at world -z whatever the block's rotation; the height comes from the subclass's top
        // surface at that local point.
        Vector3 localPosition = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
        localPosition.y = getLocalTopSideY(localPosition);
        return localPosition;
    }

    protected Vector3 getTopSideWorldPosition(float distance, int side)
    {
        return transform.TransformPoint(getTopSideLocalPosition(distance, side));
    }

    protected Vector3 getBottomSideLocalPosition(float distance, int side)
    {
        return getBottomSideLocalPosition(transform, distance, side);
    }

    protected Vector3 getBottomSideLocalPosition(Transform transform, float distance, int side)
    {
        // Same as the top-side version but using the underside height, where pillars attach.
        Vector3 localPosition = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
        localPosition.y = getLocalBottomSideY(localPosition);
        return localPosition;
    }

    protected Vector3 getBottomSideWorldPosition(float distance, int side)
    {
        return transform.TransformPoint(getBottomSideLocalPosition(distance, side));
    }

    public virtual Vector3 getAttachmentForward(int side)
    {
        return attachmentForwards[side];
    }

    protected void setTopSidePosition(GameObject attachmentInstance, float distance, int side)
    {
        attachmentInstance.transform.parent = transform;
        attachmentInstance.transform.localPosition = getTopSideLocalPosition(distance, side);
        // forward is set in world space, so the attachment faces the block centre regardless of
        // the block's rotation.
        attachmentInstance.transform.forward = getAttachmentForward(side);
    }

    protected void setBottomSidePosition(GameObject attachmentInstance, float distance, int side)
    {
        attachmentInstance.transform.parent = transform;
        attachmentInstance.transform.localPosition = getBottomSideLocalPosition(distance, side);
        attachmentInstance.transform.forward = getAttachmentForward(side);
    }

    protected override void onKill()
    {
        base.onKill();

        // Unregistered blocks were never in the grid, so removing them would only log a warning.
        if (!dontRegisterBlock && blockData != null)
        {
            blockData.removeBlock(this);
        }

        // The adjacency lookup finds the neighbours whether or not this block is still in the
        // grid, so they are reached after removal.
        informNeighboursAboutChange(true);
    }

    public virtual void render()
    {
        // Make sure we have a parent
        if (transform.parent == null)
        {
            transform.parent = gameController.park.gameObject.transform;
        }

        // Snaps to the cell centre, e.g. a transform at (3.2, 2.0, 7.9) moves to (3.5, 2, 7.5).
        transform.position = centerPosition;
    }

    public virtual Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        // Only the height changes: the target keeps its x and z and takes this block's top surface
        // height there.
        walkTo.y = getTopSideY(walkTo);
        return walkTo;
    }

    public Vector3 getClosestBorderPoint(Vector3 toPoint)
    {
        // The block covers one unit in x and z around its centre; points outside that square are
        // clamped onto it.
        float minX = centerPosition.x - 0.5f;
        float maxX = centerPosition.x + 0.5f;
        float minZ = centerPosition.z - 0.5f;
        float maxZ = centerPosition.z + 0.5f;

        Vector3 result = toPoint;
        // inside is set when either coordinate lies within the footprint; for a point outside on
        // the other axis that axis's distance below is negative, so it wins and the clamp already
        // made is kept.
        bool inside = false;
        if (toPoint.x < minX)
        {
            result.x = minX;
        }
        else if (toPoint.x > maxX)
        {
            result.x = maxX;
        }
        else
        {
            inside = true;
        }
        if (toPoint.z < minZ)
        {
            result.z = minZ;
        }
        else if (toPoint.z > maxZ)
        {
            result.z = maxZ;
        }
        else
        {
            inside = true;
        }

        if (inside)
        {
            float left = toPoint.x - minX;
            float right = maxX - toPoint.x;
            float bottom = toPoint.z - minZ;
            float top = maxZ - toPoint.z;

            // Example: centre (3.5, 7.5) and point (3.9, 7.5) give left 0.9, right 0.1, bottom
            // 0.5, top 0.5, so x snaps to 4. With no strict minimum, as at the exact centre, the
            // point is returned unchanged.
            if (left < bottom && left < top && left < right)
            {
                result.x = minX;
            }
            else if (right < bottom && right < top && right < left)
            {
                result.x = maxX;
            }
            else if (bottom < left && bottom < top && bottom < right)
            {
                result.z = minZ;
            }
            else if (top < bottom && top < left && top < right)
            {
                result.z = maxZ;
            }
        }

        return result;
    }

    /// <summary>
    /// Base blocks are flat at their origin; subclasses override this and the bottom version for
    /// other surface shapes.
    /// </summary>
    public virtual float getLocalTopSideY(Vector3 atLocalPosition)
    {
        return 0;
    }

    public virtual float getTopSideY(Vector3 atGlobalPosition)
    {
        // Adds the local top to the rounded layer height, while getBottomSideY below uses the
        // unrounded transform height.
        return Mathf.RoundToInt(transform.position.y) + getLocalTopSideY(transform.InverseTransformPoint(atGlobalPosition));
    }

    public virtual float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return 0;
    }

    public virtual float getBottomSideY(Vector3 atGlobalPosition)
    {
        return transform.position.y + getLocalBottomSideY(transform.InverseTransformPoint(atGlobalPosition));
    }

    public bool canMoveFromThisTo(Block otherBlock)
    {
        return canMoveFromThisTo(otherBlock, transform.forward);
    }

    protected virtual bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        // Blocks differing in both x and z are diagonal and never reachable; distance is not
        // checked, so adjacency is left to the caller.
        if (otherBlock == null || (!Mathf.Approximately(otherBlock.transform.position.x, transform.position.x) && !Mathf.Approximately(otherBlock.transform.position.z, transform.position.z)))
        {
            return false;
        }

        if (walkableFlag == WalkableFlagType.DIRECTIONAL)
        {
            Vector3 direction = (otherBlock.transform.position - transform.position).normalized;
            // |dot| > 0.5 accepts moves forward or backward along the forward axis and rejects
            // sideways ones (dot 0); FORWARD drops the absolute value, so only ahead counts. Both
            // return before walls are checked.
            return Mathf.Abs(Vector3.Dot(forward, direction)) > 0.5f;
        }
        else if (walkableFlag == WalkableFlagType.FORWARD)
        {
            Vector3 direction = (otherBlock.transform.position - transform.position).normalized;
            return Vector3.Dot(forward, direction) > 0.5f;
        }

        // Check walls
        if (canBeSplitByWalls() && otherBlock.canBeSplitByWalls())
        {
            // Only walls at this cell whose rounded height equals this block's layer are checked,
            // against the side the other block has in this block's adjacency list.
            List<Wall> walls = gameController.park.walls.getWalls(intPosition.x, intPosition.z);
            int side = getAdjacentSide(otherBlock);
            for (int j = 0; j < walls.Count; j++)
            {
                Wall w = walls[j];
                if (Mathf.RoundToInt(w.transform.position.y) == intPosition.y
                    && w.isSideBlocked(side))
                {
                    return false;
                }
            }
        }

        // DIRECTIONAL and FORWARD have already returned, so here only WALKABLE gives true.
        return walkableFlag == WalkableFlagType.WALKABLE;
    }

    public bool canMoveBetweenThisAnd(Block toBlock)
    {
        return canMoveBetweenThisAnd(toBlock, transform.forward);
    }

    public bool canMoveBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        // The reverse check uses toBlock's own forward, not the one passed in.
        return canMoveFromThisTo(toBlock, forward) && toBlock.canMoveFromThisTo(this);
    }

    protected bool canConnectWith(Block toBlock)
    {
        return canConnectWith(toBlock, transform.forward);
    }

    protected virtual bool canConnectWith(Block toBlock, Vector3 forward)
    {
        // By default any block this one can move to in that direction counts as connectable;
        // subclasses can narrow it.
        return canMoveFromThisTo(toBlock, forward);
    }

    protected bool canCreateConnectionBetweenThisAnd(Block toBlock)
    {
        return canCreateConnectionBetweenThisAnd(toBlock, transform.forward);
    }

    protected bool canCreateConnectionBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        return canConnectWith(toBlock, forward) && toBlock.canConnectWith(this);
    }

    protected bool hasOpenSlotForConnectingWith(Block toBlock)
    {
        return hasOpenSlotForConnectingWith(toBlock, transform.forward);
    }

    protected virtual bool hasOpenSlotForConnectingWith(Block toBlock, Vector3 forward)
    {
        return true;
    }

    public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock)
    {
        return openConnectionSlotsExistBetweenThisAnd(toBlock, transform.forward);
    }

    public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        return hasOpenSlotForConnectingWith(toBlock, forward) && toBlock.hasOpenSlotForConnectingWith(this);
    }

    public virtual bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        return true;
    }

    public virtual bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        return canBeSteppedOn(fromBlock, byPerson);
    }

    protected virtual bool canBeSplitByWalls()
    {
        return true;
    }

    protected virtual List<BlockNeighbour> findConnected()
    {
        List<BlockNeighbour> connected = new List<BlockNeighbour>();
        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            // side >= 0 keeps only the four orthogonal neighbours, since diagonals carry side -1;
            // both blocks must accept the connection.
            if (neighbour.side >= 0 && canCreateConnectionBetweenThisAnd(neighbour.block))
            {
                connected.Add(neighbour);
            }
        }

        return connected;
    }

    public BlockNeighbour[] getConnected()
    {
        if (connected == null)
        {
            // Built once and reused until onConnectivityChanged clears it.
            connected = findConnected().ToArray();
        }
        return connected;
    }

    public bool isConnectedTo(Block block)
    {
        foreach (BlockNeighbour neighbour in getConnected())
        {
            if (neighbour.block == block)
            {
                return true;
            }
        }

        return false;
    }

    public List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, bool includeDiagonal = true)
    {
        return findAdjacent(relativeToPosition, blockData, includeDiagonal);
    }

    public virtual List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData, bool includeDiagonal = true)
    {
        if (blockData == null)
        {
            return new List<BlockNeighbour>();
        }

        return blockData.findAdjacent(relativeToPosition, includeDiagonal);
    }

    public BlockNeighbour[] getAdjacent()
    {
        if (adjacent == null)
        {
            // Uses the cell centre and includes diagonals, so the cache holds up to eight
            // neighbours.
            adjacent = findAdjacent(centerPosition).ToArray();
        }
        return adjacent;
    }

    protected int getConnectedSidesBitmask()
    {
        int connectedSides = 0;
        foreach (BlockNeighbour neighbour in getConnected())
        {
            // Only orthogonal neighbours can be connected, so only bits 0 to 3 are set.
            connectedSides |= neighbour.sideBit;
        }
        return connectedSides;
    }

    protected int getConnectedSide(Block block)
    {
        foreach (BlockNeighbour neighbour in getConnected())
        {
            if (neighbour.block == block)
            {
                return neighbour.side;
            }
        }
        // -1 when the block is not a connected neighbour.
        return -1;
    }

    protected int getAdjacentSide(Block block)
    {
        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            if (neighbour.block == block)
            {
                return neighbour.side;
            }
        }
        return -1;
    }

    protected int getTileMappingBitmask()
    {
        int connectedSides = getConnectedSidesBitmask();

        #region Pit wall setup
        // Without a grid only the plain side bits are returned.
        if(blockData == null) return connectedSides;

        // Ready for pitquarter
        if ((connectedSides & (1 << 3)) != 0 && (connectedSides & (1 << 0)) != 0)
        {
            Block diagonalBlock = blockData.getBlock(centerPosition, -1, 0, -1);
            if (diagonalBlock != null)
            {
                // Behind me is a full block
                int diagonalConnectedSides = diagonalBlock.getConnectedSidesBitmask();
                if ((diagonalConnectedSides & (1 << 1)) != 0 && (diagonalConnectedSides & (1 << 2)) != 0)
                {
                    // My neighbour as well as the block behind me is a full block, so we are a quarter
                    connectedSides |= 1 << 4;
                }
            }
        }

        // Ready for pitquarter
        if ((connectedSides & (1 << 1)) != 0 && (connectedSides & (1 << 0)) != 0)
        {
            Block diagonalBlock = blockData.getBlock(centerPosition, 1, 0, -1);
            if (diagonalBlock != null)
            {
                // Behind me is a full block
                int diagonalConnectedSides = diagonalBlock.getConnectedSidesBitmask();
                if ((diagonalConnectedSides & (1 << 3)) != 0 && (diagonalConnectedSides & (1 << 2)) != 0)
                {
                    // My neighbour as well as the block behind me is a full block, so we are a quarter
                    connectedSides |= 1 << 5;
                }
            }
        }

        // Ready for pitquarter
        if ((connectedSides & (1 << 3)) != 0 && (connectedSides & (1 << 2)) != 0)
        {
            Block diagonalBlock = blockData.getBlock(centerPosition, -1, 0, 1);
            if (diagonalBlock != null)
            {
                // Behind me is a full block
                int diagonalConnectedSides = diagonalBlock.getConnectedSidesBitmask();
                if ((diagonalConnectedSides & (1 << 1)) != 0 && (diagonalConnectedSides & (1 << 0)) != 0)
                {
                    // My neighbour as well as the block behind me is a full block, so we are a quarter
                    connectedSides |= 1 << 6;
                }
            }
        }

        // Ready for pitquarter
        if ((connectedSides & (1 << 1)) != 0 && (connectedSides & (1 << 2)) != 0)
        {
            Block diagonalBlock = blockData.getBlock(centerPosition, 1, 0, 1);
            if (diagonalBlock != null)
            {
                // Behind me is a full block
                int diagonalConnectedSides = diagonalBlock.getConnectedSidesBitmask();
                if ((diagonalConnectedSides & (1 << 3)) != 0 && (diagonalConnectedSides & (1 << 0)) != 0)
                {
                    // My neighbour as well as the block behind me is a full block, so we are a quarter
                    connectedSides |= 1 << 7;
                }
            }
        }
        #endregion
        
        return connectedSides;
    }

    public virtual bool canPathThrough()
    {
        return true;
    }

    public virtual float getMinWalkRange()
    {
        return 0.2f;
    }

    public virtual float getMaxWalkRange()
    {
        return 0.8f;
    }

    public virtual void recalculateConnections()
    {
        // Own caches are dropped first so the neighbour list used for notifying is rebuilt; then
        // the connectivity map is remapped and decorators are rebuilt later.
        onConnectivityChanged();
        informNeighboursAboutChange(false);
        ConnectivityMapper.Instance.triggerRemapping();

        DelayedExecution.add(gameObject, spawnDecorators);
    }

    protected virtual void informNeighboursAboutChange(bool removed)
    {
        // Don't do updates for blocks that aren't real
        if (dontRegisterBlock)
        {
            return;
        }

        // Flush both first and then notify walkable
        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            neighbour.block.onConnectivityChanged();
        }
        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            neighbour.block.onNeighbouringBlockChanged(this, removed);
        }
    }

    protected virtual void onConnectivityChanged()
    {
        connected = null;
        adjacent = null;
    }

    public virtual void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        // By default only schedules a decorator rebuild, so platform tile and pillars follow the
        // neighbour's new state.
        DelayedExecution.add(gameObject, spawnDecorators);
    }

    public virtual bool enforceGuestYPosition()
    {
        return true;
    }

    /**
     * Override the get real price method to take into account whether the location has an extra modifier
     */
    public override float getRealPrice()
    {
        float priceMultiplier = 1.0f;

        LandPatch landPatch = GameController.Instance.park.getTerrain(transform.position);
        if (landPatch != null)
        {
            // Example: a base price of 100 with a multiplier of 1.5 gives 150; with no terrain at
            // the position the multiplier stays 1.
            priceMultiplier = landPatch.calculateExtraBuildingCostsMultiplier(transform.position);
        }
        return base.getRealPrice() * priceMultiplier;
    }

    public override string ToString()
    {
        return getReferenceName() + " at " + intPosition;
    }

    public virtual string getDebugInfo()
    {
        // Lists adjacent and connected neighbours with their side numbers (-1 for diagonals), both
        // connectivity IDs and any walls on this layer at this cell, one per line.
        string info = "Adjacent:";
        foreach (BlockNeighbour neighbour in getAdjacent())
        {
            info += "\n - " + neighbour.block + " (" + neighbour.side + ")";
        }
        info += "\nConnected:";
        foreach (BlockNeighbour neighbour in getConnected())
        {
            info += "\n - " + neighbour.block + " (" + neighbour.side + ")";
        }
        info += "\nConnectivity ID (Guests): " + connectivityIDGuests;
        info += "\nConnectivity ID (Staff): " + connectivityIDStaff;

        // Check walls
        List<Wall> walls = gameController.park.walls.getWalls(intPosition.x, intPosition.z);
        for (int j = 0; j < walls.Count; j++)
        {
            Wall w = walls[j];
            if (Mathf.RoundToInt(w.transform.position.y) == intPosition.y)
            {
                info += "\nWall: " + w.transform.position + ", Side: " + w.getBuiltOnSide();
            }
        }

        return info;
    }
}
