using UnityEngine;

// Whether a triangle and an axis aligned box overlap: they do unless one of the box's face normals,
// the triangle's normal or a cross product of a box edge and a triangle edge separates them.
public static class TriangleBoxIntersectionTest
{
    private static readonly Vector3[] boxAxes = { Vector3.right, Vector3.up, Vector3.forward };

    public static bool intersects(Vector3 boxCenter, Vector3 boxHalfSize, Vector3 v1, Vector3 v2, Vector3 v3)
    {
        Vector3 a = v1 - boxCenter;
        Vector3 b = v2 - boxCenter;
        Vector3 c = v3 - boxCenter;
        Vector3 e1 = b - a;
        Vector3 e2 = c - b;
        Vector3 e3 = a - c;

        for (int i = 0; i < 3; i++)
        {
            Vector3 axis = boxAxes[i];
            if (separates(axis, a, b, c, boxHalfSize) ||
                separates(Vector3.Cross(axis, e1), a, b, c, boxHalfSize) ||
                separates(Vector3.Cross(axis, e2), a, b, c, boxHalfSize) ||
                separates(Vector3.Cross(axis, e3), a, b, c, boxHalfSize))
            {
                return false;
            }
        }

        return !separates(Vector3.Cross(e1, e2), a, b, c, boxHalfSize);
    }

    private static bool separates(Vector3 axis, Vector3 a, Vector3 b, Vector3 c, Vector3 halfSize)
    {
        float pa = Vector3.Dot(a, axis);
        float pb = Vector3.Dot(b, axis);
        float pc = Vector3.Dot(c, axis);
        float radius = halfSize.x * Mathf.Abs(axis.x) + halfSize.y * Mathf.Abs(axis.y) + halfSize.z * Mathf.Abs(axis.z);
        return Mathf.Min(pa, Mathf.Min(pb, pc)) > radius || Mathf.Max(pa, Mathf.Max(pb, pc)) < -radius;
    }
}
