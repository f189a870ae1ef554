// Stand-in for the Unity engine (UnityEngine): renderer components. Nothing is drawn; they keep their materials and
// settings, and `bounds` is the world box of what they show. `material` does copy the shared material once, as Unity does.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] mats = new Material[0];
        PropertySheet block = new PropertySheet();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        readonly int createdFrame = Time.frameCount;
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy && Time.frameCount > createdFrame; } } // as a camera draws it: from the frame after the one it was made in

        public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { SetFirst(value); } }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }
        public Material material
        {
            get
            {
                if (mats.Length > 0 && mats[0] != null && mats[0].instanceOwner != this) mats[0] = new Material(mats[0]) { name = mats[0].name + " (Instance)", instanceOwner = this };
                return sharedMaterial;
            }
            set { SetFirst(value); }
        }
        void SetFirst(Material m) { if (mats.Length == 0) mats = new Material[1]; mats[0] = m; }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new PropertySheet(); if (properties != null) block.CopyFrom(properties.sheet); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.sheet.CopyFrom(block); }

        public Bounds bounds
        {
            get
            {
                if (!LocalBounds(out Bounds b, out Matrix4x4 m)) return new Bounds(transform.position, Vector3.zero);
                return Transformed(b, m);
            }
        }
        internal virtual bool LocalBounds(out Bounds b, out Matrix4x4 m) { b = default(Bounds); m = Matrix4x4.identity; return false; }

        internal static Bounds Transformed(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
            Vector3 x = m.MultiplyVector(new Vector3(e.x, 0, 0)), y = m.MultiplyVector(new Vector3(0, e.y, 0)), z = m.MultiplyVector(new Vector3(0, 0, e.z));
            var size = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z)) * 2f;
            return new Bounds(c, size);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds b, out Matrix4x4 m)
        {
            MeshFilter f = GetComponent<MeshFilter>();
            b = f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default(Bounds);
            m = transform.localToWorldMatrix;
            return f != null && f.sharedMesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Bounds local;
        bool localSet;
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get { return localSet || sharedMesh == null ? local : sharedMesh.bounds; } set { local = value; localSet = true; } }
        internal override bool LocalBounds(out Bounds b, out Matrix4x4 m)
        {
            b = localBounds;
            m = (rootBone != null ? rootBone : transform).localToWorldMatrix;
            return sharedMesh != null || localSet;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override bool LocalBounds(out Bounds b, out Matrix4x4 m)
        {
            b = sprite != null ? sprite.bounds : default(Bounds);
            m = transform.localToWorldMatrix;
            return sprite != null;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(value, 0)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i]; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        /// <summary>
        /// These bounds cover only the points and ignore startWidth and endWidth. In Unity they
        /// cover the drawn strip, so they are wider by the line width.
        /// </summary>
        internal override bool LocalBounds(out Bounds b, out Matrix4x4 m)
        {
            b = default(Bounds);
            m = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
            if (points.Length == 0) return false;
            Vector3 lo = points[0], hi = points[0];
            foreach (Vector3 p in points) { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
            b.SetMinMax(lo, hi);
            return true;
        }
    }

    /// <summary>
    /// Adds nothing here, so its bounds are always a zero-size box at the transform position. In
    /// Unity they enclose the emitted particles.
    /// </summary>
    public class ParticleSystemRenderer : Renderer { }
}
