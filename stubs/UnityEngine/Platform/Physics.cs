// Stand-in for the Unity engine (UnityEngine): Physics queries with real ray tests against the scene's colliders
// (oriented boxes, spheres, mesh triangles); Rigidbody, joints and forces hold their values (no simulation step).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
            }
            return any;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask))
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
        }

        // Slab test of a ray against an axis-aligned box; t is in units of d. Origins inside the box do not hit (as in Unity).
        internal static bool CastBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT, out float t, out Vector3 n)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            t = 0f; n = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; n = Vector3.zero; n[i] = d[i] > 0f ? -1f : 1f; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || tmin > maxT) return false;
            t = tmin;
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            float t; Vector3 n;
            if (!Cast(ray, maxDistance, out t, out n)) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
            return true;
        }

        // World-space axis-aligned bounds of the collider's local box.
        internal virtual Bounds WorldBounds()
        {
            Bounds local;
            if (!LocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = local.extents;
            var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        // The ray goes into local space; its unit direction is transformed without normalising, so t stays a world distance.
        internal virtual bool Cast(Ray ray, float maxT, out float t, out Vector3 normal)
        {
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 n;
            normal = Vector3.zero;
            if (!LocalCast(w2l.MultiplyPoint3x4(ray.origin), w2l.MultiplyVector(ray.direction), maxT, out t, out n)) return false;
            normal = w2l.transpose.MultiplyVector(n).normalized;
            return true;
        }

        internal virtual bool LocalBounds(out Bounds b) { b = default(Bounds); return false; }
        internal virtual bool LocalCast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 n)
        {
            Bounds b; t = 0f; n = Vector3.zero;
            return LocalBounds(out b) && Physics.CastBox(o, d, b.min, b.max, maxT, out t, out n);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override bool LocalBounds(out Bounds b) { b = new Bounds(center, size); return true; }
    }

    // A sphere stays a sphere under non-uniform scale (the radius uses the largest axis), so it is tested in world space.
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override Bounds WorldBounds() { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }

        internal override bool Cast(Ray ray, float maxT, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
            float r = WorldRadius, bq = Vector3.Dot(oc, ray.direction), cq = oc.sqrMagnitude - r * r, disc = bq * bq - cq;
            if (cq < 0f || disc < 0f) return false;
            t = -bq - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxT) return false;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The value is only stored: the ray test below always uses the triangles. Unity tests a
        /// convex MeshCollider against the mesh's convex hull.
        /// </summary>
        public bool convex;

        internal override bool LocalBounds(out Bounds b)
        {
            b = sharedMesh != null ? sharedMesh.bounds : default(Bounds);
            return sharedMesh != null;
        }

        // Bounds first, then every triangle (Moller-Trumbore), nearest front or back face.
        internal override bool LocalCast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Bounds b; float bt; Vector3 bn;
            if (!LocalBounds(out b)) return false;
            bool inside = o.x >= b.min.x && o.y >= b.min.y && o.z >= b.min.z && o.x <= b.max.x && o.y <= b.max.y && o.z <= b.max.z;
            if (!inside && !Physics.CastBox(o, d, b.min, b.max, maxT, out bt, out bn)) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            bool hit = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a, p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = o - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) * inv, w = Vector3.Dot(d, q) * inv;
                if (u < 0f || w < 0f || u + w > 1f) continue;
                float tt = Vector3.Dot(e2, q) * inv;
                if (tt < 0f || tt > maxT || (hit && tt >= t)) continue;
                t = tt; hit = true;
                n = Vector3.Cross(e1, e2);
                // Back faces count as hits, with the normal flipped to face the ray. By default
                // (Physics.queriesHitBackfaces false) Unity does not report back faces of a
                // non-convex mesh.
                if (Vector3.Dot(n, d) > 0f) n = -n;
            }
            return hit;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public float maxAngularVelocity = 7f;

        // Torque over one fixed step, with the inertia taken as the mass (no shape tensor).
        public void AddTorque(Vector3 torque)
        {
            if (isKinematic) return;
            // angularVelocity changes at once here. Unity applies a ForceMode.Force torque during
            // the next physics step.
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + torque * (Time.fixedDeltaTime / mass), maxAngularVelocity);
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
        public Vector3 relativeVelocity;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 connectedAnchor;
        public bool enableCollision;
    }

    public class SpringJoint : Joint
    {
        public float spring = 2f;
        public float damper = 0.2f;
        public float maxDistance;
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force;
    }
}
