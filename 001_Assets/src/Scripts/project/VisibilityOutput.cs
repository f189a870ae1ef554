/*
 * VisibilityOutput writes a console log line each time the object's renderer becomes visible or
 * invisible.
 */
using UnityEngine;

public class VisibilityOutput : MonoBehaviour
{
    private void OnBecameVisible()
    {
        Debug.Log("visible");
    }

    private void OnBecameInvisible()
    {
        Debug.Log("*IN*visible");
    }
}
