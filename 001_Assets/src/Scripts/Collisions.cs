using System.Collections.Generic;
using UnityEngine;

// Knows every BoundingVolume of the park and finds the ones of some layers that a volume, a box, a ray or a point
// meets. Shapes that only touch (like the blocks of neighbouring tiles) don't collide. A volume never collides with
// volumes of its own parents or children, and volumes of previews (ghosts) are not found.
public class Collisions
{
    // a convex part of a volume in world space: its corners, face normals and edge directions
    public class Convex
    {
        public Vector3[] corners;
        public Vector3[] normals;
        public Vector3[] edges;

        public static Convex box(Matrix4x4 localToWorld, Bounds bounds)
        {
            Vector3[] corners = new Vector3[8];
            Vector3 min = bounds.min, max = bounds.max;
            for (int i = 0; i < 8; i++)
            {
                corners[i] = localToWorld.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
            }
            Vector3[] edges = { corners[1] - corners[0], corners[2] - corners[0], corners[4] - corners[0] };
            Vector3[] normals = { Vector3.Cross(edges[1], edges[2]), Vector3.Cross(edges[2], edges[0]), Vector3.Cross(edges[0], edges[1]) };
            return new Convex { corners = corners, normals = normals, edges = edges };
        }

        public static Convex triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3[] edges = { b - a, c - b, a - c };
            return new Convex { corners = new[] { a, b, c }, normals = new[] { Vector3.Cross(edges[0], edges[1]) }, edges = edges };
        }
    }

    // how deep shapes have to reach into each other to collide
    private const float touchTolerance = 0.001f;

    private static Collisions __instance;
    private List<BoundingVolume> volumes = new List<BoundingVolume>();
    private List<Convex> shapeParts = new List<Convex>();
    private List<Convex> otherParts = new List<Convex>();

    public static Collisions Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new Collisions();
            }

            return __instance;
        }
    }

    public static void cleanup()
    {
        __instance = null;
    }

    public void add(BoundingVolume volume)
    {
        volumes.Add(volume);
    }

    public void remove(BoundingVolume volume)
    {
        volumes.Remove(volume);
    }

    // the objects whose volumes of the layers the volume collides with (where it is now, or if it stood at position)
    public void getColliding(List<GameObject> result, BoundingVolume volume, BoundingVolume.Layers layers)
    {
        result.Clear();
        find(layers, volume, volume.getLocalToWorld(), new Bounds(), result);
    }

    public void getColliding(List<GameObject> result, BoundingVolume volume, BoundingVolume.Layers layers, Vector3 position, Quaternion rotation)
    {
        result.Clear();
        find(layers, volume, Matrix4x4.TRS(position, rotation, volume.transform.lossyScale), new Bounds(), result);
    }

    // the objects whose volumes of the layers reach into the world box
    public void getColliding(List<GameObject> result, Bounds bounds, BoundingVolume.Layers layers)
    {
        result.Clear();
        find(layers, null, Matrix4x4.identity, bounds, result);
    }

    // the first object with a volume of the layers inside the box given relative to position, or null
    public GameObject check(Bounds bounds, BoundingVolume.Layers layers, Vector3 position)
    {
        bounds.center += position;
        BoundingVolume hit = find(layers, null, Matrix4x4.identity, bounds, null);
        return hit != null ? hit.gameObject : null;
    }

    public bool check(BoundingVolume volume, BoundingVolume.Layers layers)
    {
        return find(layers, volume, volume.getLocalToWorld(), new Bounds(), null) != null;
    }

    // the nearest object with a visible volume of the layers the ray meets within maxDistance,
    // leaving out the volumes of ignore and its children
    public GameObject check(Ray ray, BoundingVolume.Layers layers, Transform ignore, float maxDistance)
    {
        float distance;
        BoundingVolume hit = raycast(ray, layers, ignore, maxDistance, out distance);
        return hit != null ? hit.gameObject : null;
    }

    // the nearest object below the mouse ray that takes up building space
    public GameObject checkSelectables(Ray ray, out float distance)
    {
        BoundingVolume hit = raycast(ray, BoundingVolume.Layers.Buildvolume, null, float.MaxValue, out distance);
        return hit != null ? hit.gameObject : null;
    }

    // the world box around a visible bounding box of the layers that contains the point
    public Bounds? getBoundingBoxThisPointIsIn(Vector3 point, BoundingVolume.Layers layers)
    {
        for (int i = 0; i < volumes.Count; i++)
        {
            BoundingBox box = volumes[i] as BoundingBox;
            if (box != null && box.hasMask(layers) && box.gameObject.activeInHierarchy && box.contains(point) && !isPreview(box))
            {
                return box.getWorldBounds(box.getLocalToWorld());
            }
        }

        return null;
    }

    // volumes of the layers overlapping the shape (a volume placed by placement, or else the world box);
    // all of them are added to result if given, else the first one is returned
    private BoundingVolume find(BoundingVolume.Layers layers, BoundingVolume shape, Matrix4x4 placement, Bounds box, List<GameObject> result)
    {
        Bounds shapeBounds = shape != null ? shape.getWorldBounds(placement) : box;
        for (int i = 0; i < volumes.Count; i++)
        {
            BoundingVolume other = volumes[i];
            if (other == shape || !other.hasMask(layers))
            {
                continue;
            }

            Matrix4x4 otherPlacement = other.getLocalToWorld();
            Bounds otherBounds = other.getWorldBounds(otherPlacement);
            Bounds region;
            if (!overlap(shapeBounds, otherBounds, out region) || shape != null && related(shape.transform, other.transform) || isPreview(other))
            {
                continue;
            }

            shapeParts.Clear();
            otherParts.Clear();
            if (shape != null)
            {
                shape.getConvexParts(placement, region, shapeParts);
            }
            else
            {
                shapeParts.Add(Convex.box(Matrix4x4.identity, box));
            }
            other.getConvexParts(otherPlacement, region, otherParts);

            if (!anyOverlap(shapeParts, otherParts))
            {
                continue;
            }
            if (result == null)
            {
                return other;
            }
            if (!result.Contains(other.gameObject))
            {
                result.Add(other.gameObject);
            }
        }

        return null;
    }

    private BoundingVolume raycast(Ray ray, BoundingVolume.Layers layers, Transform ignore, float maxDistance, out float distance)
    {
        BoundingVolume nearest = null;
        distance = float.MaxValue;
        for (int i = 0; i < volumes.Count; i++)
        {
            BoundingVolume other = volumes[i];
            float hitDistance;
            if (other.hasMask(layers) && other.gameObject.activeInHierarchy && (ignore == null || !other.transform.IsChildOf(ignore)) &&
                other.raycast(ray, other.getLocalToWorld(), out hitDistance) && hitDistance <= maxDistance && hitDistance < distance && !isPreview(other))
            {
                nearest = other;
                distance = hitDistance;
            }
        }

        return nearest;
    }

    private static bool related(Transform a, Transform b)
    {
        return a.IsChildOf(b) || b.IsChildOf(a);
    }

    private static bool isPreview(BoundingVolume volume)
    {
        SerializedMonoBehaviour owner = volume.GetComponentInParent<SerializedMonoBehaviour>(true);
        return owner != null && owner.isPreview;
    }

    // whether two world boxes meet, and the (slightly grown) box they share
    private static bool overlap(Bounds a, Bounds b, out Bounds region)
    {
        Vector3 min = Vector3.Max(a.min, b.min);
        Vector3 max = Vector3.Min(a.max, b.max);
        region = new Bounds();
        region.SetMinMax(min - Vector3.one * touchTolerance, max + Vector3.one * touchTolerance);
        return max.x >= min.x && max.y >= min.y && max.z >= min.z;
    }

    private static bool anyOverlap(List<Convex> a, List<Convex> b)
    {
        for (int i = 0; i < a.Count; i++)
        {
            for (int j = 0; j < b.Count; j++)
            {
                if (overlap(a[i], b[j]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    // separating axis test: the parts overlap unless their projections onto one of the candidate axes don't
    private static bool overlap(Convex a, Convex b)
    {
        if (separates(Vector3.right, a, b) || separates(Vector3.up, a, b) || separates(Vector3.forward, a, b))
        {
            return false;
        }
        for (int i = 0; i < a.normals.Length; i++)
        {
            if (separates(a.normals[i], a, b))
            {
                return false;
            }
        }
        for (int i = 0; i < b.normals.Length; i++)
        {
            if (separates(b.normals[i], a, b))
            {
                return false;
            }
        }
        for (int i = 0; i < a.edges.Length; i++)
        {
            for (int j = 0; j < b.edges.Length; j++)
            {
                if (separates(Vector3.Cross(a.edges[i], b.edges[j]), a, b))
                {
                    return false;
                }
            }
        }

        // flat parts lying in one plane are told apart by the edge normals within that plane
        return !separatesInPlane(a, a, b) && !separatesInPlane(b, a, b);
    }

    private static bool separatesInPlane(Convex flat, Convex a, Convex b)
    {
        if (flat.normals.Length != 1)
        {
            return false;
        }
        for (int i = 0; i < flat.edges.Length; i++)
        {
            if (separates(Vector3.Cross(flat.normals[0], flat.edges[i]), a, b))
            {
                return true;
            }
        }

        return false;
    }

    private static bool separates(Vector3 axis, Convex a, Convex b)
    {
        float length = axis.magnitude;
        if (length < 1e-6f)
        {
            return false;
        }
        axis /= length;

        float minA, maxA, minB, maxB;
        project(a.corners, axis, out minA, out maxA);
        project(b.corners, axis, out minB, out maxB);
        return maxA - minB <= touchTolerance || maxB - minA <= touchTolerance;
    }

    private static void project(Vector3[] corners, Vector3 axis, out float min, out float max)
    {
        min = max = Vector3.Dot(corners[0], axis);
        for (int i = 1; i < corners.Length; i++)
        {
            float p = Vector3.Dot(corners[i], axis);
            min = Mathf.Min(min, p);
            max = Mathf.Max(max, p);
        }
    }
}
