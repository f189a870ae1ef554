/*
 * Runs a setup node until it finishes, then an action node; a failed setup fails the whole node. A
 * failed action returns to setup so the pair is retried, and a successful action succeeds the
 * node. Each switch defers the new node's initialize to the next run, which returns RUNNING in
 * between.
 */
namespace BehaviourTree {

	public class SetupAndAction : Node {
		private Node setupNode;
		private Node actionNode;
		private Node currentNode;
		private bool startNewAction;

		public SetupAndAction (Node setupNode, Node actionNode) {
			this.setupNode = setupNode;
			this.actionNode = actionNode;
		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			if (startNewAction) {
				currentNode.initialize (dataContext);
				startNewAction = false;
			}

			Result result = currentNode.triggerRun (deltaTime, dataContext);

			if (result == Result.RUNNING) {
				return Result.RUNNING;
			} else if (currentNode == setupNode) {
				if (result == Result.FAILED) {
					return Result.FAILED;
				} else {
					this.currentNode = actionNode;
					this.startNewAction = true;
					return Result.RUNNING;
				}
			} else { // At action node
				if (result == Result.FAILED) {
					// This retry never ends by itself; only setup failing or action succeeding
					// stops it.
					this.currentNode = setupNode;
					this.startNewAction = true;
					return Result.RUNNING;
				} else {
					return result;
				}
			}
		}

		override public void initialize (DataContext dataContext) {
			this.currentNode = setupNode;
			this.startNewAction = true;
		}

		override public string ToString () {
			return base.ToString () + " -> " + this.actionNode.ToString ();
		}
	}


}
