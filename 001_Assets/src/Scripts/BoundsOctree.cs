/*
 * Add first grows the root until the object's bounds fit its loose box. It then walks down,
 * splitting full leaves, and stores the object at the deepest node whose loose box still holds it.
 * Queries descend from the root, skip nodes whose loose box misses the query, and test each stored
 * object by its own bounds. Remove searches the whole tree depth first.
 */
using System.Collections.Generic;
using UnityEngine;

// A loose octree of objects with axis aligned bounds. Each node keeps the objects that fit into its box
// (grown by the looseness factor) but into none of its eight children; the tree grows when an object
// lies outside of it. Finds the objects whose bounds a box or a ray touches.
public class BoundsOctree<T>
{
    /// <summary>
    /// A leaf splits once it already holds this many objects, unless its children would be smaller
    /// than minNodeSize.
    /// </summary>
    private const int maxObjectsPerNode = 8;

    private class Node
    {
        public Vector3 center;
        /// <summary>
        /// This is the side of the node's tight cube. Children halve it and grow doubles it.
        /// </summary>
        public float baseLength;
        public Bounds looseBounds;
        public List<T> objects = new List<T>();
        public List<Bounds> objectBounds = new List<Bounds>();
        public Node[] children;

        public Node(Vector3 center, float baseLength, float looseness)
        {
            this.center = center;
            this.baseLength = baseLength;
            // Example: baseLength 16 with looseness 1.5 gives a loose cube of side 24 around the
            // center.
            looseBounds = new Bounds(center, Vector3.one * (baseLength * looseness));
        }
    }

    private Node root;
    private float minNodeSize;
    private float looseness;

    public BoundsOctree(float initialWorldSize, Vector3 initialWorldPos, float minNodeSize, float looseness)
    {
        // Capping by the world size keeps the starting root able to split.
        this.minNodeSize = Mathf.Min(minNodeSize, initialWorldSize);
        // Looseness is kept between 1, which gives tight cubes, and 2.
        this.looseness = Mathf.Clamp(looseness, 1f, 2f);
        root = new Node(initialWorldPos, initialWorldSize, this.looseness);
    }

    public void Add(T obj, Bounds objBounds)
    {
        // Each grow doubles the root, so 20 attempts reach 2^20 times the original size before
        // giving up.
        for (int grown = 0; !fits(root, objBounds); grown++)
        {
            if (grown >= 20)
            {
                Debug.LogError("BoundsOctree: object too far away to be added: " + objBounds);
                return;
            }
            grow(objBounds.center - root.center);
        }

        insert(root, obj, objBounds);
    }

    public bool Remove(T obj)
    {
        return remove(root, obj);
    }

    public T[] GetColliding(Bounds checkBounds)
    {
        List<T> result = new List<T>();
        collect(root, checkBounds, result);
        return result.ToArray();
    }

    public T[] GetColliding(Ray checkRay, float maxDistance)
    {
        List<T> result = new List<T>();
        collect(root, checkRay, maxDistance, result);
        return result.ToArray();
    }

    private static bool fits(Node node, Bounds b)
    {
        Bounds outer = node.looseBounds;
        // The bounds fit when both their min and max corners lie in the loose box.
        return outer.Contains(b.min) && outer.Contains(b.max);
    }

    private static int childIndex(Node node, Vector3 position)
    {
        // Bit 0 means the x side, bit 1 the y side and bit 2 the z side, and a coordinate equal to
        // the center counts as the low side. Example: center (0,0,0) and point (1,-1,1) give 1|0|4
        // = 5.
        return (position.x <= node.center.x ? 0 : 1) | (position.y <= node.center.y ? 0 : 2) | (position.z <= node.center.z ? 0 : 4);
    }

    private Node createChild(Node node, int index)
    {
        float offset = node.baseLength / 4f;
        // Example: base 16 at the origin gives child 5 the center (4,-4,4) and base 8.
        Vector3 center = node.center + new Vector3((index & 1) == 0 ? -offset : offset, (index & 2) == 0 ? -offset : offset, (index & 4) == 0 ? -offset : offset);
        return new Node(center, node.baseLength / 2f, looseness);
    }

    private void insert(Node node, T obj, Bounds b)
    {
        while (true)
        {
            if (node.children == null)
            {
                // The object stays in this leaf while it has room, or when splitting would go
                // below minNodeSize.
                if (node.objects.Count < maxObjectsPerNode || node.baseLength / 2f < minNodeSize)
                {
                    break;
                }
                split(node);
            }

            // Only the child holding the object's center is tried. If the object's bounds spill
            // out of that child's loose box, the object stays at the current node.
            Node child = node.children[childIndex(node, b.center)];
            if (!fits(child, b))
            {
                break;
            }
            node = child;
        }

        node.objects.Add(obj);
        node.objectBounds.Add(b);
    }

    // creates the children and moves down the objects that fit into one of them
    private void split(Node node)
    {
        node.children = new Node[8];
        for (int i = 0; i < 8; i++)
        {
            node.children[i] = createChild(node, i);
        }

        // Going backwards keeps RemoveAt from shifting entries not yet visited. The objects and
        // objectBounds lists stay index-aligned.
        for (int i = node.objects.Count - 1; i >= 0; i--)
        {
            Bounds b = node.objectBounds[i];
            Node child = node.children[childIndex(node, b.center)];
            if (fits(child, b))
            {
                child.objects.Add(node.objects[i]);
                child.objectBounds.Add(b);
                node.objects.RemoveAt(i);
                node.objectBounds.RemoveAt(i);
            }
        }
    }

    // doubles the tree's size towards the given direction; the old root becomes one of the new root's children
    private void grow(Vector3 direction)
    {
        Node oldRoot = root;
        float half = oldRoot.baseLength / 2f;
        // The new center lies half the old base toward the object on each axis. Example: an old
        // center at the origin with base 16 and direction (+,-,+) gives center (8,-8,8) and base
        // 32. The old center then falls in octant 2, exactly where createChild would have put that
        // child.
        Vector3 shift = new Vector3(direction.x >= 0 ? half : -half, direction.y >= 0 ? half : -half, direction.z >= 0 ? half : -half);
        root = new Node(oldRoot.center + shift, oldRoot.baseLength * 2f, looseness);

        root.children = new Node[8];
        int oldRootIndex = childIndex(root, oldRoot.center);
        for (int i = 0; i < 8; i++)
        {
            root.children[i] = i == oldRootIndex ? oldRoot : createChild(root, i);
        }
    }

    private static bool remove(Node node, T obj)
    {
        // Only the first match found depth first is removed, compared by equality. Children
        // emptied this way stay in the tree.
        int index = node.objects.IndexOf(obj);
        if (index >= 0)
        {
            node.objects.RemoveAt(index);
            node.objectBounds.RemoveAt(index);
            return true;
        }

        if (node.children != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (remove(node.children[i], obj))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static void collect(Node node, Bounds checkBounds, List<T> result)
    {
        // The loose box is used for pruning because objects stored at a node may reach beyond its
        // tight cube.
        if (!node.looseBounds.Intersects(checkBounds))
        {
            return;
        }

        for (int i = 0; i < node.objects.Count; i++)
        {
            if (node.objectBounds[i].Intersects(checkBounds))
            {
                result.Add(node.objects[i]);
            }
        }

        if (node.children != null)
        {
            for (int i = 0; i < 8; i++)
            {
                collect(node.children[i], checkBounds, result);
            }
        }
    }

    private static void collect(Node node, Ray checkRay, float maxDistance, List<T> result)
    {
        float distance;
        // A node is skipped when its loose box is missed, or first met beyond maxDistance. Objects
        // under it are still checked by their own bounds.
        if (!node.looseBounds.IntersectRay(checkRay, out distance) || distance > maxDistance)
        {
            return;
        }

        for (int i = 0; i < node.objects.Count; i++)
        {
            if (node.objectBounds[i].IntersectRay(checkRay, out distance) && distance <= maxDistance)
            {
                result.Add(node.objects[i]);
            }
        }

        if (node.children != null)
        {
            for (int i = 0; i < 8; i++)
            {
                collect(node.children[i], checkRay, maxDistance, result);
            }
        }
    }
}
