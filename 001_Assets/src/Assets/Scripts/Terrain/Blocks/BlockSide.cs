using System;

// Groups of BlockNeighbour.sideBit values. Seen from above (z pointing up on the map) the diagonal
// neighbours form the row above the block (front left/right, bits 4 and 5) and the row below it
// (back left/right, bits 6 and 7); only the four straight neighbours can be connected to.
[Flags]
public enum BlockSide
{
    UP = (1 << 4) | (1 << 5),
    DOWN = (1 << 6) | (1 << 7)
}
