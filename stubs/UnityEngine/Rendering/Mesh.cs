// Stand-in for the Unity engine (UnityEngine): Mesh with real vertex data, computed normals and bounds, and
// CombineMeshes that really merges meshes through their matrices; MeshFilter holds a mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        internal MeshFilter instanceOwner;
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0], uv2_ = new Vector2[0], uv3_ = new Vector2[0];
        Color[] cols = new Color[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        List<MeshTopology> topologies = new List<MeshTopology> { MeshTopology.Triangles };

        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true in this stub; in Unity it is false for a mesh whose data is not kept
        /// readable on the CPU, such as a mesh imported without Read/Write enabled.
        /// </summary>
        public bool isReadable { get { return true; } }
        public int vertexCount { get { return verts.Length; } }
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])uv0.Clone(); } set { uv0 = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])uv1.Clone(); } set { uv1 = Copy(value); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = Copy(value); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])poses.Clone(); } set { poses = Copy(value); } }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] s in subs) all.AddRange(s); return all.ToArray(); }
            set { subs = new List<int[]> { Copy(value) }; topologies = new List<MeshTopology> { MeshTopology.Triangles }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get { return subs.Count; }
            set
            {
                while (subs.Count > Math.Max(value, 0)) { subs.RemoveAt(subs.Count - 1); topologies.RemoveAt(topologies.Count - 1); }
                while (subs.Count < value) { subs.Add(new int[0]); topologies.Add(MeshTopology.Triangles); }
            }
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        internal void CopyFrom(Mesh s)
        {
            verts = Copy(s.verts); norms = Copy(s.norms); tans = Copy(s.tans); cols = Copy(s.cols); weights = Copy(s.weights); poses = Copy(s.poses);
            uv0 = Copy(s.uv0); uv1 = Copy(s.uv1); uv2_ = Copy(s.uv2_); uv3_ = Copy(s.uv3_);
            subs = s.subs.ConvertAll(Copy); topologies = new List<MeshTopology>(s.topologies); bounds = s.bounds;
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored here. In Unity it only decides whether the vertex attribute
        /// layout is kept, and the vertex data is cleared either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; cols = new Color[0]; weights = new BoneWeight[0];
            uv0 = new Vector2[0]; uv1 = new Vector2[0]; uv2_ = new Vector2[0]; uv3_ = new Vector2[0];
            subs = new List<int[]> { new int[0] }; topologies = new List<MeshTopology> { MeshTopology.Triangles };
            bounds = default(Bounds);
        }
        public void SetVertices(List<Vector3> inVertices) { verts = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { norms = inNormals.ToArray(); }
        /// <summary>
        /// Channel 3 and every higher channel all write the same fourth set in this stub, while
        /// Unity keeps UV channels 0 to 7 apart.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs.ToArray();
            if (channel == 0) uv0 = a; else if (channel == 1) uv1 = a; else if (channel == 2) uv2_ = a; else uv3_ = a;
        }
        public void SetTriangles(List<int> indices, int submesh) { SetIndices(indices.ToArray(), MeshTopology.Triangles, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= subs.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            foreach (int i in indices) if (i < 0 || i >= verts.Length) throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            subs[submesh] = Copy(indices); topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }
        // Each vertex gets the sum of the face normals (cross products, so weighted by area) of the triangles using it.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int s = 0; s < subs.Count; s++)
            {
                if (topologies[s] != MeshTopology.Triangles) continue;
                int[] t = subs[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 face = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                    n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        /// <summary>
        /// Does nothing here. In Unity it is only a hint that the mesh will be updated often, so no
        /// mesh data depends on it.
        /// </summary>
        public void MarkDynamic() { }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var tg = new List<Vector4>(); var c = new List<Color>();
            var u = new[] { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
            var w = new List<BoneWeight>();
            var outSubs = new List<int[]>(); var merged = new List<int>();
            bool hasN = false, hasT = false, hasC = false, hasW = false; var hasU = new bool[4];
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                int baseIndex = v.Count, count = m.verts.Length;
                foreach (Vector3 p in m.verts) v.Add(mat.MultiplyPoint3x4(p));
                hasN |= Append(n, m.norms, count, x => mat.MultiplyVector(x).normalized);
                hasT |= Append(tg, m.tans, count, x => { Vector3 d = mat.MultiplyVector(x).normalized; return new Vector4(d.x, d.y, d.z, x.w); });
                hasC |= Append(c, m.cols, count, x => x);
                hasW |= Append(w, m.weights, count, x => x);
                Vector2[][] src = { m.uv0, m.uv1, m.uv2_, m.uv3_ };
                for (int k = 0; k < 4; k++) hasU[k] |= Append(u[k], src[k], count, x => x);
                int sub = Math.Min(Math.Max(ci.subMeshIndex, 0), m.subs.Count - 1);
                int[] idx = Array.ConvertAll(m.subs[sub], i => i + baseIndex);
                if (mergeSubMeshes) merged.AddRange(idx); else outSubs.Add(idx);
            }
            if (mergeSubMeshes) outSubs.Add(merged.ToArray());
            if (outSubs.Count == 0) outSubs.Add(new int[0]);
            verts = v.ToArray();
            norms = hasN ? n.ToArray() : new Vector3[0];
            tans = hasT ? tg.ToArray() : new Vector4[0];
            cols = hasC ? c.ToArray() : new Color[0];
            weights = hasW ? w.ToArray() : new BoneWeight[0];
            uv0 = hasU[0] ? u[0].ToArray() : new Vector2[0]; uv1 = hasU[1] ? u[1].ToArray() : new Vector2[0];
            uv2_ = hasU[2] ? u[2].ToArray() : new Vector2[0]; uv3_ = hasU[3] ? u[3].ToArray() : new Vector2[0];
            subs = outSubs;
            topologies = outSubs.ConvertAll(s => MeshTopology.Triangles);
            RecalculateBounds();
        }
        // Appends a channel for `count` vertices, padding with defaults where the source mesh lacks it.
        static bool Append<T>(List<T> dst, T[] src, int count, Func<T, T> map)
        {
            bool has = src.Length == count && count > 0;
            for (int i = 0; i < count; i++) dst.Add(has ? map(src[i]) : default(T));
            return has;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        // As in Unity, reading `mesh` gives this filter its own copy of a shared mesh the first time.
        public Mesh mesh
        {
            get
            {
                if (shared == null) shared = new Mesh { instanceOwner = this };
                else if (shared.instanceOwner != this) { var m = new Mesh { instanceOwner = this }; m.CopyFrom(shared); m.name = shared.name + " Instance"; shared = m; }
                return shared;
            }
            set { shared = value; }
        }
    }
}
