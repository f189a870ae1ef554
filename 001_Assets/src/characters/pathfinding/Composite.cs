/*
 * Base for nodes that own an ordered array of children and track the active one by index.
 * initialize resets to the first child and flags it for setup; the base run then initializes the
 * active child once, on the first run after the flag is set. Subclasses call the base run first,
 * then run the active child and move the index.
 */
namespace BehaviourTree {
	using UnityEngine;

	public abstract class Composite : Node {

		protected Node[] actionSequence;

		protected int currentAction;

		protected bool startNewAction;

		public Composite (params Node[] nodes) {
			actionSequence = nodes;
		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			if (startNewAction){
				// A bad index fails the node with a logged error instead of indexing past the
				// array.
				if (currentAction < 0 || currentAction >= actionSequence.Length ){
					Debug.LogError("Composite action index is out of bounds (is " 
						+ currentAction + " with an action sequence length of " + actionSequence.Length + "). Failing the currenct action. " + ToString());
					return Result.FAILED;
				} 

				actionSequence[currentAction].initialize(dataContext);
				startNewAction = false;
			}

			return Result.RUNNING;
		}

		override public void initialize (DataContext dataContext) {
			// Children are initialized lazily by run, not here, so only the child actually reached
			// gets set up.
			currentAction = 0;
			startNewAction = true;
		}

		override public string ToString () {
			string currentActionText;

			if (currentAction < 0 || currentAction >= actionSequence.Length ){
				currentActionText = "Out of bounds (action index is " 
					+ currentAction + " with an action sequence length of " + actionSequence.Length + ")";
			} else {
				currentActionText = actionSequence[currentAction].ToString();
			}
			return base.ToString() + " -> " + currentAction + ": " + currentActionText;
		}

	}

}
