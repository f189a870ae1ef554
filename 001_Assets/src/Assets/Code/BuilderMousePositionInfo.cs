using UnityEngine;

// What a builder's or tool's ray from the mouse hit: where, the surface normal, how far, which object and its layer bit.
public struct BuilderMousePositionInfo {
  public bool hitSomething;
  public Vector3 hitPosition;
  public Vector3 hitNormal;
  public float hitDistance;
  public GameObject hitObject;
  public int hitLayerMask;
}
