/*
 * Keeps a park-sized 3D grid of blocks plus a flat list of the same blocks, so a cell can be
 * looked up by coordinates and every stored block can be iterated. Blocks are placed at their
 * intPosition (x and z floored, y rounded), and removal only clears a cell that still holds the
 * given block. findAdjacent reads the grid around a point and wraps each hit in a BlockNeighbour
 * whose side is worked out from that point, which Block uses to build its cached neighbour lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class BlockData
{
    /// <summary>
    /// Indexed [x, y, z]; sized once from the park's xSize, ySize and zSize and not resized here.
    /// </summary>
    private Block[,,] blocks;

    /// <summary>
    /// Blocks currently stored in the grid, in insertion order; kept in step with the array by
    /// addBlock and removeBlockAt.
    /// </summary>
    private List<Block> blockList = new List<Block>();

    public BlockData(Park park)
    {
        blocks = new Block[park.xSize, park.ySize, park.zSize];
    }

    public void addBlock(Block block)
    {
        addBlock(block, block.intPosition.x, block.intPosition.y, block.intPosition.z);
    }

    /// <summary>
    /// No bounds check here, so coordinates outside the grid throw IndexOutOfRangeException. An
    /// occupant already at the cell is killed before being replaced, and the Contains check (a
    /// linear scan) keeps the list free of duplicates when a block is added again.
    /// </summary>
    public void addBlock(Block block, int x, int y, int z)
    {
        if (blocks[x, y, z] != null)
        {
            blocks[x, y, z].Kill();
        }

        blocks[x, y, z] = block;
        if (!blockList.Contains(block))
        {
            blockList.Add(block);
        }
    }

    public void removeBlock(Block block)
    {
        removeBlock(block, block.intPosition.x, block.intPosition.y, block.intPosition.z);
    }

    public void removeBlock(Block block, int x, int y, int z)
    {
        // Only clears the cell when it still holds this exact block, so removing a block whose
        // cell was since taken over does not wipe the newer block; blocks with dontRegisterBlock
        // are never stored, so their mismatch is not logged.
        if (getBlock(x, y, z) == block)
        {
            removeBlockAt(x, y, z);
        }
        else if (!block.dontRegisterBlock)
        {
            Debug.LogWarning("Trying to remove a block from a position it's not registered at! " + x + ":" + y + ":" + z);
        }
    }

    public void removeBlockAt(Vector3 position)
    {
        // Floors x and z but rounds y, the same rule as Block.intPosition, so y = 2.7 maps to
        // layer 3.
        removeBlockAt(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y), Mathf.FloorToInt(position.z));
    }

    public void removeBlockAt(int x, int y, int z)
    {
        // No bounds check, so coordinates outside the grid throw.
        blockList.Remove(blocks[x, y, z]);
        blocks[x, y, z] = null;
    }

    public Block getBlock(Vector3 position, int dx, int dy, int dz)
    {
        // Works on a copy, since Vector3 is a struct: (3.5, 2, 7.5) with dx = 1 looks up cell (4,
        // 2, 7).
        position.x += dx;
        position.y += dy;
        position.z += dz;

        return getBlock(position);
    }

    public Block getBlock(Vector3 position)
    {
        return getBlock(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), Mathf.FloorToInt(position.z));
    }

    public Block getBlockForPerson(Vector3 position)
    {
        // Rounds y where getBlock(Vector3) floors it: y = 1.9 reads layer 2 here but layer 1
        // there.
        return getBlock(Mathf.FloorToInt(position.x), Mathf.RoundToInt(position.y), Mathf.FloorToInt(position.z));
    }

    public Block getBlock(int x, int y, int z)
    {
        // Out-of-range coordinates, negative ones included, give null instead of throwing, so
        // callers can probe past the park edge.
        if (!isValidPosition(x, y, z))
        {
            return null;
        }

        return blocks[x, y, z];
    }

    public ReadOnlyCollection<Block> getAllBlocks()
    {
        // A read-only wrapper over the live list, so it reflects later adds and removals and
        // cannot be enumerated while blocks are added or removed.
        return blockList.AsReadOnly();
    }

    public List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, bool includeDiagonal = true)
    {
        // Checks the orthogonal cells in the order z-1, x+1, z+1, x-1, then the four diagonals;
        // only the same layer is searched and empty cells are skipped, so the list holds 0 to 8
        // entries.
        List<BlockNeighbour> blockNeighbours = new List<BlockNeighbour>(8);

        Block neighbour = getBlock(relativeToPosition, 0, 0, -1);
        if (neighbour != null)
        {
            BlockNeighbour result = new BlockNeighbour();
            result.block = neighbour;
            result.calculateSide(relativeToPosition);
            blockNeighbours.Add(result);
        }
        neighbour = getBlock(relativeToPosition, 1, 0, 0);
        if (neighbour != null)
        {
            BlockNeighbour result = new BlockNeighbour();
            result.block = neighbour;
            result.calculateSide(relativeToPosition);
            blockNeighbours.Add(result);
        }
        neighbour = getBlock(relativeToPosition, 0, 0, 1);
        if (neighbour != null)
        {
            BlockNeighbour result = new BlockNeighbour();
            result.block = neighbour;
            result.calculateSide(relativeToPosition);
            blockNeighbours.Add(result);
        }
        neighbour = getBlock(relativeToPosition, -1, 0, 0);
        if (neighbour != null)
        {
            BlockNeighbour result = new BlockNeighbour();
            result.block = neighbour;
            result.calculateSide(relativeToPosition);
            blockNeighbours.Add(result);
        }

        if (includeDiagonal)
        {
            neighbour = getBlock(relativeToPosition, 1, 0, 1);
            if (neighbour != null)
            {
                BlockNeighbour result = new BlockNeighbour();
                result.block = neighbour;
                result.calculateSide(relativeToPosition);
                blockNeighbours.Add(result); 
            }
            neighbour = getBlock(relativeToPosition, 1, 0, -1);
            if (neighbour != null)
            {
                BlockNeighbour result = new BlockNeighbour();
                result.block = neighbour;
                result.calculateSide(relativeToPosition);
                blockNeighbours.Add(result);
            }
            neighbour = getBlock(relativeToPosition, -1, 0, 1);
            if (neighbour != null)
            {
                BlockNeighbour result = new BlockNeighbour();
                result.block = neighbour;
                result.calculateSide(relativeToPosition);
                blockNeighbours.Add(result);
            }
            neighbour = getBlock(relativeToPosition, -1, 0, -1);
            if (neighbour != null)
            {
                BlockNeighbour result = new BlockNeighbour();
                result.block = neighbour;
                result.calculateSide(relativeToPosition);
                blockNeighbours.Add(result);
            }
        }

        return blockNeighbours;
    }

    public bool isValidPosition(int x, int y, int z)
    {
        return x >= 0 && x < blocks.GetLength(0) && y >= 0 && y < blocks.GetLength(1) && z >= 0 && z < blocks.GetLength(2);
    }
}
