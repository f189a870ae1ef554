/*
 * Möller–Trumbore test: it solves for the barycentric coordinates u and v and the distance along
 * the ray in one pass, and keeps back faces because only the determinant's size is tested.
 */
using UnityEngine;

// Where a ray passes through a triangle (either side of it).
public static class TriangleRayIntersectionTest
{
    public static bool intersects(Vector3 v1, Vector3 v2, Vector3 v3, Ray ray, out float distance)
    {
        distance = 0f;
        Vector3 edge1 = v2 - v1;
        Vector3 edge2 = v3 - v1;
        Vector3 p = Vector3.Cross(ray.direction, edge2);
        float determinant = Vector3.Dot(edge1, p);
        if (Mathf.Abs(determinant) < 1e-8f)
        {
            // ray runs parallel to the triangle
            return false;
        }

        float inverse = 1f / determinant;
        Vector3 s = ray.origin - v1;
        float u = Vector3.Dot(s, p) * inverse;
        if (u < 0f || u > 1f)
        {
            return false;
        }

        Vector3 q = Vector3.Cross(s, edge1);
        float v = Vector3.Dot(ray.direction, q) * inverse;
        if (v < 0f || u + v > 1f)
        {
            return false;
        }

        distance = Vector3.Dot(edge2, q) * inverse;
        // A hit behind the ray's origin returns false, and its negative distance is left in the
        // out parameter.
        return distance >= 0f;
    }
}
