using UnityEngine;

// Told (one frame later) when one of the supports below it was rebuilt.
public interface ISupportsMovedListener
{
    GameObject gameObject { get; }

    void onSupportsMoved();
}
