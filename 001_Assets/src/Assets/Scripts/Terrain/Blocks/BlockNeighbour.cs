/*
 * Pairs a neighbouring block with where it lies relative to a reference cell, as a side number (0
 * to 3 orthogonal, -1 otherwise) and one bit for side bitmasks.
 */
using UnityEngine;

public class BlockNeighbour
{
    public Block block;
    public int side = -1;
    /// <summary>
    /// Bits 0 to 3 match sides 0 to 3 and bits 4 to 7 the diagonals; stays 0 if calculateSide sets
    /// nothing.
    /// </summary>
    public int sideBit;

    public BlockNeighbour()
    {
    }

    // Takes int positions of the blocks to determine the side
    public void calculateSide(Vector3 relativeTo)
    {
        // Example: relativeTo (3.5, 2, 7.5) becomes (3, 2, 7); a neighbour at (3, 2, 6) has lower
        // z, giving side 0 and bit 1. Height is not compared, and a neighbour with equal x and z
        // keeps side -1 and bit 0.
        Vector3 diff = new Vector3(Mathf.FloorToInt(relativeTo.x), Mathf.RoundToInt(relativeTo.y), Mathf.FloorToInt(relativeTo.z));
        if (diff.z > block.intPosition.z) // Front
        {
            if (diff.x < block.intPosition.x) // Left
            {
                side = -1;
                sideBit = 1 << 5;
            }
            else if (diff.x > block.intPosition.x) // Right
            {
                side = -1;
                sideBit = 1 << 4;
            }
            else
            {
                side = 0;
                sideBit = 1 << 0;
            }
        }
        else if (diff.z < block.intPosition.z) // Back
        {
            if (diff.x < block.intPosition.x) // Left
            {
                side = -1;
                sideBit = 1 << 7;
            }
            else if (diff.x > block.intPosition.x) // Right
            {
                side = -1;
                sideBit = 1 << 6;
            }
            else
            {
                side = 2;
                sideBit = 1 << 2;
            }
        }
        else if (diff.x < block.intPosition.x) // Left
        {
            side = 1;
            sideBit = 1 << 1;
        }
        else if (diff.x > block.intPosition.x) // Right
        {
            side = 3;
            sideBit = 1 << 3;
        }
    }
}
