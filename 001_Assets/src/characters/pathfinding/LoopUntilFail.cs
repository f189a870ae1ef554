/*
 * Loop variant whose stop on a failed child is reported as SUCCESS, not FAILED.
 */
namespace BehaviourTree {
	public class LoopUntilFail : Loop {
		public LoopUntilFail (params Node[] nodes)
			: base(nodes) {

		}

		override protected Result getLoopResult(Result currentNodeResult) {
			if (currentNodeResult == Result.FAILED) {
				return Result.SUCCESS; // We're done
			} else {
				return Result.RUNNING;
			}
		}
	}
	
}
