/*
 * setMesh stores the arrays and precomputes a local box around the vertices. The world box,
 * collision parts and raycasts are all derived from that data and the given placement. Each group
 * of three indices forms one triangle. Collision parts are only the triangles whose local box
 * meets the region. A raycast returns the nearest triangle hit.
 */
using System.Collections.Generic;
using UnityEngine;

// A triangle mesh given in the object's local space, e.g. a terrain chunk or an extruded track or support.
public class BoundingMesh : BoundingVolume
{
    private Vector3[] vertices = new Vector3[0];
    private int[] indices = new int[0];
    private Bounds localBounds;

    public void setMesh(Vector3[] vertices, int[] indices)
    {
        this.vertices = vertices;
        this.indices = indices;
        // The box starts as a point at the first vertex and grows to take in the rest. An empty
        // mesh gives a zero-size box at the origin.
        localBounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
        for (int i = 1; i < vertices.Length; i++)
        {
            localBounds.Encapsulate(vertices[i]);
        }
    }

    public override Bounds getWorldBounds(Matrix4x4 localToWorld)
    {
        return transformBounds(localToWorld, localBounds);
    }

    public override void getConvexParts(Matrix4x4 localToWorld, Bounds region, List<Collisions.Convex> parts)
    {
        // The region is brought into local space once, so triangles can be rejected without
        // transforming their vertices. Only triangles that pass are transformed to world space.
        Bounds localRegion = transformBounds(localToWorld.inverse, region);
        // A trailing group of fewer than three indices is ignored.
        for (int i = 0; i + 2 < indices.Length; i += 3)
        {
            Vector3 a = vertices[indices[i]];
            Vector3 b = vertices[indices[i + 1]];
            Vector3 c = vertices[indices[i + 2]];
            Bounds triangleBounds = new Bounds(a, Vector3.zero);
            triangleBounds.Encapsulate(b);
            triangleBounds.Encapsulate(c);
            if (triangleBounds.Intersects(localRegion))
            {
                parts.Add(Collisions.Convex.triangle(localToWorld.MultiplyPoint3x4(a), localToWorld.MultiplyPoint3x4(b), localToWorld.MultiplyPoint3x4(c)));
            }
        }
    }

    public override bool raycast(Ray ray, Matrix4x4 localToWorld, out float distance)
    {
        distance = float.MaxValue;
        float boundsDistance;
        // A ray that misses the world box can't hit any triangle, which skips the per-triangle
        // tests.
        if (!getWorldBounds(localToWorld).IntersectRay(ray, out boundsDistance))
        {
            return false;
        }

        for (int i = 0; i + 2 < indices.Length; i += 3)
        {
            float hitDistance;
            if (TriangleRayIntersectionTest.intersects(localToWorld.MultiplyPoint3x4(vertices[indices[i]]), localToWorld.MultiplyPoint3x4(vertices[indices[i + 1]]), localToWorld.MultiplyPoint3x4(vertices[indices[i + 2]]), ray, out hitDistance) && hitDistance < distance)
            {
                distance = hitDistance;
            }
        }

        // The distance is still float.MaxValue exactly when no triangle was hit within that range.
        return distance < float.MaxValue;
    }
}
