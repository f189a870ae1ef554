using System.Linq;
using UnityEngine;
using UnityEngine.UI;

// Helpers on engine and system types.
public static class ExtensionMethods
{
    // angle in degrees from v1 to v2, positive when turning clockwise around n
    public static float AngleSigned(this Vector3 v1, Vector3 v2, Vector3 n)
    {
        return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
    }

    public static Vector3 RotateAroundPivot(this Vector3 point, Vector3 pivot, Quaternion rotation)
    {
        return rotation * (point - pivot) + pivot;
    }

    // the center of the tile the position lies on, at the nearest height level
    public static Vector3 RoundToTile(this Vector3 position)
    {
        return new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + 0.5f, Mathf.RoundToInt(position.y), Mathf.FloorToInt(position.z + 0.0001f) + 0.5f);
    }

    public static float NextFloat(this System.Random random, float min, float max)
    {
        return min + (float)random.NextDouble() * (max - min);
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    // the first descendant with the given name (depth first), or null
    public static Transform FindRecursive(this Transform transform, string name)
    {
        foreach (Transform child in transform)
        {
            if (child.name == name)
            {
                return child;
            }

            Transform found = child.FindRecursive(name);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    // axis aligned world space box around a box given in the transform's local space
    public static Bounds TransformBounds(this Transform transform, Bounds localBounds)
    {
        Vector3 center = transform.TransformPoint(localBounds.center);
        Vector3 e = localBounds.extents;
        Vector3 x = transform.TransformVector(new Vector3(e.x, 0, 0));
        Vector3 y = transform.TransformVector(new Vector3(0, e.y, 0));
        Vector3 z = transform.TransformVector(new Vector3(0, 0, e.z));
        Vector3 extents = new Vector3(
            Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
            Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
            Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        return new Bounds(center, extents * 2f);
    }

    // world space box around all renderers of the object and its children
    public static Bounds GetRecursiveBounds(this GameObject gameObject)
    {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            return new Bounds(gameObject.transform.position, Vector3.zero);
        }

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }

    // moves a screen space rect back inside the screen if it sticks out
    public static void ClampToScreenBounds(this RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Vector3 offset = Vector3.zero;
        offset.x = corners[0].x < 0f ? -corners[0].x : Mathf.Min(0f, Screen.width - corners[2].x);
        offset.y = corners[0].y < 0f ? -corners[0].y : Mathf.Min(0f, Screen.height - corners[2].y);
        rectTransform.position += offset;
    }

    public static Toggle GetActive(this ToggleGroup toggleGroup)
    {
        return toggleGroup.ActiveToggles().FirstOrDefault();
    }

    // whether the layer plays the state (full path or short name hash); the animator switches states at once
    public static bool IsInOrTransitioningToState(this Animator animator, int layerIndex, int stateHash)
    {
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layerIndex);
        return info.fullPathHash == stateHash || info.shortNameHash == stateHash;
    }

    public static bool IsInOrTransitioningToTaggedState(this Animator animator, int layerIndex, int tagHash)
    {
        return animator.GetCurrentAnimatorStateInfo(layerIndex).tagHash == tagHash;
    }
}
