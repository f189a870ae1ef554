// Stand-in for Graph Maker (WMG), a UI graph widget: a series of a graph keeps its name, point values, colours and
// kind; a node is one of its points.
using System.Collections.Generic;
using UnityEngine;

public class WMG_Series : MonoBehaviour
{
    public enum comboTypes { line, bar }

    public string seriesName;
    public comboTypes comboType;
    public Color pointColor;
    public Color lineColor;
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();

    public Vector2 getNodeValue(WMG_Node node)
    {
        return pointValues[node.index];
    }
}

public class WMG_Node
{
    public int index;
}

public class WMG_List<T>
{
    public List<T> list = new List<T>();

    public int Count { get { return list.Count; } }

    public T this[int index] { get { return list[index]; } }

    public void Add(T item) { list.Add(item); }
    public void RemoveAt(int index) { list.RemoveAt(index); }
    public void Clear() { list.Clear(); }

    // copies the values, so the source list may change afterwards
    public void SetList(IEnumerable<T> values) { list = new List<T>(values); }
}
