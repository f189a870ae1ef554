/*
 * Places rows of connected grid blocks (the Path prefab by default) in two ways. By dragging with
 * the mouse: the ghost's cell becomes the start of the BlockDrawer, and each drag frame walks an
 * axis-locked line to the mouse cell through a TileDrawer delegate. drawGhostBlocks draws the
 * preview, drawBlocks builds on left-button release, and drawDelete collects blocks to destroy on
 * right-button release. By keyboard steps: buildFlat, buildUp, buildDown and remove move a cursor
 * (currentPosition, currentDirection) with an arrow indicator one cell at a time. The ghost, the
 * preview block list and the reused grid-cell projectors are shared by both modes, and the
 * drawer's start must be set through onGhostTargetPositionChanged before a drag draws.
 */
using Fabric;
using Parkitect.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Generic builder that supports drawing blocks in straight lines, including paths, pavement, etc.
/// </summary>
public class ConnectedBlockBuilder : Builder, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Chooses how addBlock places the next cell: flat, sloped with the cursor rising one unit, or
    /// sloped with the cursor dropping one unit.
    /// </summary>
    private enum State
    {
        FLAT,
        UP,
        DOWN
    }

    public GameObject buildIndicatorPathGO;
    public FabricEvent pathTickAddSound;
    public FabricEvent pathTickSubtractSound;

    /// <summary>
    /// The prefab that drawGhostBlocks and instantiateNewBlock create, so a subclass can build
    /// another block kind with the same logic.
    /// </summary>
    protected Prefabs objectPrefab = Prefabs.Path;

    /// <summary>
    /// Becomes true on the first assignment to currentPosition; until then
    /// setGhostToCurrentPosition and remove do nothing.
    /// </summary>
    private bool hasPlacedCursor;
    private Vector3 __currentDirection = Vector3.forward;

    private Vector3 __currentPosition;

    private State state;

    /// <summary>
    /// Preview blocks from the previous ghost draw, kept so the next draw can kill those that are
    /// no longer part of the line.
    /// </summary>
    private List<ConnectedBlock> ghostBlocks = new List<ConnectedBlock>();
    /// <summary>
    /// Projectors are reused by index and only grow in number; extra ones are hidden, and all are
    /// destroyed in OnDisable.
    /// </summary>
    private List<GameObject> gridCellProjectors = new List<GameObject>();

    private BlockDrawer blockDrawer;
    /// <summary>
    /// End cell of the last ghost draw; handleClickDrag redraws only when the mouse cell differs
    /// from this.
    /// </summary>
    private Vector3 lastBlockEndPosition;
    private GameObject buildIndicatorPath;
    private BuilderHeightMarker builderHeightMarkerEnd;
    /// <summary>
    /// 0 means no slope button is hovered; 1 gives a slope facing back like State.UP, and any other
    /// value gives a slope facing forward one unit lower, like State.DOWN.
    /// </summary>
    private int hoveredSlope = 0;

    private Vector3 currentDirection
    {
        get { return __currentDirection; }
        // Snaps any vector to one unit axis: an x magnitude above 0.8 gives ±X, otherwise ±Z, e.g.
        // (0.6,0,0.8) becomes (0,0,1) and (-0.9,0,0.1) becomes (-1,0,0); a zero z gives +Z because
        // Mathf.Sign(0) is 1.
        set
        {
            if (Mathf.Abs(value.x) > .8f)
            {
                __currentDirection = new Vector3(Mathf.Sign(value.x), 0, 0);
            }
            else
            {
                __currentDirection = new Vector3(0, 0, Mathf.Sign(value.z));
            }

            positionBuildIndicator();
        }
    }

    private Vector3 currentPosition
    {
        get { return __currentPosition; }
        // Every cursor move also repositions the arrow indicator and marks the cursor as placed.
        set
        {
            __currentPosition = value;
            positionBuildIndicator();

            hasPlacedCursor = true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        canEscapeOut = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A fresh drawer on each enable, so no drag start survives a disable.
        blockDrawer = new BlockDrawer(gameController);
        multiObjectBuildType = MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS;

        clickDragThreshold = 0;
        onlyBuildOne = false;

        acceleration = 0;
        drag = 1;
    }

    protected override void Update()
    {
        if (mouseDown)
        {
            // draw() reads the height-change key to decide whether to follow terrain, so pressing
            // or releasing it mid-drag must redraw the preview.
            if (InputManager.getKeyDown("BuildingChangeHeight") || InputManager.getKeyUp("BuildingChangeHeight"))
            {
                updateGhostDragPath();
            }
        }

        base.Update();
    }

    /// <summary>
    /// While the pointer is over this UI the ghost stops following the mouse and sits one cell
    /// ahead of the cursor; this is ignored during a drag.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (mouseDown)
        {
            return;
        }

        dontReposition = true;
        setGhostToCurrentPosition();
    }

    /// <summary>
    /// Stores which slope button is hovered and reruns the ghost update so the preview shows that
    /// slope.
    /// </summary>
    public void onHoverSlopeButton(int slopeDirection)
    {
        hoveredSlope = slopeDirection;
        ghostChanged = true;
        onNewGhostTargetPosition(ghostPos);
        onGhostTargetPositionChanged();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        dontReposition = false;
    }

    public override GameController.GameFeature getDisallowedFeatures()
    {
        return base.getDisallowedFeatures() | GameController.GameFeature.DragDelete;
    }

    public override void escapeOut()
    {
        var window = GetComponentInParent<UIWindowFrame>();
        if (window != null)
        {
            window.close();
        }
    }

    /// <summary>
    /// The ghost goes to the cell centre one step ahead of the cursor, facing the cursor direction.
    /// </summary>
    private void setGhostToCurrentPosition()
    {
        if (!hasPlacedCursor)
        {
            return;
        }

        ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);
        forward = currentDirection;
        ghostChanged = true;

        onNewGhostTargetPosition(ghostPos);
        onGhostTargetPositionChanged();
    }

    /// <summary>
    /// Ghosts live in the separate ghost block data and are not registered as real blocks.
    /// </summary>
    protected override void onNewGhostInstantiated(BuildableObject builableObjectInstance)
    {
        base.onNewGhostInstantiated(builableObjectInstance);
        var connectedBlock = builableObjectInstance as ConnectedBlock;
        connectedBlock.blockData = gameController.park.ghostBlockData;
        connectedBlock.dontRegisterBlock = true;
    }

    /// <summary>
    /// Runs as an iterator, so none of this executes until the caller enumerates it, and the cursor
    /// repositioning at the end runs only after the last block has been yielded.
    /// </summary>
    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        bool remove = false;
        if (Input.GetMouseButtonUp(1))
        {
            remove = true;
        }

        // The drag direction is the last drawn cell minus the start, e.g. (3,0,9)-(3,0,5) =
        // (0,0,4), which gives +Z; a single-cell drag leaves the direction unchanged.
        var dir = blockDrawer.getLastDrawWorldPos() - blockDrawer.getStartWorldPos();
        dir.y = 0f;
        if (dir != Vector3.zero)
        {
            currentDirection = dir.normalized;
        }

        currentPosition = blockDrawer.getLastDrawWorldPos();

        if (remove)
        {
            // Redraws the same line with drawDelete, which only collects existing ConnectedBlocks,
            // and destroys each of them.
            blockDrawer.draw(blockDrawer.getEndPosition(), drawDelete);
            foreach (var t in blockDrawer.drawnBlocks)
            {
                t.destruct();
            }
        }
        else
        {
            // Advances the cursor one cell past the end of the line, then draws real blocks to the
            // current mouse cell and hands each one to the base builder.
            currentPosition += currentDirection;
            blockDrawer.draw(blockDrawer.getEndPosition(), drawBlocks);

            foreach (var block in blockDrawer.drawnBlocks)
            {
                yield return block;
            }
        }

        repositionCursorToValidPosition();
    }

    protected override void instantiateBuildIndicator()
    {
        buildIndicator = new GameObject("PathBuildIndicator");

        // The indicator holds one grid-cell projector raised one unit above the cell.
        var gameObject = Instantiate(AssetManager.Instance.gridCellProjectorGO);
        gameObject.transform.parent = buildIndicator.transform;
        gameObject.transform.localPosition = new Vector3(0, 1f, 0);
    }

    protected override void instantiateNoBuildIndicator()
    {
        buildIndicator = new GameObject("PathNoBuildIndicator");
        buildIndicator.transform.parent = transform;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        position = gameController.park.clampToValidPosition(position);
        // Clamps to the park, then floors x and z to the integer cell corner; the 0.0001 keeps
        // 2.99995 from flooring to 2, since 2.99995+0.0001 floors to 3.
        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f), getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f));
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        position = gameController.park.clampToValidPosition(position);
        // Same cell as makeValidBuildPosition but offset to its centre, e.g. x 3.2 becomes 3.5.
        return new Vector3(
            Mathf.FloorToInt(position.x + 0.0001f) + 0.5f,
            getRoundedHeight(position.y),
            Mathf.FloorToInt(position.z + 0.0001f) + 0.5f
        );
    }

    /// <summary>
    /// Left empty because drawBlocks starts each block's spawn animation through OnStarted instead.
    /// </summary>
    protected override void startAnimateSpawn(BuildableObject buildObjectInstance)
    {
    }

    protected override float getGhostOffsetY()
    {
        return .01f;
    }

    protected override float getGhostHoverRange()
    {
        return 0;
    }

    protected override void changeRotation(int direction)
    {
        // Each rotation step turns the cursor 90 degrees.
        rotate(direction*90);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();

        if (buildIndicatorPath != null)
        {
            Destroy(buildIndicatorPath);
        }

        // Only the projectors are destroyed here; killBlockGhost also destroys the height marker
        // and kills the preview blocks.
        foreach (var obj in gridCellProjectors)
        {
            Destroy(obj);
        }

        gridCellProjectors.Clear();

        killBlockGhost();
    }

    /// <summary>
    /// Steps the cursor one cell and builds there. Example: cursor (4,2,4) facing +X. UP raises the
    /// cursor to (5,3,4), and drawBlocks lowers sloped cells by one, so the slope sits at y 2 while
    /// the cursor stays at y 3. DOWN draws at (5,2,4), so the slope sits at y 1, and then the
    /// cursor drops to (5,1,4).
    /// </summary>
    private void addBlock()
    {
        var startPosition = currentPosition;
        currentPosition += currentDirection;

        var slopeDirection = Vector3.zero;
        if (state == State.UP)
        {
            slopeDirection = -currentDirection;

            var position = currentPosition;
            position.y++;
            currentPosition = position;
        }
        else if (state == State.DOWN)
        {
            slopeDirection = currentDirection;
        }

        // Index 0 of length 1, so the spawn animation treats the block as a single-block row.
        var block = drawBlocks(currentPosition, slopeDirection, 0, 1);
        if (state == State.DOWN)
        {
            var position = currentPosition;
            position.y--;

            currentPosition = position;
        }

        // A null block means the cell held an indestructible block or canBuild failed; the cursor
        // has still moved.
        if (block != null)
        {
            block.destructCollidingObjects();
            handleOnBuild(block, block.transform.position);
            onAfterBuild(block);
        }

        setGhostToCurrentPosition();
    }

    protected override bool checkIsMouseDown()
    {
        // The right button counts as a press too, so a right-button drag and release removes
        // blocks through build.
        return base.checkIsMouseDown() || Input.GetMouseButtonDown(1);
    }

    protected override bool checkIsMouseUp()
    {
        return base.checkIsMouseUp() || Input.GetMouseButtonUp(1);
    }

    protected override void onMouseDownChanged()
    {
        base.onMouseDownChanged();

        // On release the preview line is killed and a single ghost is recreated; on press the
        // single ghost is cleared and the drag preview takes over.
        if (!mouseDown)
        {
            killBlockGhost();
            instantiateGhost();
        }
        else
        {
            clearGhost();
        }
    }

    protected override void onGhostTargetPositionChanged()
    {
        base.onGhostTargetPositionChanged();

        // Keeps the drawer's start cell in step with the ghost, so a press begins the drag from
        // the ghost's integer cell.
        blockDrawer.setStartPosition(makeValidBuildPosition(ghostPos));

        var connectedBlock = ghost.GetComponentInChildren<ConnectedBlock>();
        if (connectedBlock == null)
        {
            return;
        }

        bool slope = false;
        Vector3 dir = Vector3.forward;

        // When the ghost follows the mouse, it shows a slope only if the terrain patch slopes and
        // the ghost sits at the patch's lowest height; otherwise it is flat and faces +Z.
        if (!dontReposition)
        {
            Vector3 pos = ghostPos;
            LandPatch field = gameController.park.getTerrain(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z));
            if (field == null)
            {
                // With no terrain patch the ghost keeps its previous transform.
                return;
            }

            dir = field.getSlopeDirection();
            if (dir != Vector3.zero && pos.y == field.getLowestHeight())
            {
                slope = true;
            }
            else
            {
                dir = Vector3.forward;
            }
        }
        else
        {
            // When the ghost is docked to the cursor it goes one cell ahead, and its slope comes
            // from the hovered button rather than the terrain.
            ghostPos = makeValidPreviewPosition(currentPosition + currentDirection);
            if (hoveredSlope != 0)
            {
                slope = true;
                if (hoveredSlope == 1)
                {
                    dir = -currentDirection;
                }
                else
                {
                    dir = currentDirection;
                    // A forward-facing slope is shown one unit lower, matching where addBlock
                    // places a DOWN block.
                    ghostPos += Vector3.down;
                }
            }
        }

        forward = dir;
        connectedBlock.setSlope(slope);
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = Quaternion.LookRotation(forward);
        connectedBlock.updateTile();
    }

    protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
        // The ghost transform is reapplied every drag frame, but the costly preview rebuild runs
        // only when the mouse cell changes.
        var endPos = blockDrawer.getEndPosition();
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = Quaternion.LookRotation(forward);

        if (endPos != lastBlockEndPosition)
        {
            updateGhostDragPath();
        }
    }

    /// <summary>
    /// Rebuilds the drag preview. drawGhostBlocks reuses ghosts already registered at a cell, so
    /// cells that are still in the line keep their objects.
    /// </summary>
    private void updateGhostDragPath()
    {
        actualBuiltObjects.Clear();

        var endPos = blockDrawer.getEndPosition();
        var oldGhostBlocks = ghostBlocks;

        blockDrawer.draw(endPos, drawGhostBlocks);
        // Copied because the drawer clears drawnBlocks at the start of its next draw.
        ghostBlocks = new List<ConnectedBlock>(blockDrawer.drawnBlocks);

        if (ghostBlocks.Count > 0)
        {
            // Plays one tick event whenever the new line is non-empty: the add event if the old
            // list was longer, otherwise the subtract event, including when the counts are equal.
            if (oldGhostBlocks.Count > ghostBlocks.Count)
            {
                EventManager.Instance.PostEvent(pathTickAddSound.name);
            }
            else
            {
                EventManager.Instance.PostEvent(pathTickSubtractSound.name);
            }
        }

        int j = 0;
        foreach (var blockGhost in ghostBlocks)
        {
            actualBuiltObjects.Add(blockGhost);

            // make sure we have a grid cell projector for every block, if not create a new one
            if (j >= gridCellProjectors.Count)
            {
                var projectorGo = Instantiate(AssetManager.Instance.gridCellProjectorGO);
                gridCellProjectors.Add(projectorGo);
            }

            var gridCellProjector = gridCellProjectors[j];
            gridCellProjector.SetActive(true);
            gridCellProjector.transform.position = blockGhost.transform.position;

            // remove it for later, because we still need it to be killed if it's not part of the new blockGhosts
            oldGhostBlocks.Remove(blockGhost);

            j++;
        }

        // disable all projector that are above the array we still need it
        for (int i = j; i < gridCellProjectors.Count; i++)
        {
            gridCellProjectors[i].SetActive(false);
        }

        // Whatever is left in the old list was not redrawn this time and is killed; entries reused
        // in the new line were removed from it above.
        foreach (var blockGhost in oldGhostBlocks)
        {
            if (blockGhost != null)
            {
                blockGhost.Kill();
            }
        }

        // The end height marker exists only while the line spans more than its start cell and sits
        // at the centre of the last cell; it is created on first use.
        if (blockDrawer.getLastDrawWorldPos() != blockDrawer.getStartWorldPos())
        {
            if (builderHeightMarkerEnd == null)
            {
                builderHeightMarkerEnd = Instantiate(AssetManager.Instance.builderHeightMarkerGO);
                builderHeightMarkerEnd.heightChangeDelta = getHeightChangeDelta();
                builderHeightMarkerEnd.transform.position = Vector3.zero;
            }

            builderHeightMarkerEnd.transform.position = blockDrawer.getLastDrawWorldPos() + new Vector3(0.5f, 0, 0.5f);
        }
        else if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }

        lastBlockEndPosition = endPos;
        ghostChanged = true;
    }

    protected override void updatePriceTag()
    {
        base.updatePriceTag();
        if (mouseDown && priceTag != null)
        {
            // The tile count is shown only for lines longer than one block.
            if (blockDrawer.drawnBlocks.Count > 1)
            {
                priceTag.setAdditionalText(I18N.GetPluralString("1 tile", "{0} tiles", blockDrawer.drawnBlocks.Count));
            }
            else
            {
                priceTag.setAdditionalText(null);
            }
        }
    }

    public void rotate(int angle)
    {
        // Turns the cursor about Y by the given angle; the direction setter snaps the result back
        // to an axis.
        currentDirection = (Quaternion.AngleAxis(angle, Vector3.up)*currentDirection).normalized;
        
        if (dontReposition)
        {
            setGhostToCurrentPosition();
        }
    }

    public void buildFlat()
    {
        state = State.FLAT;
        addBlock();
    }

    public void buildUp()
    {
        state = State.UP;
        addBlock();
    }

    public void buildDown()
    {
        state = State.DOWN;
        addBlock();
    }

    /// <summary>
    /// Deletes the connected block under the cursor. Only ConnectedBlocks are removed, and a failed
    /// destruct leaves the cursor where it is.
    /// </summary>
    public void remove()
    {
        if (!hasPlacedCursor)
        {
            return;
        }

        var block = gameController.park.blockData.getBlock(currentPosition);
        if (block is ConnectedBlock)
        {
            var connectedBlock = (ConnectedBlock) block;
            // A slope spans two heights, so the cursor moves to the other cell that holds the same
            // block: up if the block is found there, otherwise down.
            if (connectedBlock.slope)
            {
                if (block == gameController.park.blockData.getBlock(currentPosition + Vector3.up))
                {
                    currentPosition += Vector3.up;
                }
                else
                {
                    currentPosition += Vector3.down;
                }
            }

            if (!block.destruct())
            {
                return;
            }
        }
        else
        {
            return;
        }

        repositionCursorToValidPosition();
        setGhostToCurrentPosition();
    }

    /// <summary>
    /// Looks for a Path next to the cursor, starting behind it and turning 90 degrees each try. The
    /// first one found becomes the cursor cell, with the direction pointing back toward the cell
    /// just left.
    /// </summary>
    private void repositionCursorToValidPosition()
    {
        var nextDir = -currentDirection;
        for (int i = 0; i < 4; i++)
        {
            var b = gameController.park.blockData.getBlock(currentPosition, Mathf.RoundToInt(nextDir.x), Mathf.RoundToInt(nextDir.y), Mathf.RoundToInt(nextDir.z));
            if (b is Path)
            {
                currentPosition += nextDir;
                currentDirection = -nextDir;
                setGhostToCurrentPosition();
                return;
            }

            nextDir = (Quaternion.AngleAxis(90f, Vector3.up)*nextDir).normalized;
        }

        // After four turns nextDir is back to behind the cursor, so with no neighbouring path the
        // cursor simply steps back one cell and keeps its direction.
        currentPosition += nextDir;
    }

    /// <summary>
    /// The list itself is not cleared; the null check skips entries whose objects are already
    /// destroyed.
    /// </summary>
    private void killBlockGhost()
    {
        foreach (var go in ghostBlocks)
        {
            if (go != null)
            {
                go.Kill();
            }
        }

        foreach (var gridCellProjector in gridCellProjectors)
        {
            gridCellProjector.SetActive(false);
        }

        if (builderHeightMarkerEnd != null)
        {
            Destroy(builderHeightMarkerEnd.gameObject);
        }
    }

    /// <summary>
    /// Ghost counterpart of drawBlocks. It reuses a ghost already at the cell in the ghost block
    /// data, otherwise it creates and registers a new one. A reused ghost has its tile rebuilt only
    /// when its slope or facing changed.
    /// </summary>
    private ConnectedBlock drawGhostBlocks(Vector3 position, Vector3 slopeDirection, int i, int length)
    {
        // check if we're building on top of an existing path with the same type
        var block = gameController.park.ghostBlockData.getBlock(position);
        ConnectedBlock connectedBlock;

        bool updateTile = false;
        if (block != null)
        {
            connectedBlock = block as ConnectedBlock;
            updateTile = true;
        }
        else
        {
            connectedBlock = AssetManager.Instance.instantiatePrefab<ConnectedBlock>(objectPrefab, position, Quaternion.identity);
        }

        bool slope = false;
        if (slopeDirection != Vector3.zero)
        {
            slope = true;
            // Sloped cells are lowered one unit, as in drawBlocks.
            position.y--;
        }
        else
        {
            slopeDirection = Vector3.forward;
        }

        connectedBlock.dontSerialize = true;
        connectedBlock.isPreview = true;
        bool hasToUpdateTile = false;
        hasToUpdateTile |= connectedBlock.slope != slope;
        hasToUpdateTile |= connectedBlock.transform.forward != slopeDirection;

        connectedBlock.setSlope(slope);
        connectedBlock.transform.forward = slopeDirection;

        // if it's a newly instantiated connectedBlock we need to set some values and register the connectedBlock
        if (!updateTile)
        {
            connectedBlock.transform.position = position;
            connectedBlock.blockData = gameController.park.ghostBlockData;
            connectedBlock.Initialize();

            // need this to start the connectedBlock that is being instantiated
            connectedBlock.transform.Translate(0, 0.001f, 0);
        }
        else if (hasToUpdateTile) {
            connectedBlock.updateTile();
        }

        return connectedBlock;
    }

    /// <summary>
    /// Skips cells holding a block that can't be destroyed, and kills the new block again if
    /// canBuild fails. The row index and length go to animateSpawn once the block has started, so a
    /// row animates along its length.
    /// </summary>
    private ConnectedBlock drawBlocks(Vector3 position, Vector3 slopeDirection, int i, int length)
    {
        var block = gameController.park.blockData.getBlock(position);
        if (block != null && !block.canBeDestroyed())
        {
            return null;
        }

        bool slope = false;
        if (slopeDirection != Vector3.zero)
        {
            slope = true;
            position.y--;
        }
        else
        {
            slopeDirection = Vector3.forward;
        }

        var newBlock = instantiateNewBlock(position, slope, slopeDirection);
        if (!newBlock.canBuild().result)
        {
            newBlock.Kill();
            return null;
        }

        newBlock.Initialize();
        newBlock.OnStarted += delegate
        {
            newBlock.animateSpawn(i, length);
        };

        return newBlock;
    }

    /// <summary>
    /// Virtual so a subclass can create and configure its own block. The position is shifted by
    /// half a cell to centre the block on its cell.
    /// </summary>
    protected virtual ConnectedBlock instantiateNewBlock(Vector3 position, bool slope, Vector3 slopeDirection)
    {
        var newBlock = AssetManager.Instance.instantiatePrefab<ConnectedBlock>(objectPrefab, position, Quaternion.identity);
        newBlock.setSlope(slope);
        newBlock.transform.forward = slopeDirection;
        newBlock.transform.position = position + new Vector3(.5f, 0, .5f);
        return newBlock;
    }

    /// <summary>
    /// Only gathers existing connected blocks along the line; build destroys them.
    /// </summary>
    private ConnectedBlock drawDelete(Vector3 position, Vector3 slopeDirection, int i, int length)
    {
        var block = gameController.park.blockData.getBlock(position);
        return block as ConnectedBlock;
    }

    private void positionBuildIndicator()
    {
        if (buildIndicatorPath == null)
        {
            buildIndicatorPath = Instantiate(buildIndicatorPathGO);
        }

        // Places the arrow on the edge between the cursor cell and the next cell, slightly raised,
        // e.g. cursor (2,0,3) facing +X gives (3,0.05,3.5).
        buildIndicatorPath.transform.position = currentPosition + new Vector3(.5f, .05f, .5f) + currentDirection / 2;
        buildIndicatorPath.transform.forward = currentDirection;
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        var mouseInfo = base.getHitInfo(mousePosition);

        if (mouseInfo.hitObject != null)
        {
            var block = mouseInfo.hitObject.GetComponentInParent<Block>();
            if (block != null)
            {
                var path = block as Path;
                if (path == null || !path.slope)
                {
                    // Hits on flat blocks, or on any non-Path block, are snapped to the block's
                    // height so the ghost lands level on it; sloped paths keep the raw hit height.
                    mouseInfo.hitPosition.y = block.transform.position.y;
                }
            }
        }

        return mouseInfo;
    }

    /// <summary>
    /// An object that remembers where we placed the first time we clicked
    ///   so we can interpret the mouse position later and determine which blocks to build
    /// </summary>
    private class BlockDrawer
    {
        private GameController gameController;
        /// <summary>
        /// Integer cell where the drag began; every line is drawn from here.
        /// </summary>
        private Vector3 startWorldPos;

        /// <summary>
        /// Last cell passed to the tile drawer in the latest draw; cells skipped as invalid don't
        /// update it.
        /// </summary>
        private Vector3 lastDrawCurrentWorldPos;
        public int heightOffset = 0;
        /// <summary>
        /// Cleared at the start of every draw, so callers that keep the result must copy it.
        /// </summary>
        public List<ConnectedBlock> drawnBlocks = new List<ConnectedBlock>();

        public BlockDrawer(GameController gameController)
        {
            this.gameController = gameController;
        }

        /// <summary>
        /// The slope direction is zero for a flat tile; i and length give the cell's place in the
        /// line.
        /// </summary>
        public delegate ConnectedBlock TileDrawer(Vector3 position, Vector3 slopeDirection, int i, int length);

        /// Stores the world position of where we started drawing, and only allow new positions to be valid
        ///     if they're a straight line from the first one
        public Vector3 getEndPosition()
        {
            // Intersects the mouse ray with the horizontal plane at the start height. Outside
            // underground mode it also raycasts the physics layer mask 1 << 12 and uses that hit
            // when it is higher. If the plane is missed the result stays at the origin. x and z
            // are floored and y is rounded to give a cell.
            var currentWorldPos = Vector3.zero;

            // get end position
            RaycastHit mouseHit1;
            Ray ray1 = Camera.main.ScreenPointToRay(Input.mousePosition);

            Plane hPlane = new Plane(Vector3.up, startWorldPos);

            float distance = 0; // the distance from the ray origin to the ray intersection of the plane
            if (hPlane.Raycast(ray1, out distance))
            {
                currentWorldPos = ray1.GetPoint(distance);
            }

            if (!gameController.park.isInUndergroundMode())
            {
                ray1 = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray1, out mouseHit1, float.PositiveInfinity, 1 << 12))
                {
                    if (mouseHit1.point.y > currentWorldPos.y)
                    {
                        currentWorldPos = mouseHit1.point;
                    }
                }
            }

            currentWorldPos = new Vector3(Mathf.FloorToInt(currentWorldPos.x + 0.0001f), Mathf.RoundToInt(currentWorldPos.y), Mathf.FloorToInt(currentWorldPos.z + 0.0001f));
            return currentWorldPos;
        }

        public void setStartPosition(Vector3 worldPosition)
        {
            startWorldPos = worldPosition;
        }

        public Vector3 getStartWorldPos()
        {
            return startWorldPos;
        }

        public Vector3 getLastDrawWorldPos()
        {
            return lastDrawCurrentWorldPos;
        }

        /// How this function works:
        ///     * Get the direction of the mouse from the start position
        ///       ** if that mouse pos is above the current tile selected, include it
        ///     * Get the difference in magnitude between the two positions.
        ///     * Check if the position of the mouse is further or higher than the starting position
        ///     * Iterate from 0 to that value to add a block in that direction
        ///     * Check if the tile should be a slope (i.e. going from a -1 height lower land patch)
        /// 
        /// Invariants:
        ///     * The path always remains contiguous.
        ///     * We drag left/right/up/down along the axis of the start position
        public void draw(Vector3 endPosition, TileDrawer tileDrawer)
        {
            // Draws the line from startWorldPos to endPosition, calling tileDrawer once for each
            // valid cell along it.
            drawnBlocks.Clear();

            // start position
            var startPatch = gameController.park.getTerrain(Mathf.FloorToInt(startWorldPos.x), Mathf.FloorToInt(startWorldPos.z));
            // When the start lies below the terrain's lowest corner, or the height key is held,
            // terrain is ignored and every tile is flat at the start height.
            bool unbuildable = startWorldPos.y < startPatch.getLowestHeight() || InputManager.getKey("BuildingChangeHeight");

            Vector3 dir = endPosition - startWorldPos;
            dir.y = 0;
            // Keeps only the dominant axis, and ties go to z. Example: start (2,0,2), end (7,0,4)
            // gives dir (5,0,0) and a length of 6; equal start and end give a zero direction and a
            // length of 1.
            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
            {
                dir.z = 0;
            }
            else
            {
                dir.x = 0;
            }

            var direction = dir.normalized;
            int length = Mathf.RoundToInt(dir.magnitude) + 1;
            
            var currentPosition = startWorldPos;
            
            int i = 0;
            
            for (; i < length; i++)
            {
                if (i > 0)
                {
                    currentPosition += direction;
                }

                // Rounding re-snaps the position to whole cells after the normalized step is
                // added.
                currentPosition.x = Mathf.RoundToInt(currentPosition.x);
                currentPosition.z = Mathf.RoundToInt(currentPosition.z);

                if (!gameController.park.isValidBuildPosition(currentPosition))
                {
                    // Invalid cells are skipped but still use up an index, so i can have gaps.
                    continue;
                }

                var slopeDirection = Vector3.zero;
                LandPatch field = null;
                if (!unbuildable)
                {
                    field = gameController.park.getTerrain(Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(currentPosition.z));
                    slopeDirection = field.getSlopeDirection();
                    var lowest = field.getLowestHeight();
                    var highest = field.getHighestHeight();

                    // In a multi-cell line the terrain slope is kept only in two cases: the cell
                    // is at the patch top, one above its lowest corner, with the slope along the
                    // drag; or the cell is at the patch bottom, one below its highest corner, with
                    // the slope against the drag. Otherwise the tile is flat.
                    if (length > 1)
                    {
                        if (!(highest == currentPosition.y && lowest == currentPosition.y - 1 && Vector3.Dot(slopeDirection, direction) > 0) && !(highest == currentPosition.y + 1 && lowest == currentPosition.y && Vector3.Dot(slopeDirection, direction) < 0))
                        {
                            slopeDirection = Vector3.zero;
                        }
                    }

                    // the last one always faces outwards
                    if ((length == 1 && slopeDirection != Vector3.zero || Vector3.Dot(slopeDirection, direction) < 0))
                    {
                        if (highest == currentPosition.y + 1)
                        {
                            currentPosition.y++;
                            field = null;
                        }
                    }

                    // Tiles never go below the start height, e.g. a cell computed at y 2 for a
                    // start at y 3 becomes a flat tile at y 3.
                    if (currentPosition.y <= startWorldPos.y)
                    {
                        currentPosition.y = startWorldPos.y;
                        slopeDirection = Vector3.zero;
                    }
                }

                var path = tileDrawer(currentPosition, slopeDirection, i, length);
                if (path != null)
                {
                    drawnBlocks.Add(path);
                }

                // After a slope that follows the drag direction, the running height drops one
                // unit, so the following cells continue from the lower level.
                if (!unbuildable && field != null && length > 1 && Vector3.Dot(slopeDirection, direction) > 0)
                {
                    if (field.getLowestHeight() == currentPosition.y - 1)
                    {
                        currentPosition.y--;
                    }
                }

                lastDrawCurrentWorldPos = currentPosition;
            }
        }
    }
}
