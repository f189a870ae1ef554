/*
 * VisibilityChangeCallbacks turns Unity's two renderer visibility messages into one event with a
 * flag: true when the renderer becomes visible, false when it becomes invisible. Nothing is raised
 * while the event has no subscribers.
 */
using UnityEngine;

public class VisibilityChangeCallbacks : MonoBehaviour
{
    public delegate void OnVisibilityChangedHandler(bool isVisible);

    public event OnVisibilityChangedHandler OnVisibilityChanged;

    private void OnBecameVisible()
    {
        if (OnVisibilityChanged != null)
        {
            OnVisibilityChanged(true);
        }
    }

    private void OnBecameInvisible()
    {
        if (OnVisibilityChanged != null)
        {
            OnVisibilityChanged(false);
        }
    }
}
