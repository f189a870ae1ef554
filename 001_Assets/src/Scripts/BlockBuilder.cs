/*
 * Places single grid blocks. The cursor position is snapped to a free cell centre, which is the
 * free cell beside a block when the cursor is over one. The block is priced with the land's
 * extra-cost multiplier, and its walkable flag picks the indicator prefab. The ghost is turned to
 * face the nearest path it can connect to. The ghost is flagged dontRegisterBlock, and each built
 * block is rendered at once, before the base spawn animation starts.
 */
using System;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public class BlockBuilder : Builder
{

    public GameObject buildIndicatorGO;
    public GameObject buildIndicator4WayGO;
    public GameObject buildIndicatorNoBuildGO;

    /// <summary>
    /// The ghost is only a preview, so it gets the same dontRegisterBlock flag that
    /// BlueprintBuilder sets on its preview blocks.
    /// </summary>
    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        var block = buildableObjectInstance as Block;
        block.dontRegisterBlock = true;
    }

    public override float calculateBuildingCosts(BuildableObject builtObject)
    {
        float price = base.calculateBuildingCosts(builtObject);
        LandPatch landPatch = gameController.park.getTerrain(builtObject.transform.position);
        // With no land patch at the position, the base price is returned unchanged. Otherwise it
        // is scaled, e.g. a base of 50 with a multiplier of 1.5 gives 75.
        if (landPatch != null)
        {
            price *= landPatch.calculateExtraBuildingCostsMultiplier(builtObject.transform.position);
        }
        return price;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        Block existingBlock = gameController.park.blockData.getBlock(position);
        //we are currently hovering an existing block. next use the closest direction not occupied by a block
        if (existingBlock != null)
        {
            List<Vector3> postitionsByDirection = new List<Vector3>();
            var left = existingBlock.centerPosition + Vector3.left;
            var right = existingBlock.centerPosition + Vector3.right;
            var back = existingBlock.centerPosition + Vector3.back;
            var front = existingBlock.centerPosition + Vector3.forward;
            postitionsByDirection.Add(left);
            postitionsByDirection.Add(right);
            postitionsByDirection.Add(back);
            postitionsByDirection.Add(front);

            // Candidates are tried nearest-first to the cursor point, so hovering near a block's
            // right face picks the cell to its right if that cell is free. If all four neighbours
            // are occupied, the position stays inside the hovered block.
            postitionsByDirection.Sort((x, y) => Vector3.Distance(x, position).CompareTo(Vector3.Distance(y, position)));

            foreach (Vector3 option in postitionsByDirection)
            {
                if (gameController.park.blockData.getBlock(option) == null)
                {
                    position = option;
                    break;
                }
            }
        }

        position = gameController.park.clampToValidPosition(position);

        // The 0.0001 nudge stops a value just under a whole number from flooring to the cell
        // below: 7.99999 becomes 8 and then 8.5, and x = 3.2 gives the cell centre 3.5. Height is
        // snapped separately by getRoundedHeight.
        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        // Each call yields exactly one block, facing the builder's current forward and initialized
        // before it is yielded.
        Block block = Instantiate(builtObjectGO) as Block;
        block.transform.position = position;
        block.transform.forward = forward;
        block.Initialize();
        yield return block;
    }

    protected override void instantiateBuildIndicator()
    {
        GameObject go = buildIndicatorGO;

        Block block = builtObjectGO as Block;
        // Walkable blocks use the four-way indicator when one is assigned; every other case falls
        // back to buildIndicatorGO.
        if (block.walkableFlag == Block.WalkableFlagType.WALKABLE && buildIndicator4WayGO != null)
        {
            go = buildIndicator4WayGO;
        }

        buildIndicator = Instantiate(go);
        buildIndicator.transform.parent = transform;

        // The grid cell projector is a child placed one unit above the indicator's origin, so it
        // follows the indicator.
        GameObject gridCell = Instantiate(AssetManager.Instance.gridCellProjectorGO);
        gridCell.transform.parent = buildIndicator.transform;
        gridCell.transform.localPosition = new Vector3(0, 1, 0);
    }

    protected override void instantiateNoBuildIndicator()
    {
        buildIndicator = Instantiate(buildIndicatorNoBuildGO);
        buildIndicator.transform.parent = transform;
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        Block block = builtObject as Block;
        // The block is flagged dontRenderOnStart and rendered here, so it has its mesh before the
        // base spawn animation begins.
        block.dontRenderOnStart = true;
        block.render();
        base.startAnimateSpawn(builtObject);
    }

    protected override void onNewGhostTargetPosition(Vector3 landscapePosition)
    {
        base.onNewGhostTargetPosition(landscapePosition);
    }

    protected override Vector3 getAutoRotation()
    {
        Block block = ghost.GetComponentInChildren<Block>();
        Vector3 pos = Vector3.zero;
        Block bestBlock = null;
        Vector3 oldPosition = ghost.transform.position;

        // The ghost is moved to ghostPos for the neighbour search and put back at its old position
        // afterwards.
        ghost.transform.position = ghostPos;

        foreach(BlockNeighbour neighbour in block.findAdjacent(ghostPos, gameController.park.blockData, true))
        {
            if (neighbour.block is Path)
            {
                Vector3 direction = neighbour.block.centerPosition - ghostPos;

                if (!block.canMoveBetweenThisAnd(neighbour.block, direction))
                    continue;

                if (!block.openConnectionSlotsExistBetweenThisAnd(neighbour.block, direction))
                    continue;

                // Only neighbouring paths that the block can move to, and that still have open
                // connection slots, are considered. Of these, the one closest to the mouse wins,
                // and a tie keeps the first one found because only a strictly smaller distance
                // replaces it. The result is the offset to that path's centre, or Vector3.zero
                // when no path qualifies.
                if (bestBlock != null && (neighbour.block.centerPosition - currentMouseWorldPosition).sqrMagnitude >= (bestBlock.centerPosition - currentMouseWorldPosition).sqrMagnitude)
                    continue;

                pos = direction;
                bestBlock = neighbour.block;
            }
        }

        ghost.transform.position = oldPosition;

        return pos;
    }

    protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
    {
        base.spawnDust(builtObjectInstance, position);

        EventManager.Instance.PostEvent(turnSound.name);

        Block block = builtObjectInstance as Block;
        // Each support of the block starts its spawn animation with 0 passed; a block without
        // supports skips this step.
        if (block.supports != null)
        {
            foreach (Support support in block.supports)
            {
                support.animateSpawn(0f);
            }
        }
    }

    protected override void playSpawnSound(BuildableObject builtObject)
    {
        // The object's own spawn sound and the builder's default spawn sound are both posted.
        EventManager.Instance.PostEvent(builtObject.spawnSound.name);
        EventManager.Instance.PostEvent(defaultSpawnSound.name);
    }
    
}
