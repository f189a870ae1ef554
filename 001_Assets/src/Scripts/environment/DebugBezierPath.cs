/*
 * Holds a public array of points, editable in the Unity inspector.
 */
using UnityEngine;

public class DebugBezierPath : MonoBehaviour
{
    public Vector3[] p;
}
