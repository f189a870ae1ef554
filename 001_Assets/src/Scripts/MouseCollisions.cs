/*
 * Singleton that collects every registered MouseCollider: static ones go into a bounds octree
 * sized to the park, and the others into a list scanned on every query. raycast narrows each
 * collider's range to the nearest hit so far, while raycastAll and boxcastAll return one hit per
 * collider that was struck. cleanup drops the instance so the next access builds a fresh octree
 * for the current park.
 */
using System.Collections.Generic;
using UnityEngine;

public class MouseCollisions
{
    private static MouseCollisions __instance;
    public BoundsOctree<MouseCollider> octree;
    private List<MouseCollider> dynamicColliders = new List<MouseCollider>();
    public static MouseCollisions Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new MouseCollisions();
            }

            return __instance;
        }
    }

    private MouseCollisions()
    {
        // Reads GameController.Instance.park, so the first access needs a park; the octree spans
        // the larger of the park's x and z sizes and is centred on the park's middle.
        octree = new BoundsOctree<MouseCollider>(Mathf.Max(GameController.Instance.park.xSize, GameController.Instance.park.zSize), new Vector3(GameController.Instance.park.xSize / 2, GameController.Instance.park.ySize / 2, GameController.Instance.park.zSize / 2), 0.5f, 1f);
    }

    public static void cleanup()
    {
        if (__instance != null)
        {
            __instance.doCleanup();
        }
    }

    public void addCollider(MouseCollider mouseCollider)
    {
        // The same isStatic flag decides removal, so it must not change between add and remove.
        if (mouseCollider.isStatic)
        {
            octree.Add(mouseCollider, mouseCollider.getBounds());
        }
        else
        {
            dynamicColliders.Add(mouseCollider);
        }

    }

    public void removeCollider(MouseCollider mouseCollider)
    {
        if (mouseCollider.isStatic)
        {
            octree.Remove(mouseCollider);
        }
        else
        {
            dynamicColliders.Remove(mouseCollider);
        }
    }

    private void doCleanup()
    {
        __instance = null;
    }

    public MouseCollider.HitInfo raycast(Ray ray, float maxDistance)
    {
        MouseCollider.HitInfo hitInfo = new MouseCollider.HitInfo();
        // Each collider is searched only up to the nearest hit so far; e.g. with maxDistance 100,
        // a hit at 40 limits the next collider to 40, and a hit there at 25 replaces it. With no
        // hit, hitDistance stays at maxDistance.
        hitInfo.hitDistance = maxDistance;

        var collidingWith = octree.GetColliding(ray, maxDistance);

        for (int i = 0; i < collidingWith.Length; i++)
        {
            MouseCollider.HitInfo newHitInfo = collidingWith[i].raycast(ray, hitInfo.hitDistance);
            if (newHitInfo.hitSomething)
            {
                hitInfo = newHitInfo;
            }
        }

        // Dynamic colliders are checked after the octree candidates, with the same shrinking
        // range.
        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            MouseCollider.HitInfo newHitInfo = dynamicColliders[i].raycast(ray, hitInfo.hitDistance);
            if (newHitInfo.hitSomething)
            {
                hitInfo = newHitInfo;
            }
        }

        return hitInfo;
    }

    public MouseCollider.HitInfo[] raycastAll(Ray ray, float maxDistance)
    {
        List<MouseCollider.HitInfo> allHitInfos = new List<MouseCollider.HitInfo>();

        // Each collider gets the full maxDistance, and results come in octree order then list
        // order, not sorted by distance.
        var collidingWith = octree.GetColliding(ray, maxDistance);

        for (int i = 0; i < collidingWith.Length; i++)
        {
            MouseCollider.HitInfo newHitInfo = collidingWith[i].raycast(ray, maxDistance);
            if (newHitInfo.hitSomething)
            {
                allHitInfos.Add(newHitInfo);
            }
        }

        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            MouseCollider.HitInfo newHitInfo = dynamicColliders[i].raycast(ray, maxDistance);
            if (newHitInfo.hitSomething)
            {
                allHitInfos.Add(newHitInfo);
            }
        }

        return allHitInfos.ToArray();
    }

    public MouseCollider.HitInfo[] boxcastAll(Bounds bounds)
    {
        List<MouseCollider.HitInfo> allHitInfos = new List<MouseCollider.HitInfo>();

        // Box hits carry only the object and hitSomething.
        var collidingWith = octree.GetColliding(bounds);

        for (int i = 0; i < collidingWith.Length; i++)
        {
            MouseCollider.HitInfo newHitInfo = collidingWith[i].boxcast(bounds);
            if (newHitInfo.hitSomething)
            {
                allHitInfos.Add(newHitInfo);
            }
        }

        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            MouseCollider.HitInfo newHitInfo = dynamicColliders[i].boxcast(bounds);
            if (newHitInfo.hitSomething)
            {
                allHitInfos.Add(newHitInfo);
            }
        }

        return allHitInfos.ToArray();
    }
}
