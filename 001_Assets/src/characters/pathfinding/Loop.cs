/*
 * Runs children in order and wraps back to the first after the last, so the sequence repeats.
 * getLoopResult decides whether a finished child ends the loop; here FAILED ends it with FAILED
 * and SUCCESS moves on. Finished children advance and run again in the same frame through
 * recursion.
 */
namespace BehaviourTree {

	public class Loop : Composite {
		private int recursionDepth = 0;

		public Loop (params Node[] nodes)
			: base (nodes) {

		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			base.run (deltaTime, dataContext);

			int prevAction = currentAction;
			Result currentNodeResult = actionSequence [currentAction].triggerRun (deltaTime, dataContext);

			if (prevAction != currentAction) {
				UnityEngine.Debug.LogWarning (dataContext.person.currentBehaviour + ": Composite action index has been changed from within the currently executed action on " 
					+ ToString () + 
					"! This is not supported. Previously was executing action " + prevAction + ", now is at index " + currentAction);
			}

			// But, for now, we're a normal sequence that will just repeat...
			if (currentNodeResult == Result.RUNNING) {
				// The recursion budget is per frame, so it resets whenever a child yields.
				recursionDepth = 0;
				return Result.RUNNING;
			}

			Result loopResult = getLoopResult (currentNodeResult);
			if (loopResult == Result.RUNNING) {
				currentAction++;
				startNewAction = true;
				if (currentAction >= actionSequence.Length) {
					currentAction = 0;
				}

				// Example: with children that always succeed at once, the 32nd completion in one
				// call hits this guard and returns RUNNING; the index has already moved, so the
				// next frame resumes from there.
				if (recursionDepth > 30) {
					UnityEngine.Debug.LogWarning ("Infinite loop? Abort! " + dataContext.person.currentBehaviour + " / " + ToString ());

					recursionDepth = 0;
					return loopResult;
				}

				recursionDepth++;

				return run (deltaTime, dataContext);
			} else {
				recursionDepth = 0;
				return loopResult;
			}
				
		}

		virtual protected Result getLoopResult (Result currentNodeResult) {
			if (currentNodeResult == Result.FAILED) {
				return Result.FAILED; // We're done
			} else {
				return Result.RUNNING;
			}
		}
	}

}
