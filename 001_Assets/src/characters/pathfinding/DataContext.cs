/*
 * Per-person blackboard that lets nodes pass values to each other by string key, alongside the
 * person and game controller.
 */
namespace BehaviourTree {
	using System.Collections.Generic;

	public class DataContext {
		private Dictionary<string, object> data = new Dictionary<string, object>();

		public Person person;
		public GameController gameController;

		public DataContext (Person person, GameController gameController) {
			this.person = person;
			this.gameController = gameController;
		}

		public void reset () {
			data.Clear ();
		}

		public bool contains (string dataKey) {
			return data.ContainsKey (dataKey);
		}

		public T get<T> (string dataKey) {
			object outData;
			if (data.TryGetValue (dataKey, out outData)) {
				// A value stored under a different type makes this cast throw; a missing key
				// yields default(T), such as null or a zero vector.
				return (T) outData;
			} else {
				return default(T);
			}
		}

		public void set (string dataKey, object dataValue) {
			data [dataKey] = dataValue;
		}
	}

}
