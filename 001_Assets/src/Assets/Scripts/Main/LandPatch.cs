/*
 * Represents one square tile of a terrain grid: four corner heights plus water level, terrain type
 * and ownership, stored with protobuf tags. Geometry is derived lazily from the heights and
 * cached: corner points, a two-triangle surface, centre and lowest and highest heights. Setting
 * HeightDirty or FencesDirty clears those caches and raises flags on the park so the owner
 * rebuilds meshes and fences. Height edits spread to other corners of the tile and, when
 * smoothing, to neighbouring tiles. Water level, underground mode and neighbours' water decide
 * which side and ground decorators are shown. x, z and h must be set before the geometry is read,
 * and Initialize must run before water changes, because renderWater uses landChunk.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using ProtoBuf;

[ProtoContract]
public class LandPatch
{
    //constants

    public const int maxTerrainHeight = 16;
    /// <summary>
    /// Largest height difference allowed between two corners that share an edge before
    /// recursiveChangeHeight moves the other corner too.
    /// </summary>
    public const float TERRAIN_STEP_HEIGHT = 1f;

	[ProtoMember(1)]
	public float[] h; //height of each corner
    [ProtoMember(2)]
    public bool OBSOLETE__owned;

    /// <summary>
    /// Grid coordinates of the tile's minimum corner. BaseCornerPoints, BaseCenterPosition and the
    /// adjacency cache are computed from them on first use and never recomputed, so set these
    /// first.
    /// </summary>
    public int x, z;

    /// <summary>
    /// Rate of change of the water level. flowWater adds to it each step and damps it.
    /// </summary>
    private float waterVelocity;

    private bool hasGroundDecorators; //the base terrain decorators like pebbles, flowers, grass, that differ per terrain type.

    /// <summary>
    /// Water level from the previous simulation step. Neighbours read it in flowWater, so every
    /// patch's snapshot must be taken before any patch flows.
    /// </summary>
    public float previousWaterHeight = -1;

    [ProtoMember(3)]
    private float __waterHeight = -1f;

    private List<Fence> fences = new List<Fence>();

    public LandPatch()
    {
        // Field initializers have already made __heightDirty true, so these setters skip
        // removeGroundDecorators. They still go through gameController, which needs a scene object
        // tagged "GameController" when a patch is constructed.
        HeightDirty = true;
        FencesDirty = true;
    }

    public LandChunk landChunk { get; private set; }

    public float WaterHeight
    {
        get { return __waterHeight; }
        // Goes through renderWater so that decorator visibility and water chunk membership follow
        // the new level. Assigning __waterHeight directly, as flowWater and deserialization do,
        // skips that.
        set
        {
            __waterHeight = value;
            renderWater();
        }
    }

    private bool __previousHasWater;
    
    public bool HeightDirty
    {
        get { return __heightDirty; }
        // Decorators are removed only on a clean-to-dirty change, so marking an already dirty
        // patch again does no extra work.
        set
        {
            if (!__heightDirty && value)
            {
                removeGroundDecorators();
            }

            __heightDirty = value;

            if (__heightDirty)
            {
                // Clearing the caches forces the next read of CenterPosition, CornerPoints,
                // Triangles and the lowest and highest heights to recompute from h. The base
                // corner and base centre caches stay, because they depend only on x and z.
                __centerPosition = Vector3.zero;
                __cornerPointsDirty = true;
                __trianglesDirty = true;
                __lowestHeight = -1;
                __highestHeight = -1;

                // Only owned tiles carry fences, and a fence's position comes from the corner
                // heights through getSideCenterPosition.
                if (Ownership == OwnershipState.OWNED)
                {
                    FencesDirty = true;
                }
                
                gameController.park.hasDirtyHeights = true;
            }
        }
    }

    private Vector3 __baseCenterPosition = new Vector3();
    private Vector3 __centerPosition = new Vector3();

    public bool FencesDirty
    {
        get { return __fencesDirty; }
        set { __fencesDirty = value;
            if (__fencesDirty)
            {
                gameController.park.hasDirtyFences = true;
            }
        }
    }

    private bool __heightDirty = true;
    private bool __fencesDirty = true;

    private Vector3[] __baseCornerPoints;
    /// <summary>
    /// Flat (y = 0) corners of the unit square, in the same order as h. They are cached permanently
    /// because x and z are not expected to change.
    /// </summary>
    public Vector3[] BaseCornerPoints
    {
        get
        {
            if (__baseCornerPoints == null)
            {
                __baseCornerPoints = new Vector3[] { new Vector3(x, 0, z), new Vector3(x + 1, 0, z), new Vector3(x + 1, 0, z + 1), new Vector3(x, 0, z + 1) };
            }

            return __baseCornerPoints;
        }
    }

    private Vector3[] __cornerPoints = new Vector3[4];
    /// <summary>
    /// Base corners raised by h. They are recomputed only while __cornerPointsDirty is set, and the
    /// same array is returned each time, so callers should not keep it across height edits.
    /// </summary>
    public Vector3[] CornerPoints
    {
        get
        {
            if (__cornerPointsDirty)
            {
                __cornerPoints[0] = BaseCornerPoints[0] + Vector3.up * h[0];
                __cornerPoints[1] = BaseCornerPoints[1] + Vector3.up * h[1];
                __cornerPoints[2] = BaseCornerPoints[2] + Vector3.up * h[2];
                __cornerPoints[3] = BaseCornerPoints[3] + Vector3.up * h[3];

                __cornerPointsDirty = false;
            }

            return __cornerPoints;
        }
    }

    private bool __cornerPointsDirty = true;

    private int __lowestHeight = -1;
    private int __highestHeight = -1;

    /// <summary>
    /// One half of the tile surface, used for point height, normal and containment queries. Vertex
    /// order decides the normal's direction (see recalculateNormal).
    /// </summary>
    public struct Triangle
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public Vector3 normal;

        // vertices should be in clockwise order for this method to return true
        // Works in 2D (X,Z) only; ignores Y
        // Will return the same result as a point on the border (0, 1, or 2)
        public bool containsPoint(Vector3 p)
        {
            // s and t are barycentric weights scaled by twice the signed area. Multiplying by the
            // area's sign makes the test work for either winding. The strict inequalities reject
            // points that lie exactly on an edge.
            float denominator = 0.5f * (-vertices[1].z * vertices[2].x + vertices[0].z * (-vertices[1].x + vertices[2].x) + vertices[0].x * (vertices[1].z - vertices[2].z) + vertices[1].x * vertices[2].z);
            int negative = denominator < 0 ? -1 : 1;
            float s = ((vertices[0].z * vertices[2].x - vertices[0].x * vertices[2].z + (vertices[2].z - vertices[0].z) * p.x + (vertices[0].x - vertices[2].x) * p.z) * negative);
            float t = ((vertices[0].x * vertices[1].z - vertices[0].z * vertices[1].x + (vertices[0].z - vertices[1].z) * p.x + (vertices[1].x - vertices[0].x) * p.z) * negative);

            return s > 0 && t > 0 && (s + t) < 2 * denominator * negative;
        }

        /// <summary>
        /// Interpolates the y of the triangle's plane at p's x and z. It also works outside the
        /// triangle, where it extrapolates. det is non-zero because the tile's triangles never
        /// collapse in x and z.
        /// </summary>
        public float getY(Vector3 p)
        {
            // Solution from https://en.wikipedia.org/wiki/Barycentric_coordinate_system#Interpolation_on_a_triangle_using_Cartesian_coordinates
            float det = (vertices[1].z - vertices[2].z) * (vertices[0].x - vertices[2].x) + (vertices[2].x - vertices[1].x) * (vertices[0].z - vertices[2].z);
            float l1 = ((vertices[1].z - vertices[2].z) * (p.x - vertices[2].x) + (vertices[2].x - vertices[1].x) * (p.z - vertices[2].z)) / det;
            float l2 = ((vertices[2].z - vertices[0].z) * (p.x - vertices[2].x) + (vertices[0].x - vertices[2].x) * (p.z - vertices[2].z)) / det;
            float l3 = 1f - l2 - l1;

            return l1 * vertices[0].y + l2 * vertices[1].y + l3 * vertices[2].y;
        }

        // Must be called when triangle's Y has changed, to update its normal
        public void recalculateNormal()
        {
            // Following https://en.wikipedia.org/wiki/Cross_product#Computing_the_cross_product
            normal = Vector3.Cross(vertices[0] - vertices[1], vertices[2] - vertices[1]).normalized;
        }

        // Adapted from http://answers.unity3d.com/questions/1103983/find-closest-point-on-two-dimensional-triangle.html
        // The result is not exacltly equal to the distance to the triangle at that point,
        // but is good enough to make an ordering that doesnt misplace any of the two triangles
        public float distance2DToPointSqr(Vector3 point)
        {
            // Convert points into local 2D space
            Vector2 a = new Vector2(vertices[0].x, vertices[0].z);
            Vector2 b = new Vector2(vertices[1].x, vertices[1].z);
            Vector2 c = new Vector2(vertices[2].x, vertices[2].z);
            Vector2 p = new Vector2(point.x, point.z);

            // Get local vectors
            Vector2 v0 = b - a;
            Vector2 v1 = c - a;
            Vector2 v2 = p - a;

            // Get dot products
            float inverseDot = 1 / (v0.x * v1.y - v1.x * v0.y);
            // Barycentric weights are clamped to 0..1 separately. For a point inside the triangle
            // they are already in range, c2D equals p, and the result is 0.
            float u = Mathf.Clamp01((v2.x * v1.y - v1.x * v2.y) * inverseDot);
            float v = Mathf.Clamp01((v0.x * v2.y - v2.x * v0.y) * inverseDot);
            float w = Mathf.Clamp01(1 - u - v);

            // Closest point on 2D triangle
            Vector2 c2D = w * a + u * b + v * c;

            // Finds distance between two 3D position vectors
            return (c2D - p).sqrMagnitude;
        }
    }

    private Triangle[] __triangles = new Triangle[2];
    private bool __trianglesDirty = true;
    /// <summary>
    /// Splits the square along one diagonal so that the fold follows the slope. Heights are
    /// truncated to int in the foreach and in getLowestHeight.
    /// </summary>
    public Triangle[] Triangles
    {
        get
        {
            if (__trianglesDirty)
            {
                // For example, h = {0,1,0,1} has lowest 0 and two upper corners with h0 below both
                // neighbours, so every test on the next condition fails and the 0–2 diagonal is
                // used. Flat tiles, single raised corners and h = {1,0,1,0} use the 1–3 diagonal.
                int minHeight = getLowestHeight();
                
                int upperPointsCount = 0;
                foreach (int intH in h)
                {
                    if (intH > minHeight)
                    {
                        upperPointsCount++;
                    }
                }

                __triangles[0].vertices = new Vector3[3];
                __triangles[1].vertices = new Vector3[3];
                __triangles[0].uv = new Vector2[3];
                __triangles[1].uv = new Vector2[3];

                // True for the 1–3 diagonal (corners 0,3,1 and 1,3,2). The else branch uses the
                // 0–2 diagonal (corners 0,2,1 and 0,3,2).
                if ((h[0] == h[1] && h[0] == h[3]) || (h[0] != h[1] && h[0] != h[3] && upperPointsCount != 2) || (upperPointsCount == 2 && h[0] > h[1] && h[0] > h[3]))
                {
                    __triangles[0].vertices[0] = CornerPoints[0];
                    __triangles[0].vertices[1] = CornerPoints[3];
                    __triangles[0].vertices[2] = CornerPoints[1];

                    __triangles[1].vertices[0] = CornerPoints[1];
                    __triangles[1].vertices[1] = CornerPoints[3];
                    __triangles[1].vertices[2] = CornerPoints[2];

                    __triangles[0].uv[0] = new Vector2(0, 0);
                    __triangles[0].uv[1] = new Vector2(0, 1);
                    __triangles[0].uv[2] = new Vector2(1, 0);

                    __triangles[1].uv[0] = new Vector2(1, 0);
                    __triangles[1].uv[1] = new Vector2(0, 1);
                    __triangles[1].uv[2] = new Vector2(1, 1);
                }
                else
                {
                    __triangles[0].vertices[0] = CornerPoints[0];
                    __triangles[0].vertices[1] = CornerPoints[2];
                    __triangles[0].vertices[2] = CornerPoints[1];

                    __triangles[1].vertices[0] = CornerPoints[0];
                    __triangles[1].vertices[1] = CornerPoints[3];
                    __triangles[1].vertices[2] = CornerPoints[2];

                    __triangles[0].uv[0] = new Vector2(0, 0);
                    __triangles[0].uv[1] = new Vector2(1, 1);
                    __triangles[0].uv[2] = new Vector2(1, 0);

                    __triangles[1].uv[0] = new Vector2(0, 0);
                    __triangles[1].uv[1] = new Vector2(0, 1);
                    __triangles[1].uv[2] = new Vector2(1, 1);
                }

                // The windings here make the normal point down. On a flat tile the cross product
                // of (0,0,-1) and (1,0,-1) is (0,-1,0), which is why spawnGroundDecorators negates
                // getNormal.
                __triangles[0].recalculateNormal();
                __triangles[1].recalculateNormal();

                __trianglesDirty = false;
            }

            return __triangles;
        }
    }

    [ProtoMember(4)]
    private int __terrainType;

    [ProtoMember(5)]
    private OwnershipState __ownership;
    public OwnershipState Ownership
    {
        get
        {
            return __ownership;
        }
        // Fences run along borders between owned and unowned tiles, so a change here also affects
        // the fences of each neighbour facing this tile.
        set
        {
            __ownership = value;

            FencesDirty = true;
            foreach (LandPatchNeighbour neighbour in getAdjacent())
			{
				neighbour.landPatch.FencesDirty = true;
			}
        }
    }

    public enum OwnershipState
    {
        NONE,
        OWNED,
        FOR_SALE
    }
    
    public bool BelongsToPark
    {
        get
        {
            return Ownership == OwnershipState.OWNED;
        }
    }

    public Vector3 CenterPosition
    {
        get
        {
            // Zero is used as a "not computed" marker. The computed x and z end in .5, so a
            // computed value can never equal it. y is the lowest corner height.
            if(__centerPosition == Vector3.zero)
            {
                __centerPosition = new Vector3(x + 0.5f, getLowestHeight(), z + 0.5f);
            }
            return __centerPosition;
        }
    }

    public Vector3 BaseCenterPosition
    {
        get
        {
            if(__baseCenterPosition == Vector3.zero)
            {
                __baseCenterPosition = new Vector3(x + 0.5f, 0, z + 0.5f);
            }
            return __baseCenterPosition;
        }
    }

    private GameController __gameController;
    protected GameController gameController
    {
        get
        {
            if (__gameController == null)
            {
                // Looks up the controller once and caches it. If no object carries the tag, the
                // GetComponent call fails.
                __gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
            }
            return __gameController;
        }
    }

    /// <summary>
    /// Indexed by side number: the direction from the shared edge into this tile. Fences face this
    /// way.
    /// </summary>
    public static Vector3[] attachmentForwards = { Vector3.forward, Vector3.left, Vector3.back, Vector3.right };
    /// <summary>
    /// Indexed by side number: the direction from this tile toward the neighbour on that side, the
    /// opposite of attachmentForwards.
    /// </summary>
    public static Vector3[] attachmentDirections = { Vector3.back, Vector3.right, Vector3.forward, Vector3.left };

    private Zone __zone;

    public Zone Zone
    {
        get { return __zone; }
        // Unregisters from the previous zone before registering with the new one. Assigning the
        // same zone again removes the patch and adds it back.
        set
        {
            if (__zone != null)
            {
                __zone.removeLandPatch(this);
            }

            __zone = value;

            if (__zone != null)
            {
                __zone.addLandPatch(this);
            }
        }
    }

    private LandPatchNeighbour[] __adjacent;

    public int TerrainType
    {
        get
        {
            return __terrainType;
        }

        set
        {
            // Marking the heights dirty makes the terrain rebuild with the new type's materials.
            // As a side effect it also drops the tile's ground decorators.
            __terrainType = value;

            HeightDirty = true;
        }
    }

    public void changeHeight(int cornerIndex, float delta)
    {
        recursiveChangeHeight(cornerIndex, delta);
    }

    //keeps changing other tiles if the corner height difference is larger than 1
	//Has a smoothChangeHeight, which is for making a slope and starting from the ends
	private void recursiveChangeHeight(int cornerIndex, float delta)
    {
        // For example, with all corners at 0 and delta 2 on corner 0, corner 0 becomes 2 and
        // differs from corner 1 by more than 1. The recursion then raises 1, 2 and 3 in turn,
        // lifting the whole tile. With delta 1 it stops after corner 0.
        h[cornerIndex] = Mathf.Clamp(h[cornerIndex] + delta, 0, maxTerrainHeight);

        int adjacentCornerIndex;

        adjacentCornerIndex = makeValidIndex(cornerIndex + 1);

        if(System.Math.Abs(h[cornerIndex] - h[adjacentCornerIndex]) > TERRAIN_STEP_HEIGHT)
        {
            recursiveChangeHeight(adjacentCornerIndex, delta);
        }

        adjacentCornerIndex = makeValidIndex(cornerIndex - 1);

        if (System.Math.Abs(h[cornerIndex] - h[adjacentCornerIndex]) > TERRAIN_STEP_HEIGHT)
        {
            recursiveChangeHeight(adjacentCornerIndex, delta);
        }

        // Neighbours share edges and sides with this tile, so their meshes and side decorators
        // need rebuilding too. This repeats at every recursion level.
        HeightDirty = true;

        foreach (LandPatchNeighbour neighbour in getAdjacent())
		{
			neighbour.landPatch.HeightDirty = true;
		}
    }

    public void smoothChangeHeight(Park landscape, int cornerIndex, float delta)
    {
        recursiveSmoothChangeHeight(landscape, cornerIndex, delta);
    }

    // This has one more responsibility than its name implies:
    // it's also in charge of calling other neighbours to be set correctly
    private void recursiveSmoothChangeHeight(Park landscape, int cornerIndex, float delta)
    {
        // recursiveChangeHeight keeps only this tile consistent. The loop below checks each of the
        // four corners against the two edge-sharing tiles that touch it, because the first step
        // may have moved several corners.
        recursiveChangeHeight(cornerIndex, delta);

        //corner points in local 0-1 space
        Vector3[] cornerPoints = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) };

        int adjacentCornerIndex;

        adjacentCornerIndex = cornerIndex;
        for (int i = 0; i < 4; i++)
        {
            //dir from corner index to next index
            Vector3 dir = cornerPoints[adjacentCornerIndex];

            //going right?
            int rightCornerIndex = makeValidIndex(adjacentCornerIndex + 1);
            Vector3 right = cornerPoints[rightCornerIndex];
            // For corner 0, cornerDir is (-1,0,0), so the "right" tile is x-1. The cross product
            // with up gives (0,0,-1), so the "up" tile is z-1. Each later corner rotates both by a
            // quarter turn.
            Vector3 cornerDir = dir - right;

            //going up?
            Vector3 upDir = Vector3.Cross(cornerDir, Vector3.up).normalized;
            LandPatch checkTerrainUp = landscape.getTerrain(x + Mathf.RoundToInt(upDir.x), z + Mathf.RoundToInt(upDir.z));
            if (checkTerrainUp != null)
            {
                // Corner a of this tile is the same world point as corner a+3 of the tile in the
                // up direction. For corner 0 that is corner 3 of tile (x, z-1), at (x,z).
                int correspondingCornerIndexUp = makeValidIndex(adjacentCornerIndex + 3);
                // Only smoothen if there is a noticeable height difference (0.5f)
                if (((h[adjacentCornerIndex] - checkTerrainUp.h[correspondingCornerIndexUp]) * Mathf.Sign(delta)) > 0.5f)
                {
					// Neighbours move by one unit step in the edit's direction, not by the full
					// delta. They are changed only when this corner is more than 0.5 past them in
					// that direction. Diagonal tiles are reached through these neighbours.
					checkTerrainUp.recursiveSmoothChangeHeight(landscape, correspondingCornerIndexUp, 1 * Mathf.Sign(delta));
                }
            }

            // Do the same to the right just as we did for up

            LandPatch checkTerrainRight = landscape.getTerrain(x + Mathf.RoundToInt(cornerDir.x), z + Mathf.RoundToInt(cornerDir.z));
            if (checkTerrainRight != null)
            {
                // Corner a of this tile matches corner a+1 of the tile in the right direction. For
                // corner 0 that is corner 1 of tile (x-1, z), again at (x,z).
                int correspondingCornerIndexRight = makeValidIndex(adjacentCornerIndex + 1);
                // Only smoothen if there is a noticeable height difference (0.5f)
                if (((h[adjacentCornerIndex] - checkTerrainRight.h[correspondingCornerIndexRight]) * Mathf.Sign(delta)) > 0.5f)
                {
					checkTerrainRight.recursiveSmoothChangeHeight(landscape, correspondingCornerIndexRight, 1 * Mathf.Sign(delta));
                }
            }

            adjacentCornerIndex = makeValidIndex(adjacentCornerIndex + 1);
        }

        HeightDirty = true;
    }

    public void Initialize()
    {
        // landChunk must be set before renderWater, which adds the patch to its water chunk.
        // Because __previousHasWater starts false, a patch loaded with water is added here.
        landChunk = this.gameController.park.getLandChunkAt(x, z);

        initializeGroundDecorators();
        renderWater();
    }

    public void onEnableUndergroundMode()
    {
        onUndergroundModeChanged();
    }

    public void onDisableUndergroundMode()
    {
        onUndergroundModeChanged();
    }

    private void onUndergroundModeChanged()
    {
        updateDecoratorsVisibility();
    }

    /// <summary>
    /// Returns the horizontal downhill direction of a tile whose two adjacent corners are raised,
    /// and zero otherwise.
    /// </summary>
    public Vector3 getSlopeDirection()
    {
        int lowestHeight = getLowestHeight();
        int numberOfLowestHeights = 0, numberOfGreaterHeights = 0, numberOfHeights = 0;
        foreach (int cornerHeight in h)
        {
            if (cornerHeight > lowestHeight)
            {
                numberOfGreaterHeights++;
            }
            else
            {
                numberOfLowestHeights++;
            }
            numberOfHeights++;
        }

        // Only give slope direction if the tile is a corner sloped tile.
        if (numberOfGreaterHeights != 2)
            return Vector3.zero;

        // Check each 4 possibilities to return the correct slope direction
        if (h[0] == h[1] && h[1] < h[2])
            return Vector3.back;
        // For example, h = {0,0,1,1} matches the first test and returns back (-z), toward the low
        // edge. h = {1,0,0,1} matches this one and returns right (+x). h = {1,0,1,0} has two
        // raised corners but matches none of the tests.
        if (h[1] == h[2] && h[2] < h[3])
            return Vector3.right;
        if (h[2] == h[3] && h[3] < h[0])
            return Vector3.forward;
        if (h[3] == h[0] && h[0] < h[1])
            return Vector3.left;

        // Something went wrong and it's not a corner sloped tile.
        return Vector3.zero;
    }

    //gets the smallest height value of 4 corners
    public int getLowestHeight()
    {
        // -1 marks "not computed", and a real value is never negative because heights are clamped
        // to 0 or more. Corners are truncated to int, so 1.5 counts as 1.
        if (__lowestHeight < 0)
        {
            foreach (int point in h)
            {
                if (__lowestHeight < 0 || point < __lowestHeight)
                {
                    __lowestHeight = point;
                }
            }
        }

        return __lowestHeight;
    }

    public int getHighestHeight()
    {
        // Starting from -1, any corner of 0 or more replaces it, so an all-zero tile caches 0.
        if (__highestHeight < 0)
        {
            foreach (int point in h)
            {
                if (point > __highestHeight)
                {
                    __highestHeight = point;
                }
            }
        }

        return __highestHeight;
    }

    /// <summary>
    /// A damped wave step: the velocity moves toward the average of the four neighbours' previous
    /// levels. For example, with a previous level of 1, a neighbour average of 2 and velocity 0,
    /// the velocity becomes 0.99 and the level 1.99.
    /// </summary>
    public void flowWater()
    {
        // Border tiles are skipped, so the four getTerrain calls below always find a neighbour.
        if (x <= 0 || x >= gameController.park.xSize - 1 || z <= 0 || z >= gameController.park.zSize - 1)
        {
            return;
        }

        waterVelocity += ((gameController.park.getTerrain(x - 1, z).previousWaterHeight +
                           gameController.park.getTerrain(x + 1, z).previousWaterHeight +
                           gameController.park.getTerrain(x, z - 1).previousWaterHeight +
                           gameController.park.getTerrain(x, z + 1).previousWaterHeight) / 4) - previousWaterHeight;

        waterVelocity *= 0.99f;

        // Writes the backing field, not WaterHeight, so decorators and water chunk membership
        // update only when renderWater is called.
        __waterHeight = previousWaterHeight + waterVelocity;
    }

    /// <summary>
    /// Ground decorators and the lower side decorators are hidden under water and in underground
    /// mode. Upper side decorators swap to an underground material instead.
    /// </summary>
    private void updateDecoratorsVisibility()
    {
        bool hasWater = this.hasWater();

        setGroundDecoratorsVisible(!hasWater && !gameController.park.isInUndergroundMode());

        // Set visibility of side decorators under water
        foreach (SideDecorator sideDecorator in tileSideDecoratorsBottom)
        {
            // This loop can only hide, so the neighbour pass below can turn off the decorators on
            // one side after this pass has turned them on.
            sideDecorator.decoratorObject.SetActive(!hasWater && !gameController.park.isInUndergroundMode());
        }

        // Set visibility of side decorators on shared sides with water
        LandPatchNeighbour[] neigbhours = getAdjacent();
        // neighbour.side is this tile's side facing that neighbour, so it matches the side numbers
        // stored in SideDecorator.
        for (int i = 0; i < neigbhours.Length; i++)
        {
            if (neigbhours[i].landPatch.hasWater())
            {
                foreach (SideDecorator sideDecorator in tileSideDecoratorsBottom)
                {
                    if (sideDecorator.side == neigbhours[i].side)
                    {
                        sideDecorator.decoratorObject.SetActive(false);
                    }
                }
            }
        }

        // Apply or remove onderground terrain side material
        if (gameController.park.isInUndergroundMode())
        {
            foreach (SideDecorator sideDecorator in tileSideDecoratorsTop)
            {
                Utility.attachMaterialManager(sideDecorator.decoratorObject.transform, "UndergroundTerrainMaterial", ScriptableSingleton<AssetManager>.Instance.undergroundViewTerrainMaterial, null, false);
            }
        }
        else
        {
            foreach (SideDecorator sideDecorator in tileSideDecoratorsTop)
            {
                Utility.destroyMaterialManager(sideDecorator.decoratorObject.transform, "UndergroundTerrainMaterial", false);
            }
        }

    }

    public bool hasWater()
    {
        // The level is compared with the truncated lowest corner, so a level of 1.2 over a tile
        // whose lowest corner is 1.5 counts as water.
        return WaterHeight > getLowestHeight();
    }

    public void renderWater()
    {
        bool newHasWater = hasWater();
        // Work is done only when the tile gains or loses water. Neighbours are refreshed too,
        // because their lower side decorators on the shared side depend on this tile's water.
        if (newHasWater != __previousHasWater)
        {
            this.__previousHasWater = newHasWater;
            updateDecoratorsVisibility();
            foreach (LandPatchNeighbour neighbour in getAdjacent())
            {
                neighbour.landPatch.updateDecoratorsVisibility();
            }

            if (newHasWater)
            {
                landChunk.waterChunk.addLandPatch(this);
            }
            else
            {
                landChunk.waterChunk.removeLandPatch(this);
            }
        }
    }

    /// <summary>
    /// Built once and cached. Missing tiles at the grid edge are left out, so the array can hold
    /// fewer than four entries, and an array index is not the side number.
    /// </summary>
    public virtual LandPatchNeighbour[] getAdjacent()
    {
        if (__adjacent == null)
        {
            List<LandPatchNeighbour> landPatchNeighbours = new List<LandPatchNeighbour>(4);
            
            LandPatch anotherTerrain = gameController.park.getTerrain(x, z - 1);
            if (anotherTerrain != null)
            {
                LandPatchNeighbour lpn = new LandPatchNeighbour();
                lpn.landPatch = anotherTerrain;
                lpn.side = 0;
                landPatchNeighbours.Add(lpn);
            }

            anotherTerrain = gameController.park.getTerrain(x + 1, z);
            if (anotherTerrain != null)
            {
                LandPatchNeighbour lpn = new LandPatchNeighbour();
                lpn.landPatch = anotherTerrain;
                lpn.side = 1;
                landPatchNeighbours.Add(lpn);
            }

            anotherTerrain = gameController.park.getTerrain(x, z + 1);
            if (anotherTerrain != null)
            {
                LandPatchNeighbour lpn = new LandPatchNeighbour();
                lpn.landPatch = anotherTerrain;
                lpn.side = 2;
                landPatchNeighbours.Add(lpn);
            }

            anotherTerrain = gameController.park.getTerrain(x - 1, z);
            if (anotherTerrain != null)
            {
                LandPatchNeighbour lpn = new LandPatchNeighbour();
                lpn.landPatch = anotherTerrain;
                lpn.side = 3;
                landPatchNeighbours.Add(lpn);
            }

            __adjacent = landPatchNeighbours.ToArray();
        }

        return __adjacent;
    }

    public Vector3 getSideSlopeDirection(int side)
    {
        // side 0 = z -1
        // 1 = x 1
        // 2 = z 1
        // 3 = x -1
        int sideIndex = side % 4;
        // Side s runs from corner s to corner s+1, so side 0 (facing z-1) spans corners 0 and 1.
        // The result is the horizontal unit vector from the higher corner toward the lower one, or
        // up when the side is level.
        int oppositeSideIndex = (sideIndex + 1) % 4;

        Vector3 res = Vector3.up;

        // check which side is higher
        if(h[sideIndex] > h[oppositeSideIndex])
        {
            res = (BaseCornerPoints[oppositeSideIndex] - BaseCornerPoints[sideIndex]).normalized;
        } else if (h[sideIndex] < h[oppositeSideIndex])
        {
            res = (BaseCornerPoints[sideIndex] - BaseCornerPoints[oppositeSideIndex]).normalized;
        }

        return res;
    }

    // Determines if both corners on a certain side are different heights, meaning it's a sloped side.
    public bool isSideSloped(int side)
    {
        // Uses the same side-to-corner mapping as getSideSlopeDirection: side s spans corners s
        // and s+1.
        int sideIndex = side % 4;
        int oppositeSideIndex = (sideIndex + 1) % 4;

        return h[sideIndex] != h[oppositeSideIndex];
    }

    public float getSideLowestHeight(int side)
    {
        int sideIndex = side % 4;
        int oppositeSideIndex = (sideIndex + 1) % 4;

        // Returns the lower of the side's two corner heights.
        return h[sideIndex] <= h[oppositeSideIndex] ? h[sideIndex] : h[oppositeSideIndex];
    }

    public float getSideHighestHeight(int side)
    {
        int sideIndex = side % 4;
        int oppositeSideIndex = (sideIndex + 1) % 4;

        return h[sideIndex] >= h[oppositeSideIndex] ? h[sideIndex] : h[oppositeSideIndex];
    }

    public bool isFlat()
    {
        return h[0] == h[1] && h[0] == h[2] && h[0] == h[3];
    }

    public Vector3 getSideCenterPosition(int side)
    {
        int sideIndex = side % 4;
        int oppositeSideIndex = (sideIndex + 1) % 4;

        // Midpoint of the side's edge at the corner heights. Fences are placed here.
        return CornerPoints[sideIndex] + ((CornerPoints[oppositeSideIndex] - CornerPoints[sideIndex]) / 2);
    }

    //determines the world y height of another world position projected to the side slope
    public Vector3 getSideSlopePosition(int side, Vector3 worldPosition)
    {
        // side is not wrapped here and must be 0..3. distance is the fraction along the edge from
        // corner side to corner side+1. For example, on side 2 (running -x) a point at dx = -0.5
        // from the centre gives 1, at corner 3. Values outside 0..1 extrapolate, and the returned
        // x and z lie on the edge line.
        int sideIndex = side;
        int oppositeSideIndex = (sideIndex + 1) % 4;

        Vector3 dir = worldPosition - CenterPosition;

        float distance = dir.x;

        if (side == 1 || side == 3)
        {
            distance = dir.z;
        }

        if (side == 2 || side == 3)
        {
            distance = -distance;
        }

        distance += 0.5f;

        return CornerPoints[sideIndex] + ((CornerPoints[oppositeSideIndex] - CornerPoints[sideIndex]) * distance);
    }

    private List<GameObject> tileGroundDecorators = new List<GameObject>();
    private bool groundDecoratorsVisible = true;
    /// <summary>
    /// Destroys both lists of side decorator objects. A rebuild needs addTileSideDecorator again
    /// for each side.
    /// </summary>
    public void removeTileSideDecorators()
    {
        foreach (SideDecorator sideDecorator in tileSideDecoratorsTop)
        {
            Object.Destroy(sideDecorator.decoratorObject);
        }
        this.tileSideDecoratorsTop.Clear();

        foreach (SideDecorator sideDecorator in tileSideDecoratorsBottom)
        {
            Object.Destroy(sideDecorator.decoratorObject);
        }
        this.tileSideDecoratorsBottom.Clear();
    }

    private class SideDecorator
    {
        public SideDecorator(GameObject decoratorObject, int side)
        {
            this.decoratorObject = decoratorObject;
            this.side = side;
        }

        public GameObject decoratorObject;
        public int side;
    }

    private List<SideDecorator> tileSideDecoratorsTop = new List<SideDecorator>();
    private List<SideDecorator> tileSideDecoratorsBottom = new List<SideDecorator>();
	/// <summary>
	/// The landChunk parameter, not the property, is the parent for the spawned objects. p1 and p2
	/// are the upper edge ends, and p1b and p2b are the lower line where the bottom decorators go.
	/// </summary>
	public void addTileSideDecorator(int side, Vector3 p1, Vector3 p2, Vector3 p1b, Vector3 p2b, LandChunk landChunk, bool cornerOverhang, bool p2CornerOverhang)
	{
        Vector3 s = p1 - p2;

        TerrainType terrainType = ScriptableSingleton<AssetManager>.Instance.terrainTypes[TerrainType];

        // The drop s.y from p2 to p1 picks the piece: above 0.6 a full left slope, 0.1 to 0.6 a
        // half slope, the mirror values for right slopes, and otherwise a random flat variant.
        GameObject newTile;

        // Determine which overhang should be displayed
        if (s.y > 0.6f)
            newTile = GameObject.Instantiate(gameController.park.overhangSlopeLeftGO) as GameObject;
        else if(s.y > 0.1f)
            newTile = GameObject.Instantiate(gameController.park.overhangSlopeLeftHalfGO) as GameObject;
        else if (s.y < -0.6f)
            newTile = GameObject.Instantiate(gameController.park.overhangSlopeRightGO) as GameObject;
        else if(s.y < -0.1f)
            newTile = GameObject.Instantiate(gameController.park.overhangSlopeRightHalfGO) as GameObject;
        else {
			var variants = gameController.park.overhangFlatGOs;
            newTile = GameObject.Instantiate(variants[Random.Range(0, variants.Length)]) as GameObject;
        }

		newTile.GetComponent<MeshRenderer>().sharedMaterial = terrainType.groundMaterial;
		newTile.transform.parent = landChunk.transform;
        // Centred on the edge. Forward is flattened so that the piece stays upright whatever the
        // slope.
        newTile.transform.position = p2 + (s / 2.0f);
        s.y = 0;
		newTile.transform.forward = s;
        newTile.isStatic = true;

        tileSideDecoratorsTop.Add(new SideDecorator(newTile, side));
		
        // Now spawn bottom terrain side decorators, like the path with grass on the bottom or objects that stick out continuously.
		if (terrainType.sideDecoratorGOs.Length > 0)
		{
			Vector3 slopeDif = p1b - p2b;
			// About seven pieces per unit of length. For a length of 1 that gives 7 pieces at the
			// centres of seven equal segments, fractions 0.5/7 … 6.5/7 from p2b.
			int turns = (int)(slopeDif.magnitude * 7);
			for (int i = 0; i < turns; i++)
			{
                newTile = GameObject.Instantiate(terrainType.sideDecoratorGOs[Random.Range(0, terrainType.sideDecoratorGOs.Length)]) as GameObject;
				newTile.transform.parent = landChunk.transform;
				newTile.transform.position = p2b + slopeDif * (i + 0.5f) / turns;
                newTile.transform.forward = -slopeDif;
                newTile.transform.Rotate(0, -90, 0);
                newTile.transform.Translate(0, 0.1f, -0.001f);
                newTile.isStatic = true;

                tileSideDecoratorsBottom.Add(new SideDecorator(newTile, side));
			}
        }
        
        // Corner pieces go in the top list, so underground mode and removal treat them like the
        // edge overhang.
        if (cornerOverhang)
        {
            newTile = GameObject.Instantiate(gameController.park.overhangCornerGO) as GameObject;
            newTile.GetComponent<MeshRenderer>().sharedMaterial = terrainType.groundMaterial;
            newTile.transform.parent = landChunk.transform;
            newTile.transform.position = p1;
            newTile.transform.right = -s;
            newTile.isStatic = true;

            tileSideDecoratorsTop.Add(new SideDecorator(newTile, side));
        }

        if (p2CornerOverhang)
        {
            newTile = GameObject.Instantiate(gameController.park.overhangCornerGO) as GameObject;
            newTile.GetComponent<MeshRenderer>().sharedMaterial = terrainType.groundMaterial;
            newTile.transform.parent = landChunk.transform;
            newTile.transform.position = p2;
            newTile.transform.forward = s;
            newTile.isStatic = true;

            tileSideDecoratorsTop.Add(new SideDecorator(newTile, side));
        }
    }

    /// <summary>
    /// Only decides whether this tile gets decorators. Spawning happens later in
    /// spawnGroundDecorators.
    /// </summary>
    private void initializeGroundDecorators()
    {
        // Don't generate for lake.
        if (this.hasWater())
        {
            return;
        }

        // Random ground decorators
        if (UnityEngine.Random.Range(0, 6) == 0)
        {
            // Random.Range with int bounds excludes the maximum, so this is a 1 in 6 chance.
            hasGroundDecorators = true;
        }
    }

    public void spawnGroundDecorators()
    {
        // The last check prevents spawning a second set while one is present. Visibility changes
        // can call this repeatedly.
        if (!hasGroundDecorators || !landChunk.isVisible || !groundDecoratorsVisible || tileGroundDecorators.Count>0)
        {
            return;
        }

        TerrainType terrainType = ScriptableSingleton<AssetManager>.Instance.terrainTypes[TerrainType];

        if (terrainType.groundDecoratorSprinkledGOs.Length > 0)
        {
            // random gravel
            int amount = Random.Range(1, 5);
            // The int overload gives 1 to 4 attempts. The attempt count below is always 1.
            for (int i = 0; i < amount; i++)
            {
                // Points on a sloped triangle are skipped, so sloped tiles usually get fewer
                // decorators. A flat triangle's normal is straight down (see the Triangles
                // getter), hence the negation.
                Vector3 localPos = new Vector3(x + Random.value, 0, z + Random.value);

                //skip non-flat points
                if(-getNormal(localPos) != Vector3.up)
                {
                    continue;
                }

                GameObject groundDecorator = terrainType.groundDecoratorSprinkledGOs[Random.Range(0, terrainType.groundDecoratorSprinkledGOs.Length)].Spawn(landChunk.transform);
                groundDecorator.transform.position = getPoint(localPos);
                groundDecorator.transform.Rotate(Vector3.up, Random.Range(0, 360));
                groundDecorator.isStatic = true;
                tileGroundDecorators.Add(groundDecorator);
            }
        }
        if (terrainType.groundDecoratorGOs.Length > 0)
        {
            // random ground decorators like bords, mushrooms, flowerbusch
            int amount = Random.Range(1, 2);
            for (int i = 0; i < amount; i++)
            {
                Vector3 localPos = new Vector3(x + Random.value, 0, z + Random.value);

                //skip non-flat points
                if (-getNormal(localPos) != Vector3.up)
                {
                    continue;
                }

                GameObject groundDecorator = terrainType.groundDecoratorGOs[Random.Range(0, terrainType.groundDecoratorGOs.Length)].Spawn(landChunk.transform);
                groundDecorator.transform.position = getPoint(localPos);
                groundDecorator.transform.Rotate(Vector3.up, Random.Range(0, 360));
                groundDecorator.isStatic = true;
                tileGroundDecorators.Add(groundDecorator);
            }
        }
    }

    public void recycleGroundDecorators()
    {
        for (int i = 0; i < tileGroundDecorators.Count; i++)
        {
            tileGroundDecorators[i].Recycle();
        }

        this.tileGroundDecorators.Clear();
    }

    /// <summary>
    /// Hiding only recycles the objects and keeps hasGroundDecorators, so showing again spawns a
    /// new random set.
    /// </summary>
    public void setGroundDecoratorsVisible(bool visible)
    {
        if (visible == this.groundDecoratorsVisible)
        {
            return;
        }

        this.groundDecoratorsVisible = visible;

        if (visible)
        {
            spawnGroundDecorators();
        }
        else
        {
            recycleGroundDecorators();
        }
    }

    /// <summary>
    /// Clearing the flag stops spawnGroundDecorators from ever respawning them for this patch.
    /// </summary>
    public void removeGroundDecorators()
    {
        recycleGroundDecorators();

        hasGroundDecorators = false;
    }

    public void onBatchLandchunk(LandChunk landchunk)
    {
        updateDecoratorsVisibility();
    }

    public float calculateExtraBuildingCostsMultiplier(Vector3 buildPosition)
    {
        // Calculate the multiplier for ride buildcosts.
        float delta = Mathf.RoundToInt(buildPosition.y) - getLowestHeight();

        // The multiplier is measured from the rounded build height against the lowest corner. For
        // example, y 3 over lowest 1 gives 1.2, and y 0 under lowest 2 gives 1.4.
        float multiplier = 1;

        if (delta > 0)
        {
            // 10% extra for every step above the lowest spot.
            multiplier = 1 + (delta * 10) / 100;
        }
        else if (delta < 0)
        {
            // 20% extra for every step below the lowest spot.
            multiplier = 1 + ((Mathf.Abs(delta) * 20) / 100);
        }

        return multiplier;
    }

    public void rebuildFences()
    {
        // Old fences are always removed first, so rebuilding an unowned tile just clears its
        // fences.
        destroyFences();

        Vector3 tileCenterPosition = BaseCenterPosition;
        tileCenterPosition.y = getHighestHeight();
        // No fences on a tile whose centre block, at the highest corner height, is a
        // GuestEntrance. Sides at the grid edge have no neighbour and so get no fence.
        if (Ownership == OwnershipState.OWNED && !(gameController.park.blockData.getBlock(tileCenterPosition) is GuestEntrance))
        {
            foreach (LandPatchNeighbour neighbour in getAdjacent())
            {
                if (neighbour.landPatch.Ownership != OwnershipState.OWNED)
                {
                    Fence newFence = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.parkFenceGO) as Fence;
                    newFence.transform.parent = gameController.park.fencesParent.transform;
                    newFence.transform.position = getSideCenterPosition(neighbour.side);
                    newFence.transform.forward = attachmentForwards[neighbour.side];
                    newFence.setCanBeDestroyed(false);
                    newFence.dontSerialize = true;
                    newFence.canBeBlueprinted = false;
                    newFence.Initialize();
                    fences.Add(newFence);
                    RuntimeBatcher.Instance.addToBatchQueue(newFence.gameObject);
                }
            }
        }
    }

    public void destroyFences()
    {
        foreach (Fence fence in fences)
        {
            fence.Kill();
        }

        fences.Clear();
    }
    
    //wraps an index into the 0-3 range, also for -1 and values above 3
    private int makeValidIndex(int index)
    {
        // For example, -1 becomes 3, 4 becomes 0 and 6 becomes 2. The shown callers pass values
        // from -1 to 6.
        if (index < 0)
        {
            index += 4;
        }

        index %= 4;

        return index;
    }
    
    public int getID()
    {
        return getLandPatchID(x, z);
    }

    public static int getLandPatchID(int x, int z)
    {
        // Row-major index: with xSize 100, tile (3,2) gets 203.
        return (GameController.Instance.park.xSize * z) + x;
    }

    public Vector3 getPoint(Vector3 position)
    {
        Vector3 result = position;
        // The triangle closer in x and z supplies the height. Points inside one triangle give
        // distance 0 there. Ties, such as on the diagonal, go to triangle 1, and both planes agree
        // along that shared edge.
        if (Triangles[0].distance2DToPointSqr(position) < Triangles[1].distance2DToPointSqr(position))
        {
            result.y = Triangles[0].getY(position);
        }
        else
        {
            result.y = Triangles[1].getY(position);
        }

        return result;
    }

    public Vector3 getNormal(Vector3 position)
    {
        // Points on the shared diagonal or outside triangle 0 fall back to triangle 1's normal.
        // Both normals point down on flat ground.
        if (Triangles[0].containsPoint(position))
        {
            return Triangles[0].normal;
        }
        else
        {
            return Triangles[1].normal;
        }
    }
}
