/*
 * Base component for a track support. Subclasses supply createInstanceObject and build, while
 * Support runs them in a fixed order, decides visibility and notifies listeners. rebuild and
 * Initialize both run createInstanceObject, build and hideUnhide in that order, then queue
 * onSupportsMoved through DelayedExecution on every ISupportsMovedListener in the parents. rebuild
 * additionally reactivates the object, clears boundingVolumes first and attaches mouse selection
 * colliders. build is expected to fill boundingVolumes, which isVisible then tests against the
 * build-volume layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class Support : MonoBehaviour
{
	public	GameObject	supportTopGO;
	public	GameObject	supportBaseGO;
	public	GameObject	plopParticlesGO;

    [System.NonSerialized]
    public Vector3 bottom;
    /// <summary>
    /// Filled by subclasses during build. rebuild clears it first so volumes from an earlier build
    /// are not tested again; Initialize does not clear it.
    /// </summary>
    protected List<BoundingVolume> boundingVolumes = new List<BoundingVolume>(); 

	protected virtual void OnDestroy ()
	{

	}

	public virtual void rebuild()
	{
        // hideUnhide may have deactivated the object on an earlier pass, so it is switched back on
        // before rebuilding.
        gameObject.SetActive(true);
        boundingVolumes.Clear();
		createInstanceObject();
		build();
        hideUnhide();

		Utility.attachMouseSelectionCollidersRecursive (this.transform);

		// Inform possibly-affected tracked rides about a new support.
		foreach (ISupportsMovedListener iSupportsMovedListener in gameObject.GetComponentsInParent<ISupportsMovedListener> ())
		{
			DelayedExecution.add (iSupportsMovedListener.gameObject, iSupportsMovedListener.onSupportsMoved);
		}
	}

	protected virtual void build()
	{
		
	}

	protected virtual void createInstanceObject ()
	{
		
	}

	public virtual void Initialize ()
	{
		createInstanceObject();
		build ();
        hideUnhide();

		// Inform possibly-affected tracked rides about a new support.
		foreach (ISupportsMovedListener iSupportsMovedListener in gameObject.GetComponentsInParent<ISupportsMovedListener> ())
		{
			DelayedExecution.add (iSupportsMovedListener.gameObject, iSupportsMovedListener.onSupportsMoved);
		}
	}

	public virtual void animateSpawn(float delay)
	{
		SupportScaleAnimator supportScaleAnimator = gameObject.AddComponent<SupportScaleAnimator>();
		supportScaleAnimator.bottom = bottom;
		supportScaleAnimator.delay = delay; 
		supportScaleAnimator.plopParticlesGO = plopParticlesGO;
	}

    /// <summary>
    /// The support is hidden as soon as any of its bounding volumes overlaps the Buildvolume layer.
    /// With an empty list it counts as visible.
    /// </summary>
    protected virtual bool isVisible ()
    {
        foreach (var boundingVolume in boundingVolumes)
        {
            if (Collisions.Instance.check(boundingVolume, BoundingVolume.Layers.Buildvolume))
            {
                return false;
            }
        }

        return true;
    }

    public virtual void setBottom (Vector3 bottom)
    {
        this.bottom = bottom;
    }

    /// <summary>
    /// Passes true so overrides of onBecameInvisible and onBecameVisible can tell this case from an
    /// ordinary build.
    /// </summary>
    public virtual void onNewPossiblyCollidingObjectBuilt ()
    {
        hideUnhide(true);
    }

    protected virtual void hideUnhide (bool possiblyCollidesWithNewObject = false)
    {
        if (!isVisible())
        {
            gameObject.SetActive(false);
            onBecameInvisible(possiblyCollidesWithNewObject);
        }
        else
        {
            gameObject.SetActive(true);
            onBecameVisible(possiblyCollidesWithNewObject);
        }
    }

    protected virtual void onBecameInvisible (bool collidesWithNewObject)
    {
    }

    protected virtual void onBecameVisible (bool collidesWithNewObject)
    {
    }
}
