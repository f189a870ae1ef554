/*
 * Runs children in order and fails at the first failure. Each success moves to the next child in
 * the same frame, and succeeding with the last child succeeds the node. RUNNING leaves the index
 * in place for the next frame.
 */
namespace BehaviourTree {
	using UnityEngine;

	public class Sequence : Composite {

		public Sequence (params Node[] nodes)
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

			// Ok, if we're a sequence, then I just want to run all the children and return the first failure...
			if (currentNodeResult == Result.FAILED) {
				return Result.FAILED;
			} else if (currentNodeResult == Result.SUCCESS) {
				currentAction++;
				startNewAction = true;
				if (currentAction >= actionSequence.Length) {
					return Result.SUCCESS;
				}
				// Recursing lets several instantly finished children complete within a single
				// frame.
				return run (deltaTime, dataContext);
			} else {
				return currentNodeResult;
			}
		}

	}

}
