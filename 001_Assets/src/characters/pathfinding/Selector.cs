/*
 * Tries children in order until one succeeds. A failed child moves to the next one in the same
 * frame; when every child has failed the node fails. RUNNING leaves the index in place, so the
 * same child resumes next frame.
 */
namespace BehaviourTree {
	using UnityEngine;

	public class Selector : Composite {

		public Selector (params Node[] nodes)
			: base (nodes) {
			
		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			if (base.run (deltaTime, dataContext) == Result.FAILED) {
				return Result.FAILED;
			}

			int prevAction = currentAction;
			Result currentNodeResult = actionSequence [currentAction].triggerRun (deltaTime, dataContext);

			if (prevAction != currentAction) {
				Debug.LogWarning (dataContext.person.currentBehaviour + ": Composite action index has been changed from within the currently executed action on " 
					+ ToString () + 
					"! This is not supported. Previously was executing action " + prevAction + ", now is at index " + currentAction);
			}

			// Ok, if we're a selector, then I just want to run the first child that succeeded...
			if (currentNodeResult == Result.SUCCESS) {
				return Result.SUCCESS;
			} else if (currentNodeResult == Result.FAILED) {
				// startNewAction makes the base run initialize the next child before it runs.
				currentAction++;
				startNewAction = true;
				if (currentAction >= actionSequence.Length) {
					return Result.FAILED;
				}
				return run (deltaTime, dataContext);
			} else {
				return currentNodeResult;
			}
		}

	}

}
