using System.Collections.Generic;
using UnityEngine;

// A box given in local space (the object's, or a place of its own once manually positioned).
public class BoundingBox : BoundingVolume
{
    [SerializeField]
    private Bounds __bounds = new Bounds(Vector3.zero, Vector3.one);
    private bool manuallyPositioned;
    private Vector3 manualPosition;
    private Quaternion manualRotation = Quaternion.identity;

    public Bounds bounds
    {
        get { return __bounds; }
    }

    public void setBounds(Bounds bounds)
    {
        __bounds = bounds;
    }

    // from now on the box stays where setPosition puts it instead of following the transform
    public void setManuallyPositioned()
    {
        manuallyPositioned = true;
        manualPosition = transform.position;
        manualRotation = transform.rotation;
    }

    public void setPosition(Vector3 position, Quaternion rotation)
    {
        manualPosition = position;
        manualRotation = rotation;
    }

    public override Matrix4x4 getLocalToWorld()
    {
        return manuallyPositioned ? Matrix4x4.TRS(manualPosition, manualRotation, Vector3.one) : base.getLocalToWorld();
    }

    public override Bounds getWorldBounds(Matrix4x4 localToWorld)
    {
        return transformBounds(localToWorld, __bounds);
    }

    public override void getConvexParts(Matrix4x4 localToWorld, Bounds region, List<Collisions.Convex> parts)
    {
        parts.Add(Collisions.Convex.box(localToWorld, __bounds));
    }

    public override bool raycast(Ray ray, Matrix4x4 localToWorld, out float distance)
    {
        // in local space the ray's direction gets the length of one world unit
        Matrix4x4 worldToLocal = localToWorld.inverse;
        Vector3 direction = worldToLocal.MultiplyVector(ray.direction);
        bool hit = __bounds.IntersectRay(new Ray(worldToLocal.MultiplyPoint3x4(ray.origin), direction), out distance);
        distance /= direction.magnitude;
        return hit;
    }

    public bool contains(Vector3 point)
    {
        return __bounds.Contains(getLocalToWorld().inverse.MultiplyPoint3x4(point));
    }
}
