// Stand-in for the Unity engine (UnityEngine): Camera with real projection math (looks along its transform's +z),
// Light, Projector, and CullingGroup computing sphere visibility against its target camera's frustum.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static Camera cachedMain;
        static int cachedFrame = -1;
        float? _aspect;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public Shader replacementShader { get; private set; }
        public string replacementTag { get; private set; }

        public static Camera main
        {
            get
            {
                if (cachedFrame == Time.frameCount && cachedMain != null && cachedMain.isActiveAndEnabled) return cachedMain;
                Camera first = null;
                cachedMain = null;
                foreach (Camera c in allCameras)
                {
                    if (c.gameObject.tag == "MainCamera") { cachedMain = c; break; }
                    if (first == null) first = c;
                }
                // When no active camera has the MainCamera tag, this stub falls back to the
                // lowest-depth active camera (allCameras is sorted by depth). Unity returns null
                // in that case.
                if (cachedMain == null) cachedMain = first;
                cachedFrame = Time.frameCount;
                return cachedMain;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        /// <summary>
        /// UsePlayerSettings always resolves to Forward here. Unity resolves it to the rendering
        /// path set in the project's graphics settings.
        /// </summary>
        public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public float aspect { get { return _aspect ?? (pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f); } set { _aspect = value; } }

        // Nothing is drawn; rendering only refreshes the culling groups that watch this camera.
        public void Render() { CullingGroup.UpdateFor(this); }
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }

        // Camera space: x right, y up, z forward (distance in world units).
        internal Vector3 WorldToLocal(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        float HalfHeightAt(float z) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = WorldToLocal(position);
            float hy = HalfHeightAt(l.z), hx = hy * aspect;
            return new Vector3(0.5f + l.x / (2f * hx), 0.5f + l.y / (2f * hy), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hy = HalfHeightAt(position.z), hx = hy * aspect;
            var l = new Vector3((position.x - 0.5f) * 2f * hx, (position.y - 0.5f) * 2f * hy, position.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : (origin - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        internal bool SphereVisible(Vector3 center, float radius)
        {
            Vector3 l = WorldToLocal(center);
            if (l.z + radius < nearClipPlane || l.z - radius > farClipPlane) return false;
            float ty = orthographic ? 0f : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tx = ty * aspect;
            if (orthographic)
                return Mathf.Abs(l.x) <= orthographicSize * aspect + radius && Mathf.Abs(l.y) <= orthographicSize + radius;
            // signed distances to the four side planes through the eye, inside positive
            return (tx * l.z - Mathf.Abs(l.x)) / Mathf.Sqrt(1f + tx * tx) >= -radius
                && (ty * l.z - Mathf.Abs(l.y)) / Mathf.Sqrt(1f + ty * ty) >= -radius;
        }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float cookieSize = 10f;
    }

    public class Projector : Behaviour
    {
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public bool wasVisible { get; internal set; }
        public bool hasBecomeVisible { get { return isVisible && !wasVisible; } }
        public bool hasBecomeInvisible { get { return !isVisible && wasVisible; } }
    }

    // Visibility is recomputed by UpdateAll() (called by the frame loop) and when the target camera renders.
    public class CullingGroup : IDisposable
    {
        static readonly List<CullingGroup> live = new List<CullingGroup>();
        BoundingSphere[] spheres = new BoundingSphere[0];
        bool[] visible = new bool[0];
        int count;

        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged;
        public Camera targetCamera;

        public CullingGroup() { live.Add(this); }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array ?? new BoundingSphere[0];
            Array.Resize(ref visible, spheres.Length);
            count = Math.Min(count, spheres.Length);
        }
        public void SetBoundingSphereCount(int count) { this.count = Mathf.Clamp(count, 0, spheres.Length); }
        public void EraseSwapBack(int index)
        {
            if (index < 0 || index >= count) return;
            count--;
            spheres[index] = spheres[count];
            visible[index] = visible[count];
            visible[count] = false;
        }
        public bool IsVisible(int index) { return index >= 0 && index < count && visible[index]; }
        public void Dispose() { live.Remove(this); onStateChanged = null; targetCamera = null; }

        public static void UpdateAll() { foreach (CullingGroup g in live.ToArray()) g.Update(); }
        internal static void UpdateFor(Camera camera) { foreach (CullingGroup g in live.ToArray()) if (g.targetCamera == camera) g.Update(); }

        void Update()
        {
            Camera cam = targetCamera;
            if (cam == null) return;
            bool camOn = cam.isActiveAndEnabled;
            for (int i = 0; i < count; i++)
            {
                bool now = camOn && cam.SphereVisible(spheres[i].position, spheres[i].radius), was = visible[i];
                if (now == was) continue;
                visible[i] = now;
                onStateChanged?.Invoke(new CullingGroupEvent { index = i, isVisible = now, wasVisible = was });
            }
        }
    }
}
