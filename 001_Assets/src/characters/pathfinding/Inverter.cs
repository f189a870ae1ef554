/*
 * Runs one child and swaps its SUCCESS and FAILED results, passing RUNNING through unchanged.
 */
namespace BehaviourTree {
	using UnityEngine;

	public class Inverter : Node {
		protected Node childNode;

		public Inverter (Node childNode) {
			this.childNode = childNode;
		}

		protected override Result run (float deltaTime, DataContext dataContext) {
			// The child's own handlers fire on its result before it is inverted.
			Result result = childNode.triggerRun (deltaTime, dataContext);
			if (result == Result.SUCCESS) {
				return Result.FAILED;
			} else if (result == Result.FAILED) {
				return Result.SUCCESS;
			} else {
				return result;
			}
		}

		override public void initialize (DataContext dataContext) {
			childNode.initialize (dataContext);
		}

		override public string ToString () {
			return base.ToString () + " -> " + childNode.ToString ();
		}
	}

}
