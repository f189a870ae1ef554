using System;

// The four sides of a tile as bits of Block.getTileMappingBitmask(); bit i belongs to side i
// (the side numbering of path attachments, handrails and fences).
[Flags]
public enum Direction
{
    POS_X = 1 << 0,
    POS_Z = 1 << 1,
    NEG_X = 1 << 2,
    NEG_Z = 1 << 3
}
