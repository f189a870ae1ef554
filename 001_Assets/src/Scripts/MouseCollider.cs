/*
 * Stores a local-space triangle mesh and its bounds for mouse picking, registering with
 * MouseCollisions on Start and unregistering when destroyed. raycast tests the transformed bounds
 * first, then every triangle in world space, and keeps the nearest hit within range. boxcast
 * reports whether any triangle overlaps an axis-aligned box. isStatic is copied from the
 * GameObject on Start and decides how MouseCollisions stores the collider.
 */
using UnityEngine;

public class MouseCollider : MonoBehaviour
{
    [SerializeField] private Vector3[] vertices;
    [SerializeField] private int[] triangles;
    public Bounds bounds;

    public bool isStatic { get; private set; }

    private void Start()
    {
        if (vertices == null)
        {
            // Without mesh data the collider never registers.
            return;
        }

        this.isStatic = this.gameObject.isStatic;

        MouseCollisions.Instance.addCollider(this);
    }

    private void OnDestroy()
    {
        // While the game quits, removal from MouseCollisions is skipped.
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        MouseCollisions.Instance.removeCollider(this);
    }

    public void setMesh(Mesh mesh)
    {
        vertices = mesh.vertices;
        triangles = mesh.triangles;
        bounds = mesh.bounds;
    }

    public struct HitInfo
    {
        public bool hitSomething;
        public GameObject hitObject;
        public Vector3 hitPosition;
        public Vector3 hitNormal;
        public float hitDistance;
    }

    public HitInfo raycast(Ray ray, float maxDistance)
    {
        HitInfo hitInfo = new HitInfo();
        // Starting at MaxValue lets the first triangle within maxDistance win; a miss returns this
        // value with hitSomething false.
        hitInfo.hitDistance = float.MaxValue;

        float hitDistance;
        // A cheap bounds test rejects the ray before any triangle work, including when the ray
        // reaches the bounds only beyond maxDistance.
        if (!this.isActiveAndEnabled || !this.transform.TransformBounds(bounds).IntersectRay(ray, out hitDistance) || hitDistance > maxDistance)
        {
            return hitInfo;
        }

        // triangles holds index triples into vertices, one triple per triangle.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            var v1 = transform.TransformPoint(vertices[triangles[i]]);
            var v2 = transform.TransformPoint(vertices[triangles[i + 1]]);
            var v3 = transform.TransformPoint(vertices[triangles[i + 2]]);

            float newHitDistance;
            if (TriangleRayIntersectionTest.intersects(v1, v2, v3, ray, out newHitDistance))
            {
                if (newHitDistance > maxDistance)
                {
                    continue;
                }

                // Keeps the nearest hit; a hit at equal distance replaces the previous one.
                if (newHitDistance > hitInfo.hitDistance)
                {
                    continue;
                }

                // The normal follows the triangle's winding, from cross(v3 - v2, v1 - v2).
                var normal = Vector3.Cross(v3 - v2, v1 - v2).normalized;

                hitInfo.hitDistance = newHitDistance;
                hitInfo.hitPosition = ray.GetPoint(newHitDistance);
                hitInfo.hitNormal = normal;

                hitInfo.hitObject = this.gameObject;
                hitInfo.hitSomething = true;
            }
        }

        return hitInfo;
    }

    public HitInfo boxcast(Bounds castBounds)
    {
        HitInfo hitInfo = new HitInfo();

        if (!this.isActiveAndEnabled || !this.transform.TransformBounds(bounds).Intersects(castBounds))
        {
            return hitInfo;
        }

        // Stops at the first overlapping triangle; distance, position and normal stay at their
        // defaults.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            var v1 = transform.TransformPoint(vertices[triangles[i]]);
            var v2 = transform.TransformPoint(vertices[triangles[i + 1]]);
            var v3 = transform.TransformPoint(vertices[triangles[i + 2]]);

            if (TriangleBoxIntersectionTest.intersects(castBounds.center, castBounds.extents, v1, v2, v3))
            {
                hitInfo.hitObject = this.gameObject;
                hitInfo.hitSomething = true;
                break;
            }
        }

        return hitInfo;
    }

    public Bounds getBounds()
    {
        return transform.TransformBounds(bounds);
    }
}
