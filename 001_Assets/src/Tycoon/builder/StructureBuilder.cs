/*
 * Places structures on the edge midpoints of grid tiles. The cursor's tile is centered, and four
 * candidate points lie half a unit toward back, right, forward and left. The nearest candidate
 * becomes the build position. The structure's facing comes from the entry with the same index in
 * `attachmentForwards`. Build indicators and the spawn animation are left empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class StructureBuilder : Builder
{
    protected override void OnEnable()
    {
        base.OnEnable();
        this.onlyBuildOne = false;
        this.acceleration = 0.6f;
        this.drag = 0.2f;
    }

    private int getClosestAttachmentPointIndex(Vector3 position)
    {
        int result = 0;
        float closestDistance = float.MaxValue;
        // Indexes 0–3 follow `attachmentDirections`. Because the test uses strict less-than, a tie
        // keeps the lower index.
        for (int i = 0; i < 4; i++)
        {
            float distance = Vector3.Distance(position, this.getAttachmentPosition(position, i));
            if (distance < closestDistance)
            {
                closestDistance = distance;
                result = i;
            }
        }
        return result;
    }

    private Vector3 getTileCenterPosition(Vector3 position)
    {
        // The x and z coordinates are truncated and moved to the tile's center, and the height is
        // rounded. For example, (3.7, y, 5.2) gives (3.5, h, 5.5).
        return new Vector3((float)((int)position.x) + 0.5f, this.getRoundedHeight(position.y), (float)((int)position.z) + 0.5f);
    }

    private Vector3 getAttachmentPosition(Vector3 position, int index)
    {
        // Index 1 on the tile centered at (3.5, h, 5.5) gives (4.0, h, 5.5), the midpoint of the
        // right edge.
        return this.getTileCenterPosition(position) + StructureBuilder.attachmentDirections[index] * 0.5f;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        return this.getAttachmentPosition(position, this.getClosestAttachmentPointIndex(position));
    }

    protected override float getGhostOffsetY()
    {
        return 0f;
    }

    protected override void instantiateBuildIndicator()
    {
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        Structure structure = Instantiate<BuildableObject>(this.builtObjectGO) as Structure;
        structure.transform.position = position;
        structure.transform.forward = this.forward;
        structure.Initialize();
        yield return structure;
    }

    protected override Vector3 getAutoRotation()
    {
        // The index is computed again from `ghostPos`. An edge point on a whole-number coordinate
        // falls into the next tile: `ghostPos` (4.0, h, 5.5) gives center (4.5, h, 5.5), nearest
        // index 3 and facing `Vector3.right`. An edge at (3.5, h, 5.0) stays in its tile at index
        // 0 and faces `Vector3.forward`.
        return StructureBuilder.attachmentForwards[this.getClosestAttachmentPointIndex(this.ghostPos)];
    }

    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
    }

    /// <summary>
    /// The entries are paired by index with `attachmentDirections`. Each forward is the opposite of
    /// its edge direction, so it points from the edge toward that tile's center.
    /// </summary>
    protected static Vector3[] attachmentForwards = new Vector3[]
    {
        Vector3.forward,
        Vector3.left,
        Vector3.back,
        Vector3.right
    };

    private const float attachmentOffset = 0.5f;

    protected static Vector3[] attachmentDirections = new Vector3[]
    {
        Vector3.back,
        Vector3.right,
        Vector3.forward,
        Vector3.left
    };
}
