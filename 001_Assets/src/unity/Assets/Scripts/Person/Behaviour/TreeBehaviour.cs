using System;
using UnityEngine;

/// <summary>
/// A behaviour that runs a behaviour tree until it succeeds or fails.
/// </summary>
public abstract class TreeBehaviour : PersonBehaviour
{
    protected BehaviourTree.DataContext dataContext;

    private BehaviourTree.Node tree;
    private bool startTree;

    protected abstract BehaviourTree.Node setupTree();

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        if (tree == null)
            tree = setupTree();

        dataContext = new BehaviourTree.DataContext(person, gameController);
        startTree = true;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        if (!enabled || person.currentBehaviour != this)
            return;

        // Nodes are initialized on the first tick so subclasses can fill the data context after Initialize.
        if (startTree)
        {
            tree.initialize(dataContext);
            startTree = false;
        }

        BehaviourTree.Node.Result result = tree.triggerRun(deltaTime, dataContext);

        // A node may have switched the person to another behaviour.
        if (person.currentBehaviour != this)
            return;

        if (result == BehaviourTree.Node.Result.SUCCESS)
            onFinished();
        else if (result == BehaviourTree.Node.Result.FAILED)
            onFailed();
    }

    protected virtual void onFinished()
    {
        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    protected virtual void onFailed()
    {
        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public override string ToString()
    {
        return GetType().Name + (tree != null ? " -> " + tree : "");
    }
}
