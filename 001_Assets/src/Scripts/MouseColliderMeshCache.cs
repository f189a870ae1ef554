/*
 * Shares vertex, triangle and bounds data per Mesh with a use count: addMesh creates an entry on
 * the first request and increments the count, and removeMesh decrements it and drops the entry at
 * zero. The singleton creates its own GameObject on first access.
 */
using System.Collections.Generic;
using UnityEngine;

public class MouseColliderMeshCache : MonoBehaviour
{
    private static MouseColliderMeshCache __instance;

    public static MouseColliderMeshCache Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new GameObject("MouseColliderMeshCache").AddComponent<MouseColliderMeshCache>();
            }

            return __instance;
        }
    }

    private Dictionary<Mesh, MouseColliderMeshData> meshDataCache = new Dictionary<Mesh, MouseColliderMeshData>();

    public MouseColliderMeshData addMesh(Mesh mesh)
    {
        MouseColliderMeshData currentEntry;
        if (!meshDataCache.TryGetValue(mesh, out currentEntry))
        {
            currentEntry = new MouseColliderMeshData();
            currentEntry.bounds = mesh.bounds;
            // Unity's mesh.vertices and mesh.triangles return copies, so they are read once per
            // mesh, not once per user.
            currentEntry.vertices = mesh.vertices;
            currentEntry.triangles = mesh.triangles;

            meshDataCache.Add(mesh, currentEntry);
        }

        currentEntry.usesCount++;
        return currentEntry;
    }

    public void removeMesh(Mesh mesh)
    {
        MouseColliderMeshData currentEntry;
        // Removing a mesh that is not cached does nothing.
        if (meshDataCache.TryGetValue(mesh, out currentEntry))
        {
            currentEntry.usesCount--;
            if (currentEntry.usesCount <= 0)
            {
                meshDataCache.Remove(mesh);
            }
        }
    }

    public class MouseColliderMeshData
    {
        public int usesCount;

        public Vector3[] vertices;
        public int[] triangles;
        public Bounds bounds;
    }
}
