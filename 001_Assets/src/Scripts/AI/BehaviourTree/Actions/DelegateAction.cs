using System;

/// <summary>
/// A node whose work is given as a function, for the small one-off steps of a behaviour's tree.
/// </summary>
public class DelegateAction : BehaviourTree.Node {

	Func<float, BehaviourTree.DataContext, Result> runFunction;
	Action<BehaviourTree.DataContext> initializeFunction;

	public DelegateAction(Func<float, BehaviourTree.DataContext, Result> runFunction, Action<BehaviourTree.DataContext> initializeFunction = null) {
		this.runFunction = runFunction;
		this.initializeFunction = initializeFunction;
	}

	public override void initialize(BehaviourTree.DataContext dataContext) {
		if (initializeFunction != null) {
			initializeFunction(dataContext);
		}
	}

	protected override Result run(float deltaTime, BehaviourTree.DataContext dataContext) {
		return runFunction(deltaTime, dataContext);
	}
}
