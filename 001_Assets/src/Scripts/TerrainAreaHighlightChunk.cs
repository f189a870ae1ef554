/*
 * Builds a single mesh for the land patches of one chunk and tracks what changed since the last
 * build. clear moves the current set into previouslyRenderedLandPatches. Patches added again are
 * taken back out of that set, new patches set hasNewPatches, and removed patches are put into it.
 * render rebuilds only when patches were added or dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlightChunk : MonoBehaviour
{
    public Mesh mesh { get; private set; }

    public MeshFilter meshFilter { get; private set; }
    public MeshRenderer meshRenderer { get; private set; }

    /// <summary>
    /// Patches to draw on the next render.
    /// </summary>
    private HashSet<LandPatch> landPatches = new HashSet<LandPatch>();
    /// <summary>
    /// Patches drawn last time that have not been added again, plus patches removed since; any
    /// entry here means the mesh is stale.
    /// </summary>
    private HashSet<LandPatch> previouslyRenderedLandPatches = new HashSet<LandPatch>();
    private bool hasNewPatches = false;
    private const float offsetY = 0.01f;

    /// <summary>
    /// Reused between renders, with capacity reserved up front.
    /// </summary>
    private List<Vector3> vertices = new List<Vector3>(15000);
    private List<int> triangles = new List<int>(15000);
    private List<Vector3> normals = new List<Vector3>(15000);

    protected virtual void Awake()
    {
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();

        mesh = new Mesh();
        // Marked dynamic because the mesh is rebuilt whenever the highlighted area changes.
        mesh.MarkDynamic();
        meshFilter.sharedMesh = mesh;
    }

    public void clear()
    {
        // Swapping the two sets avoids a new allocation; the set that is emptied becomes the
        // current one.
        HashSet<LandPatch> indicesSwap = previouslyRenderedLandPatches;
        previouslyRenderedLandPatches = landPatches;
        landPatches = indicesSwap;
        landPatches.Clear();
    }

    public void addLandPatch(LandPatch landPatch)
    {
        landPatches.Add(landPatch);

        if (!previouslyRenderedLandPatches.Remove(landPatch))
            hasNewPatches = true;
    }

    public void removeLandPatch(LandPatch landPatch)
    {
        if (landPatches.Remove(landPatch))
            previouslyRenderedLandPatches.Add(landPatch);
    }

    public void render()
    {
        // Nothing to do when every old patch was added again and nothing was added or removed.
        if(!hasNewPatches && previouslyRenderedLandPatches.Count == 0)
            return;

        vertices.Clear();
        triangles.Clear();
        normals.Clear();

        foreach (LandPatch lp in landPatches)
        {
            // Each patch gives six unshared vertices for two triangles, lifted 0.01 above the
            // terrain in world space and then converted to this chunk's local space.
            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[0].vertices[0] + Vector3.up * offsetY));
            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[0].vertices[1] + Vector3.up * offsetY));
            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[0].vertices[2] + Vector3.up * offsetY));

            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[1].vertices[0] + Vector3.up * offsetY));
            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[1].vertices[1] + Vector3.up * offsetY));
            vertices.Add(this.transform.InverseTransformPoint(lp.Triangles[1].vertices[2] + Vector3.up * offsetY));

            // triangles.Count equals the vertex count before this patch, since each patch adds six
            // of each, so the indices point at this patch's own vertices.
            int baseIndexCount = triangles.Count;
            triangles.Add(baseIndexCount + 0);
            triangles.Add(baseIndexCount + 1);
            triangles.Add(baseIndexCount + 2);

            triangles.Add(baseIndexCount + 3);
            triangles.Add(baseIndexCount + 4);
            triangles.Add(baseIndexCount + 5);

            // Normals are the terrain triangle normals, negated.
            normals.Add(-lp.Triangles[0].normal);
            normals.Add(-lp.Triangles[0].normal);
            normals.Add(-lp.Triangles[0].normal);

            normals.Add(-lp.Triangles[1].normal);
            normals.Add(-lp.Triangles[1].normal);
            normals.Add(-lp.Triangles[1].normal);
        }

        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.SetNormals(normals);
        mesh.RecalculateBounds();

        // The mesh now matches landPatches, so change tracking starts over.
        previouslyRenderedLandPatches.Clear();
        hasNewPatches = false;
    }

    protected virtual void OnDestroy()
    {
        // The mesh was created in Awake rather than loaded as an asset, so it is destroyed
        // explicitly here.
        Object.Destroy(mesh);
    }
}
