/*
 * Runs every child each frame, in array order, and combines their results by the chosen fail and
 * succeed conditions. All children are initialized together. Counts cover only the current frame,
 * so a child that finished earlier runs again.
 */
namespace BehaviourTree {
	using System.Text;

	public class Parallel : Composite {

		private Fail failCondition;
		private Succeed succeedCondition;

		public Parallel (Fail failCondition, Succeed succeedCondition, params Node[] nodes)
			: base (nodes) {

			this.failCondition = failCondition;
			this.succeedCondition = succeedCondition;
		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			int failedActions = 0;
			int succeededActions = 0;


			foreach (var node in this.actionSequence) {
				Result result = node.triggerRun (deltaTime, dataContext);

				if (result == Result.FAILED) {
					failedActions++;

					// A failure is checked before success, and either early return skips the
					// remaining children for this frame.
					if (failCondition == Fail.IfOneNodeFails) {
						return Result.FAILED;
					}

				} else if (result == Result.SUCCESS) {
					succeededActions++;

					if (succeedCondition == Succeed.IfOneNodeSucceeds) {
						return Result.SUCCESS;
					}
				}
			}

			// Example: three children with IfAllNodesSucceed returning SUCCESS, RUNNING, SUCCESS
			// count 2, short of 3, so the node stays RUNNING.
			if (failedActions >= actionSequence.Length && failCondition == Fail.IfAllNodesFail) {
				return Result.FAILED;
			}

			if (succeededActions >= actionSequence.Length && succeedCondition == Succeed.IfAllNodesSucceed) {
				return Result.SUCCESS;
			}

			return Result.RUNNING;
		}

		override public void initialize (DataContext dataContext) {
			foreach (var node in this.actionSequence) {
				node.initialize (dataContext);
			}
		}

		public enum Fail {
			IfOneNodeFails,
			IfAllNodesFail,
		}

		public enum Succeed {
			IfOneNodeSucceeds,
			IfAllNodesSucceed,
		}

		override public string ToString () {

			StringBuilder nodeStrings = new StringBuilder (base.ToString ());
			nodeStrings.Append (" -> ");

			foreach (var node in this.actionSequence) {
				// Each child is prefixed with "& " in the debug text.
				nodeStrings.Append ("& ");
				nodeStrings.Append (node.ToString ());
			}
				
			return nodeStrings.ToString ();
		}
	}

}
