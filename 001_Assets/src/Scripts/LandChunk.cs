/*
 * Builds one terrain mesh for a square of park land patches, from fromX/fromZ (inclusive) to
 * toX/toZ (exclusive). Each patch gets a top face, plus cliff walls wherever an edge stands above
 * its neighbour. render fills reusable vertex, normal and UV lists patch by patch, while
 * MaterialManager groups triangle indices by material so that each distinct ground or cliff
 * material becomes one submesh. The same data then feeds the bounding mesh and the mesh collider,
 * and every buffer is cleared for the next call. Visibility callbacks spawn the patches' ground
 * decorators when the chunk comes into view and recycle them when it leaves.
 */
using UnityEngine;
using System.Collections.Generic;

public class LandChunk : MonoBehaviour {

    public const int chunkSize = 20;
    private const int lowestPossiblePoint = -1;

    [System.NonSerialized]
    public int fromX;
    [System.NonSerialized]
    public int fromZ;
    [System.NonSerialized]
    public int toX;
    [System.NonSerialized]
    public int toZ;

    private GameController gameController;
    private Mesh terrainMesh;
    private BoundingMesh boundingMesh;
    private Renderer meshRenderer;
    
	public WaterChunk waterChunk;

    /// <summary>
    /// Each buffer starts with a capacity of 20 * 20 * 4 * 2 = 3200 entries.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>(chunkSize * chunkSize * 4 * 2);
    private List<Vector3> normals = new List<Vector3>(chunkSize * chunkSize * 4 * 2);
    private List<Vector2> uv = new List<Vector2>(chunkSize * chunkSize * 4 * 2);
    /// <summary>
    /// All submesh index lists are concatenated here for the bounding mesh, which takes one flat
    /// triangle list.
    /// </summary>
    private List<int> combinedIndizes = new List<int>(chunkSize * chunkSize * 4 * 2);

    private MaterialManager materialManager = new MaterialManager();
    public bool isVisible { get; private set; }

	void Awake () {
        gameController = GameController.Instance;
        meshRenderer = GetComponent<Renderer>();
        boundingMesh = gameObject.AddComponent<BoundingMesh>();
        boundingMesh.layers = BoundingVolume.Layers.Terrain;

        // Set up the mesh
        terrainMesh = new Mesh();
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        meshFilter.sharedMesh = terrainMesh;
    }

    public void render()
    {
        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromZ; j < toZ; j++)
            {
                LandPatch landPatch = gameController.park.getTerrain(i,j);
                // The offsets are local to the chunk corner and place each patch's UVs. The patch
                // is then told it belongs to this chunk.
                renderPatch(landPatch, i - fromX, j - fromZ);
                landPatch.onBatchLandchunk(this);
            }
        }

        // Every patch adds six vertices, so this is false only for an empty patch range.
        if (vertices.Count > 0)
        {
            terrainMesh.Clear();

            // Submesh numbers follow the order in which MaterialManager first saw each material,
            // so the renderer's material array and SetTriangles agree on indices.
            meshRenderer.sharedMaterials = materialManager.getMaterials().ToArray();
            terrainMesh.subMeshCount = materialManager.getMaterials().Count;

            // Vertices are set before the triangles, because SetTriangles checks indices against
            // the current vertex count.
            terrainMesh.SetVertices(vertices);
            terrainMesh.SetNormals(normals);

            List<List<int>> indizeList = materialManager.getIndizesLists();
            for (int mat = 0; mat < indizeList.Count; mat++)
            {
                List<int> submeshIndizes = indizeList[mat];
                terrainMesh.SetTriangles(submeshIndizes, mat);
                combinedIndizes.AddRange(submeshIndizes);
            }
            terrainMesh.SetUVs(0, uv);

            boundingMesh.setMesh(vertices.ToArray(), combinedIndizes.ToArray());
            gameObject.GetComponent<MeshCollider>().sharedMesh = terrainMesh;
        } else
        {
            meshRenderer.enabled = false;
        }

        MaterialReplacementManager materialReplacementManager = GetComponent<MaterialReplacementManager>();
        if (materialReplacementManager != null)
        {
            // Runs after sharedMaterials was replaced, so the replacement manager picks up the new
            // materials as the originals.
            materialReplacementManager.reapplyWithChangedOriginalMaterials();
        }

        // Emptying the buffers makes the next render start from zero, which keeps indices derived
        // from vertices.Count local to this mesh.
        vertices.Clear();
        normals.Clear();
        uv.Clear();
        materialManager.Clear();
        combinedIndizes.Clear();
    }

    void OnDestroy()
    {
        Destroy(terrainMesh);
    }
    
    void OnBecameVisible()
    {
        isVisible = true;

        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromZ; j < toZ; j++)
            {
                LandPatch landPatch = gameController.park.getTerrain(i, j);
                landPatch.spawnGroundDecorators();
            }
        }

    }

    void OnBecameInvisible()
    {
        // Returns early while the game is quitting, leaving isVisible and the decorators as they
        // were.
        if (GameController.Instance.isQuittingGame)return;

        isVisible = false;

        for (int i = fromX; i < toX; i++)
        {
            for (int j = fromZ; j < toZ; j++)
            {
                LandPatch landPatch = gameController.park.getTerrain(i, j);
                if (landPatch != null)
                {
                    landPatch.recycleGroundDecorators();
                }
            }
        }
    }

    private void renderPatch(LandPatch patch, int offsetX, int offsetZ)
    {
        const float uvScaleX = 0.05f;
        const float uvScaleY = 0.05f;

        // The UV shift is the patch's fraction of the chunk. For offsetX 5 the U offset is 5 / 20
        // = 0.25, and the 0.05 scale shrinks the patch's own UVs to a twentieth.
        float chunkOffsetU = offsetX / (float) chunkSize;
        float chunkOffsetV = offsetZ / (float)chunkSize;

        Vector3[] cp = patch.CornerPoints;

        // Each top triangle gets three vertices of its own, so it can carry a flat normal.
        vertices.Add(patch.Triangles[0].vertices[0]);
        vertices.Add(patch.Triangles[0].vertices[1]);
        vertices.Add(patch.Triangles[0].vertices[2]);
        vertices.Add(patch.Triangles[1].vertices[0]);
        vertices.Add(patch.Triangles[1].vertices[1]);
        vertices.Add(patch.Triangles[1].vertices[2]);

        Vector2 uvScale = new Vector2(uvScaleX, uvScaleY);

        uv.Add(Vector2.Scale(patch.Triangles[0].uv[0], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));
        uv.Add(Vector2.Scale(patch.Triangles[0].uv[1], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));
        uv.Add(Vector2.Scale(patch.Triangles[0].uv[2], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));
        uv.Add(Vector2.Scale(patch.Triangles[1].uv[0], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));
        uv.Add(Vector2.Scale(patch.Triangles[1].uv[1], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));
        uv.Add(Vector2.Scale(patch.Triangles[1].uv[2], uvScale) + new Vector2(chunkOffsetU, chunkOffsetV));

        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[0].normal);
        normals.Add(-patch.Triangles[1].normal);
        normals.Add(-patch.Triangles[1].normal);
        normals.Add(-patch.Triangles[1].normal);

        Material groundMaterial = ScriptableSingleton<AssetManager>.Instance.terrainTypes[patch.TerrainType].groundMaterial;
        // These indices refer to the six vertices just added, in the order they were stored.
        materialManager.addIndex(vertices.Count - 6, groundMaterial);
        materialManager.addIndex(vertices.Count - 5, groundMaterial);
        materialManager.addIndex(vertices.Count - 4, groundMaterial);
        materialManager.addIndex(vertices.Count - 3, groundMaterial);
        materialManager.addIndex(vertices.Count - 2, groundMaterial);
        materialManager.addIndex(vertices.Count - 1, groundMaterial);

        // Render the side walls
        patch.removeTileSideDecorators();

        // Carried across the four edges for the side decorators: whether the previous edge had a
        // cliff, and whether edge 0 had one, which edge 3 uses because it closes the loop back to
        // edge 0.
        bool previousCliffTile = false;
        bool previousTileAboveWasCliffTile = false;
        for (int ci = 0; ci < 4; ci++)
        {
            int li = (ci + 1) % 4;

            // Edge ci runs from corner ci to corner li. Crossing it with up gives a horizontal
            // normal, and rounding that normal gives the grid step to the neighbouring patch.
            Vector3 normal = Vector3.Cross(cp[ci] - cp[li], Vector3.up).normalized;
            
            // Stay at -1 when there is no neighbour, so walls at the park border reach down to
            // height -1.
            float neighborH0 = -1;
            float neighborH1 = -1;

            bool isFence = false;

            // Edge 0 counts as a fence on patches at z = 0, edge 1 at x = xSize - 1, edge 2 at z =
            // zSize - 1 and edge 3 at x = 0. Fence walls still get geometry but no side decorator.
            if (ci == 0 && patch.z == 0 || 
                ci == 1 && patch.x == gameController.park.xSize - 1 || 
                ci == 2 && patch.z == gameController.park.zSize - 1 || 
                ci == 3 && patch.x == 0)
            {
                isFence = true;
            }

            LandPatch neighborPatch =
                gameController.park.getTerrain(
                    patch.x + Mathf.RoundToInt(normal.x),
                    patch.z + Mathf.RoundToInt(normal.z));

            // The neighbour's edge facing back is the opposite one, and its corners run the other
            // way, so neighborLi meets corner ci and neighborCi meets li. For example, ci 1 gives
            // neighborCi 3 and neighborLi 0.
            int neighborCi = (ci + 2) % 4;
            int neighborLi = (neighborCi + 1) % 4;

            if (neighborPatch != null)
            {
                neighborH0 = neighborPatch.h[neighborLi];
                neighborH1 = neighborPatch.h[neighborCi];

                // No wall is built when neither corner of this edge is above the neighbour's
                // matching corner.
                if (patch.h[ci] <= neighborH0 && patch.h[li] <= neighborH1)
                {
                    continue;
                }
            }

            vertices.Add(cp[ci]);
            vertices.Add(cp[li]);

            uv.Add(new Vector2(0, 0));
            uv.Add(new Vector2(1, 0));

            normals.Add(normal);
            normals.Add(normal);

            int submeshIndexOffset = 0;

            // Counts this wall's vertices: 2 for the top corners plus one per lowered corner, so
            // vertices.Count - faceMeshIndex is the wall's first vertex.
            int faceMeshIndex = 2;

            bool hasCliff = false;
            Vector3 c0 = cp[ci];
            Vector3 c1 = cp[li];

            // Only a corner above the neighbour gets a lower vertex. If just one corner does, the
            // wall is a single triangle.
            if (patch.h[ci] > neighborH0)
            {
                Vector3 c2 = cp[ci];
                c2.y = neighborH0;
                vertices.Add(c2);
                // V is the height drop, so the cliff texture repeats once per unit of height
                // rather than stretching.
                uv.Add(new Vector2(0, cp[ci].y - c2.y));
                normals.Add(normal);

                submeshIndexOffset ++;
                faceMeshIndex ++;
                
                hasCliff = true;
                c0 = c2;
            }
            if (patch.h[li] > neighborH1)
            {
                Vector3 c3 = cp[li];
                c3.y = neighborH1;
                vertices.Add(c3);
                uv.Add(new Vector2(1, cp[li].y - c3.y));
                normals.Add(normal);

                submeshIndexOffset ++;
                faceMeshIndex ++;
                
                hasCliff = true;
                c1 = c3;
            }

            if (hasCliff && !isFence)
            {
                bool hasOccludingTileSideLeft = ci == 3 && previousTileAboveWasCliffTile;
                patch.addTileSideDecorator(ci, cp[ci], cp[li], c0, c1, this, previousCliffTile, hasOccludingTileSideLeft);
            }
            previousCliffTile = hasCliff;
            if (ci == 0)
            {
                previousTileAboveWasCliffTile = hasCliff;
            }

            Material cliffMaterial = ScriptableSingleton<AssetManager>.Instance.terrainTypes[patch.TerrainType].cliffMaterial;
            
            // The first triangle is top ci, top li and the first lower vertex. With both corners
            // lowered, four vertices are added and faceMeshIndex is 4, giving count-4, count-3 and
            // count-2.
            materialManager.addIndex(vertices.Count - faceMeshIndex, cliffMaterial);
            materialManager.addIndex(vertices.Count - faceMeshIndex + 1, cliffMaterial);
            materialManager.addIndex(vertices.Count - faceMeshIndex + 2, cliffMaterial);

            // With both corners lowered, the second triangle uses lower li, lower ci and top li to
            // complete the quad.
            if (submeshIndexOffset > 1)
            {
                materialManager.addIndex(vertices.Count - faceMeshIndex + 3, cliffMaterial);
                materialManager.addIndex(vertices.Count - faceMeshIndex + 2, cliffMaterial);
                materialManager.addIndex(vertices.Count - faceMeshIndex + 1, cliffMaterial);
            }
        }
    }

    private Vector3 calculateSmoothNormal(Vector3 position)
    {
        // Averages the negated normals of patches found at eight sample points 0.1 to 0.2 units
        // around position. n counts only the samples that hit a patch.
        Vector3 normal = Vector3.zero;
        int n = 0;

        getNormalAt(position + new Vector3(0.2f, 0, 0.1f), ref n, ref normal);
        getNormalAt(position + new Vector3(0.2f, 0, -0.1f), ref n, ref normal);
        getNormalAt(position + new Vector3(-0.2f, 0, 0.1f), ref n, ref normal);
        getNormalAt(position + new Vector3(-0.2f, 0, -0.1f), ref n, ref normal);
        getNormalAt(position + new Vector3(0.1f, 0, 0.2f), ref n, ref normal);
        getNormalAt(position + new Vector3(0.1f, 0, -0.2f), ref n, ref normal);
        getNormalAt(position + new Vector3(-0.1f, 0, 0.2f), ref n, ref normal);
        getNormalAt(position + new Vector3(-0.1f, 0, -0.2f), ref n, ref normal);

        normal /= (float)n;
        return normal;
    }

    private void getNormalAt(Vector3 position, ref int c, ref Vector3 normal)
    {
        LandPatch patch = gameController.park.getTerrain(position);
        if (patch != null)
        {
            normal += -patch.getNormal(position);
            c++;
        }
    }

    public bool contains(LandPatch landPatch)
    {
        // The ranges are half-open, as in render's loops: fromX and fromZ are inside the chunk,
        // toX and toZ are not.
        return fromX <= landPatch.x && toX > landPatch.x && fromZ <= landPatch.z && toZ > landPatch.z;    
    }

    /// <summary>
    /// Assigns each material a submesh number in the order it is first added, and collects that
    /// submesh's triangle indices.
    /// </summary>
    public class MaterialManager
    {
        private List<Material> materials = new List<Material>();
        private List<List<int>> indizesLists = new List<List<int>>();
        private Dictionary<Material, int> materialIndexMapping = new Dictionary<Material, int>();

        public void addIndex(int index, Material material)
        {
            if (!materialIndexMapping.ContainsKey(material))
            {
                int matIndex = materials.Count;
                materials.Add(material);
                indizesLists.Add(new List<int>(chunkSize * chunkSize * 4 * 2));
                materialIndexMapping.Add(material, matIndex);
            }

            int mat = materialIndexMapping[material];

            // A repeated material appends to its existing list, so one terrain type yields at most
            // a ground and a cliff submesh.
            indizesLists[mat].Add(index);
        }

        public List<Material> getMaterials()
        {
            return materials;
        }

        public List<List<int>> getIndizesLists()
        {
            return indizesLists;
        }

        /// <summary>
        /// After clearing, materials may receive different submesh numbers on the next render.
        /// </summary>
        public void Clear()
        {
            materials.Clear();
            indizesLists.Clear();
            materialIndexMapping.Clear();
        }
    }
}
