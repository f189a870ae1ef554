/*
 * Base for every behaviour tree node. Callers initialize a node before its first run, then call
 * triggerRun each frame, which runs the node and fires success or failed handlers; RUNNING fires
 * neither.
 */
namespace BehaviourTree {
	public abstract class Node {
		private string __typeName;

		public Node () {
			// Caches the runtime type name, which ToString returns.
			this.__typeName = base.GetType ().Name;
		}

		public delegate void OnSuccessHandler ();

		public delegate void OnFailedHandler ();

		private event OnSuccessHandler onSuccess;

		private event OnFailedHandler onFailed;

		abstract protected Result run (float deltaTime, DataContext dataContext);

		public Result triggerRun (float deltaTime, DataContext dataContext) {
			Result result = run (deltaTime, dataContext);

			switch (result) {
				case Result.SUCCESS:
					if (onSuccess != null) {
						onSuccess ();
					}
					break;
				case Result.FAILED:
					if (onFailed != null) {
						onFailed ();
					}
					break;
			}

			return result;
		}

		/// <summary>
		/// Returns this so handlers can be chained onto a node where the tree is built.
		/// </summary>
		public Node withSuccessHandler (OnSuccessHandler onSuccessHandler) {
			this.onSuccess += onSuccessHandler;
			return this;
		}

		public Node withFailedHandler (OnFailedHandler onFailedHandler) {
			this.onFailed += onFailedHandler;
			return this;
		}

		public enum Result {
			RUNNING = 0,
			SUCCESS = 1,
			FAILED = 2,
		}

		override public string ToString () {
			return this.__typeName;
		}

		virtual public void initialize (DataContext dataContext) {
		}

	}

}
