/*
 * VisuallyInterestingObjectsManager is a lazily created singleton that keeps a duplicate-free list
 * of registered objects. It answers range queries by scanning that list in registration order.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisuallyInterestingObjectsManager : MonoBehaviour
{
    private static VisuallyInterestingObjectsManager __instance;
    private List<VisuallyInterestingObject> visuallyInterestingObjects = new List<VisuallyInterestingObject>();

    /// <summary>
    /// A new host GameObject and component are made whenever there is no instance, including after
    /// the previous one has been destroyed.
    /// </summary>
    public static VisuallyInterestingObjectsManager Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject go = new GameObject("VisuallyInterestingObjectsManager");
                __instance = go.AddComponent<VisuallyInterestingObjectsManager>();
            }
            return __instance;
        }
    }

    public void addObject(VisuallyInterestingObject visuallyInterestingObject)
    {
        if (!visuallyInterestingObjects.Contains(visuallyInterestingObject))
        {
            visuallyInterestingObjects.Add(visuallyInterestingObject);
        }
    }

    public void removeObject(VisuallyInterestingObject visuallyInterestingObject)
    {
        visuallyInterestingObjects.Remove(visuallyInterestingObject);
    }

    /// <summary>
    /// The caller's list is cleared and then filled with objects strictly inside range, comparing
    /// squared distances. With range 5 the limit is 25, so an object exactly 5 away is left out.
    /// The scan stops once limit matches are collected. Because the check comes after adding, a
    /// limit of 0 or less still returns the first match.
    /// </summary>
    public void getNearbyObjects(List<VisuallyInterestingObject> nearbyObjects, Vector3 position, float range, int limit = int.MaxValue)
    {
        nearbyObjects.Clear();
        float rangeSqr = range * range;
        for (int i = 0; i < visuallyInterestingObjects.Count; i++)
        {
            if ((position - visuallyInterestingObjects[i].transform.position).sqrMagnitude < rangeSqr)
            {
                nearbyObjects.Add(visuallyInterestingObjects[i]);
                if (nearbyObjects.Count >= limit)
                {
                    return;
                }
            }
        }
    }
}
