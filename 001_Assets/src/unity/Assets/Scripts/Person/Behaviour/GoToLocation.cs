/*
 * Walks a person to targetPosition through a behaviour tree that first finds a block path and then
 * follows it. The tree shares values through its data context under the keys "targetPosition" and
 * "path". Callers switch the person to this behaviour, set targetPosition, and only then register
 * reached or unreachable handlers, because those adders refuse to work while the behaviour is
 * disabled. On success the person's new-block listeners run before the reached handler is called.
 */
using System;
using UnityEngine;

public class GoToLocationBehaviour : TreeBehaviour
{
    public delegate void OnReachedLocationHandler(Vector3 targetPosition);

    public delegate void OnCantReachLocationHandler();

    private event OnReachedLocationHandler OnReachedLocation;

    private event OnCantReachLocationHandler OnCantReachLocation;

    /// <summary>
    /// The position the guest is going to.
    /// </summary>
    [NonSerialized, Serialized]
    public Vector3 targetPosition;

    [NonSerialized]
    public string activityDescription = I18N.GetString("Heading somewhere...");

    /// <summary>
    /// The sequence stops at the first failing node, so the walk never starts if no path is found.
    /// </summary>
    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("targetPosition", "path"),
            new FollowBlockPathAction("path")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // Clears reached handlers left over from an earlier activation of this component.
        OnReachedLocation = null;

        // The tree reads the target from the data context, so targetPosition must be set before
        // Initialize runs.
        dataContext.set("targetPosition", targetPosition);
    }

    protected override void onFailed()
    {
        base.onFailed();

        if (OnCantReachLocation != null)
            OnCantReachLocation();
    }

    protected override void onFinished()
    {
        base.onFinished();

        // Listeners for the destination block run before the caller's handler is invoked.
        person.triggerOnReachedNewBlockListeners();

        if (OnReachedLocation != null)
            OnReachedLocation(targetPosition);
    }

    public void addOnReachedLocationHandler(OnReachedLocationHandler onReachedLocationHandler)
    {
        if(!enabled)
        {
            Debug.LogError("This behaviour isn't active! Change the persons Behaviour before setting this handler.");
            return;
        }

        OnReachedLocation += onReachedLocationHandler;
    }

    public void addOnCantReachLocationHandler(OnCantReachLocationHandler onCantReachLocationHandler)
    {
        if(!enabled)
        {
            Debug.LogError("This behaviour isn't active! Change the persons Behaviour before setting this handler.");
            return;
        }

        OnCantReachLocation += onCantReachLocationHandler;
    }

    public override PersonStatus getStatus()
    {
		PersonStatus status = base.getStatus();

		// only get the pan to button here. The person will be destroyed and thus the status button onDestroy methods
		// will be called, therefore we cannot put the pin button here nor in on start
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, panToTarget)
		};

        return status;
    }
    
    private void panToTarget()
    {
        gameController.cameraController.panTo(targetPosition);
    }

    public override string ToString()
    {
        return base.ToString() + ", going to " + targetPosition;
    }

    public override string getDescription()
    {
        // A long-term plan's description takes precedence over activityDescription.
        if(person.longTermPlan != null)
        {
            return person.longTermPlan.getDescription();
        }
        return activityDescription;
    }
}
