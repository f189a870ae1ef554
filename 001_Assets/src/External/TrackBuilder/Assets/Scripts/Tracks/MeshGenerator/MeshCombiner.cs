/*
 * Merges extruders into one Unity mesh through a fluent start, add, end sequence, producing one
 * submesh per add call. All buffers are static and shared, so only one combine can be in progress
 * at a time. Both start and end clear them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshCombiner {

    static List<Vector3>            vertices        = new List<Vector3>();
    static List<Vector3>            normals         = new List<Vector3>();
    static List<List<int>>          indizesLists    = new List<List<int>>();
    static List<Vector2>            uv              = new List<Vector2>();
    static List<Vector2>            uv2             = new List<Vector2>();

    private MeshCombiner() {

    }

    static private void clearLists() {
        vertices.Clear();
        normals.Clear();
        indizesLists.Clear();
        uv.Clear();
        uv2.Clear();
    }

    static public MeshCombiner start() {
        clearLists();
        return new MeshCombiner();
    }

    /// <summary>
    /// Shifts each extruder's indices by the number of vertices already collected. If the first
    /// extruder has 10 vertices, index 0 of the second becomes 10.
    /// </summary>
    public MeshCombiner add(params Extruder[] extruders) {
        List<int> indizes = new List<int>();

        foreach(Extruder extruder in extruders) {
            int currentVertCount = vertices.Count;

            List<int> subIndizes = extruder.getIndizes();
            for(int i = 0; i < subIndizes.Count; i++) {
                indizes.Add(subIndizes[i] + currentVertCount);
            }

            vertices.InsertRange(vertices.Count, extruder.getVertices());
            normals.InsertRange(normals.Count, extruder.getNormals());
            uv.InsertRange(uv.Count, extruder.uv);
            uv2.InsertRange(uv2.Count, extruder.uv2);
        }

        // All extruders of this call share one index list, so they end up in one submesh.
        indizesLists.Add(indizes);

        return this;
    }

    public Mesh end(Matrix4x4 transform) {
        Mesh mesh = new Mesh();

        for(int i = 0; i < vertices.Count; i++) {
            vertices[i] = transform.MultiplyPoint3x4(vertices[i]);
        }
        // Normals go through MultiplyVector, which ignores translation. They are not renormalized.
        for(int i = 0; i < normals.Count; i++) {
            normals[i] = transform.MultiplyVector(normals[i]);
        }
        
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uv);
        // The second UV set is written only when at least one extruder supplied it.
        if(uv2.Count > 0) {
            mesh.SetUVs(1, uv2);
        }
        
        mesh.subMeshCount = indizesLists.Count;
        for(int i = 0; i < indizesLists.Count; i++) {
            mesh.SetTriangles(indizesLists[i], i);
        }

        clearLists();
        return mesh;
    }

}
