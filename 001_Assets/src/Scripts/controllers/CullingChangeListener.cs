using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one CullingGroup. Listener i owns sphere slot i, and the list order must mirror the sphere
/// array so an event index finds its listener.
/// </summary>
public class CullingChangeListenersGroup : IDisposable
{
    private CullingGroup cullingGroup;
    // the bounding spheres the culling group watches in form of an array
    public BoundingSphere[] spheres = new BoundingSphere[64];
    // the culling change listeners whose visibility should be watched
    private List<CullingChangeListener> cullingChangeListeners = new List<CullingChangeListener>();

    public CullingChangeListenersGroup()
    {
        // setup culling group
        cullingGroup = new CullingGroup();
        cullingGroup.onStateChanged = onStateChanged;
        // assign bounding sphere array
        cullingGroup.SetBoundingSpheres(spheres);
        // The preallocated slots are not watched until listeners are added.
        cullingGroup.SetBoundingSphereCount(0);
        // setup camera
        setTargetCamera(Camera.main);
    }

    public void setTargetCamera(Camera camera)
    {
        cullingGroup.targetCamera = camera;
    }

    public CullingChangeListener addCullingChangeListener(CullingChangeListener.OnVisibilityChangedHandler onVisibilityChangedHandler)
    {
        CullingChangeListener newChangeListener = null;

        // Capacity doubles: adding the 65th listener grows 64 slots to 128. The group still points
        // at the old array, so it is handed the new one.
        if (cullingChangeListeners.Count + 1 > spheres.Length)
        {
            // need more space for bounding spheres,
            // so we create a new array with double size
            // and copy the existing spheres
            BoundingSphere[] biggerArray = new BoundingSphere[spheres.Length * 2];
            for (int i = 0; i < cullingChangeListeners.Count; i++)
            {
                biggerArray[i] = spheres[i];
            }
            spheres = biggerArray;
            // assign new array
            cullingGroup.SetBoundingSpheres(spheres);
        }
        // add the new listener
        newChangeListener = new CullingChangeListener(this, onVisibilityChangedHandler);
        // The index is both the position in the list and the sphere slot.
        newChangeListener.index = cullingChangeListeners.Count;
        cullingChangeListeners.Add(newChangeListener);
        // let culling group know the number of spheres it has to watch
        cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);

        return newChangeListener;
    }

    public void removeCullingChangeListener(CullingChangeListener cullingChangeListener)
    {
        // A null or unknown listener is ignored, so removing twice is a no-op.
        if (cullingChangeListener == null || !cullingChangeListeners.Remove(cullingChangeListener))
        {
            return;
        }
        
        // erase bounding sphere in array by moving the last one
        // into the erased one's place (as it does not matter)
        int index = cullingChangeListener.index;
        // Example: list [A,B,C,D], remove B. EraseSwapBack gives spheres [A,D,C]. List.Remove
        // gives [A,C,D], and moving D to index 1 gives [A,D,C] again. C keeps index 2.
        cullingGroup.EraseSwapBack(index);
        // the moved bounding sphere belonged to the last inserted culling listener,
        // so the listener list should match the bounding sphere array again
        if (index < cullingChangeListeners.Count)
        {
            CullingChangeListener lastListener = cullingChangeListeners[cullingChangeListeners.Count - 1];
            cullingChangeListeners.RemoveAt(cullingChangeListeners.Count - 1);
            cullingChangeListeners.Insert(index, lastListener);
            lastListener.index = index;
        }
        // let culling group know the number of spheres it has to watch
        cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);
    }

    private bool isVisible(CullingChangeListener cullingChangeListener)
    {
        return cullingGroup.IsVisible(cullingChangeListener.index);
    }

    private void onStateChanged(CullingGroupEvent evt)
    {
        // Only visibility transitions are forwarded. Distance band changes are ignored.
        if (evt.hasBecomeVisible || evt.hasBecomeInvisible)
        {
            cullingChangeListeners[evt.index].onChangedVisibility(evt.isVisible);
        }
    }

    public virtual void Dispose()
    {
        if (cullingGroup != null)
        {
            cullingGroup.Dispose();
        }
        cullingChangeListeners.Clear();
    }
}

/// <summary>
/// One watched bounding sphere with a visibility callback. Its index is assigned and updated by the
/// owning group.
/// </summary>
public class CullingChangeListener
{
    // it's the job of the culling change listeners group to assign the right index
    public int index;

    /// <summary>
    /// The listener's change visibility. true = visible, false = invisible
    /// </summary>
    public delegate void OnVisibilityChangedHandler(bool visible);

    // the handler for the change visibility event that notifies
    // whoever registered for callbacks.
    private OnVisibilityChangedHandler onVisibilityChangedHandler;

    public BoundingSphere boundingSphere
    {
        get
        {
            // Reads the group's current array on every access, so this stays valid after the array
            // grows or the index changes.
            return listenerGroup.spheres[index];
        }
        set
        {
            listenerGroup.spheres[index] = value;
        }
    }

    public bool visible
    {
        get;
        private set;
    }

    // the group of all listener who can be culled by the same camera
    private CullingChangeListenersGroup listenerGroup;

    /// <summary>
    /// Constructor
    /// </summary>
    public CullingChangeListener(CullingChangeListenersGroup listenerGroup, OnVisibilityChangedHandler onVisibilityChangedHandler)
    {
        this.listenerGroup = listenerGroup;
        this.onVisibilityChangedHandler = onVisibilityChangedHandler;
    }

    public void onChangedVisibility(bool newVisible)
    {
        // Repeated states are dropped. visible starts false, so a first "invisible" event is never
        // forwarded.
        if (newVisible != visible)
        {
            visible = newVisible;
            // A null handler throws here on the first change.
            onVisibilityChangedHandler(newVisible);
        }
    }
}
