/*
 * Walls keeps a grid of wall lists, one per tile, sized at construction. Adding or removing a wall
 * queues onNearbyWallChanged for every wall in the surrounding 3x3 tiles. Queries return a tile's
 * walls, the walls in the 3x3 neighbourhood, or the walls that block one side of a tile, which
 * includes the opposite side of the neighbouring tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class Walls
{
    private List<Wall>[,] walls;
    /// <summary>
    /// Side indices 0..3 match these forwards in order, and (side + 2) % 4 gives the opposite side,
    /// for example 1 gives 3.
    /// </summary>
    public static IntVector3[] wallSideForwards = new IntVector3[]
    {
        IntVector3.forward,
        IntVector3.left,
        IntVector3.back,
        IntVector3.right
    };

    public Walls(int xSize, int zSize)
    {
        this.walls = new List<Wall>[xSize, zSize];
        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                this.walls[x, z] = new List<Wall>();
            }
        }
    }

    public void add(Wall wall)
    {
        int x = wall.getTileX();
        int z = wall.getTileZ();
        // A wall whose tile lies outside the park is not stored and triggers no notification.
        if (GameController.Instance.park.isValidPosition(x, 0, z))
        {
            this.walls[x, z].Add(wall);
            notifyNearbyWalls(x, z);
        }
    }

    public void remove(Wall wall)
    {
        int x = wall.getTileX();
        int z = wall.getTileZ();
        // Neighbours are only notified when the wall was actually in the list.
        if (GameController.Instance.park.isValidPosition(x, 0, z) && this.walls[x, z].Remove(wall))
        {
            notifyNearbyWalls(x, z);
        }
    }

    public List<Wall> getWalls(int x, int z)
    {
        // Tiles outside the park return null instead of a list.
        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            return null;
        }

        return walls[x, z];
    }

    public IEnumerable<Wall> getWallsForSide(int x, int z, int side)
    {
        // This first lookup is not null-checked, so x and z must be a valid tile.
        List<Wall> sideWalls = getWalls(x, z);
        for (int i = 0; i < sideWalls.Count; i++)
        {
            Wall wall = sideWalls[i];
            if (wall.isSideBlocked(side))
            {
                yield return wall;
            }
        }

        int oppositeWallSide = (side + 2) % 4;
        // The neighbour is found by subtracting the side's forward from the tile, and its walls
        // are tested against the opposite side index.
        sideWalls = getWalls(x - wallSideForwards[side].x, z - wallSideForwards[side].z);
        if (sideWalls != null)
        {
            for (int i = 0; i < sideWalls.Count; i++)
            {
                Wall wall = sideWalls[i];
                if (wall.isSideBlocked(oppositeWallSide))
                {
                    yield return wall;
                }
            }
        }
    }

    public List<Wall> getNearbyWalls(int x, int z)
    {
        List<Wall> nearbyWalls = new List<Wall>();
        // The nine tiles include the centre one; tiles outside the park are skipped.
        for (int i = x - 1; i <= x + 1; i++)
        {
            for (int j = z - 1; j <= z + 1; j++)
            {
                List<Wall> wallsOnTile = getWalls(i, j);
                if (wallsOnTile != null)
                {
                    nearbyWalls.AddRange(wallsOnTile);
                }
            }
        }
        return nearbyWalls;
    }

    private void notifyNearbyWalls(int x, int z)
    {
        for (int dx = x - 1; dx <= x + 1; dx++)
        {
            for (int dz = z - 1; dz <= z + 1; dz++)
            {
                notifyWalls(dx, dz);
            }
        }
    }

    private void notifyWalls(int x, int z)
    {
        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            return;
        }

        foreach (Wall wall in this.walls[x, z])
        {
            // The callback is queued through DelayedExecution instead of being called here, so
            // each wall reacts later, not during the add or remove.
            DelayedExecution.add(wall.gameObject, wall.onNearbyWallChanged);
        }
    }
}
