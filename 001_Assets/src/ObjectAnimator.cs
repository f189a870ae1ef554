/*
 * Base component that starts the subclass's animation coroutine in Start; the subclass calls
 * triggerAnimationFinished to notify listeners, which then destroys this component but not its
 * GameObject.
 */
using System.Collections;
using UnityEngine;

public abstract class ObjectAnimator : MonoBehaviour
{
    public delegate void OnAnimationFinishedHandler();

    public event OnAnimationFinishedHandler OnAnimationFinished;
    
    private void Start()
    {
        StartCoroutine(animate());
    }

    protected abstract IEnumerator animate();

    protected void triggerAnimationFinished()
    {
        if (OnAnimationFinished != null)
            OnAnimationFinished();
        
        Destroy(this);
    }
}
