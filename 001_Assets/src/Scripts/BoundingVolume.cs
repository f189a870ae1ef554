using System;
using System.Collections.Generic;
using UnityEngine;

// A shape registered with Collisions for as long as it exists: the space an object takes up (Buildvolume),
// the space of a support (Support) or the terrain's surface (Terrain). Its local space follows the
// transform unless a subclass places it otherwise.
public abstract class BoundingVolume : MonoBehaviour
{
    [Flags]
    public enum Layers
    {
        Buildvolume = 1 << 0,
        Support = 1 << 1,
        Terrain = 1 << 2
    }

    public Layers layers;

    private Collisions registeredAt;

    protected virtual void Awake()
    {
        registeredAt = Collisions.Instance;
        registeredAt.add(this);
    }

    protected virtual void OnDestroy()
    {
        unregister();
    }

    public void unregister()
    {
        if (registeredAt != null)
        {
            registeredAt.remove(this);
            registeredAt = null;
        }
    }

    public bool hasMask(Layers mask)
    {
        return (layers & mask) != 0;
    }

    public virtual Matrix4x4 getLocalToWorld()
    {
        return transform.localToWorldMatrix;
    }

    // axis aligned world box around the volume when placed by localToWorld
    public abstract Bounds getWorldBounds(Matrix4x4 localToWorld);

    // the convex parts of the placed volume that may reach into the world box region
    public abstract void getConvexParts(Matrix4x4 localToWorld, Bounds region, List<Collisions.Convex> parts);

    // distance along the ray to where it first meets the placed volume
    public abstract bool raycast(Ray ray, Matrix4x4 localToWorld, out float distance);

    protected static Bounds transformBounds(Matrix4x4 matrix, Bounds bounds)
    {
        Vector3 e = bounds.extents;
        Vector3 x = matrix.MultiplyVector(new Vector3(e.x, 0, 0));
        Vector3 y = matrix.MultiplyVector(new Vector3(0, e.y, 0));
        Vector3 z = matrix.MultiplyVector(new Vector3(0, 0, e.z));
        Vector3 extents = new Vector3(
            Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
            Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
            Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        return new Bounds(matrix.MultiplyPoint3x4(bounds.center), extents * 2f);
    }
}
