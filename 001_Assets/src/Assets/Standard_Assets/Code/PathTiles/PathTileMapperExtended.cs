/*
 * Extends the tile mapper so diagonal neighbors count. It keeps the sixteen side-only tiles and
 * adds filled variants for indices with diagonal bits set, most groups in four rotations. Its
 * getTileFor keeps all eight bits instead of masking the diagonals away, so the full neighbor
 * index goes straight to the lookup.
 */
using UnityEngine;

[CreateAssetMenu]
public class PathTileMapperExtended : PathTileMapper
{
    public GameObject tileFilledGO;
    public GameObject tileFilledDoubleInnerCornerGO;
    public GameObject tileFilledEdgeGO;
    public GameObject tileFilledInnerCornerGO;
    public GameObject tileFilledOuterCornerGO;
    public GameObject tileFilledTo1WayGO;
    public GameObject tileFilledTo2WayGO;
    public GameObject tileFilledTo1WayEdgeGO;
    public GameObject tileFilledTo1WayEdgeFlippedGO;

    public override void loadMappings()
    {
        // The base sixteen run first; every index added below has at least one diagonal bit, so
        // none collides with them in Dictionary.Add.
        base.loadMappings();
        
        addTileMapping(0b11111111, tileFilledGO, Vector3.forward); // complete filled

        // Double inner corners
        addTileMapping(0b10011111, tileFilledDoubleInnerCornerGO, Vector3.forward);
        addTileMapping(0b01101111, tileFilledDoubleInnerCornerGO, Vector3.right); 

        // Edge tiles
        addTileMapping(0b11001110, tileFilledEdgeGO, Vector3.forward);
        addTileMapping(0b10100111, tileFilledEdgeGO, Vector3.right);
        addTileMapping(0b00111011, tileFilledEdgeGO, Vector3.back);
        addTileMapping(0b01011101, tileFilledEdgeGO, Vector3.left);

        // Inner corners
        addTileMapping(0b01111111, tileFilledInnerCornerGO, Vector3.forward);
        addTileMapping(0b11011111, tileFilledInnerCornerGO, Vector3.right);
        addTileMapping(0b11101111, tileFilledInnerCornerGO, Vector3.back);
        addTileMapping(0b10111111, tileFilledInnerCornerGO, Vector3.left); 

        // Outer corners
        addTileMapping(0b10000110, tileFilledOuterCornerGO, Vector3.forward);
        addTileMapping(0b00100011, tileFilledOuterCornerGO, Vector3.right);
        addTileMapping(0b00011001, tileFilledOuterCornerGO, Vector3.back);
        addTileMapping(0b01001100, tileFilledOuterCornerGO, Vector3.left);

        // 1-way tiles
        addTileMapping(0b00111111, tileFilledTo1WayGO, Vector3.forward);
        addTileMapping(0b01011111, tileFilledTo1WayGO, Vector3.right);
        addTileMapping(0b11001111, tileFilledTo1WayGO, Vector3.back);
        addTileMapping(0b10101111, tileFilledTo1WayGO, Vector3.left);

        // 2-way tiles
        addTileMapping(0b00101111, tileFilledTo2WayGO, Vector3.forward);
        addTileMapping(0b00011111, tileFilledTo2WayGO, Vector3.right);
        addTileMapping(0b01001111, tileFilledTo2WayGO, Vector3.back);
        addTileMapping(0b10001111, tileFilledTo2WayGO, Vector3.left);

        // side edges
        addTileMapping(0b01001110, tileFilledTo1WayEdgeGO, Vector3.forward);
        addTileMapping(0b10000111, tileFilledTo1WayEdgeGO, Vector3.right);
        addTileMapping(0b00101011, tileFilledTo1WayEdgeGO, Vector3.back);
        addTileMapping(0b00011101, tileFilledTo1WayEdgeGO, Vector3.left);
        
        // flipped 1-way edges
        addTileMapping(0b10001110, tileFilledTo1WayEdgeFlippedGO, Vector3.forward);
        addTileMapping(0b00100111, tileFilledTo1WayEdgeFlippedGO, Vector3.right);
        addTileMapping(0b00011011, tileFilledTo1WayEdgeFlippedGO, Vector3.back);
        addTileMapping(0b01001101, tileFilledTo1WayEdgeFlippedGO, Vector3.left);
    }

    private void addTile(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight, GameObject go, Vector3 forward)
    {
        var index = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);
        addTileMapping(index, go, forward);
    }

    public override GameObject getTileFor(int tileIndex)
    {
        // The mask is 0xFF, so only bits above the eighth are dropped. A combination with no
        // entry, such as bottom, right and bottom-left only (0b00010011), goes through the base
        // fallback to the 4-way tile, not to the side-only tile.
        return getTileInstance(tileIndex & (DIAGONALS | BOTTOM | RIGHT | UP | LEFT));
    }
}
