using System;
using System.Collections.Generic;

///<summary>
///One deserialization session (a savegame or blueprint being read): knows the objects read so far by their id
///and runs the handlers that need all of them (resolving references) once everything has been read.
///</summary>
public class Deserializer : IDisposable {

	private static Deserializer instance;

	private Dictionary<string, object> references = new Dictionary<string, object>();
	private List<Action> afterDeserializationHandlers = new List<Action>();

	public static Deserializer Instance {
		get {
			if (instance == null) {
				instance = new Deserializer();
			}
			return instance;
		}
	}

	public void start() {
		references.Clear();
		afterDeserializationHandlers.Clear();
	}

	public void registerReference(string id, object obj) {
		references[id] = obj;
	}

	public T resolveReference<T>(string id) where T : class {
		object obj;
		if (id == null || !references.TryGetValue(id, out obj)) {
			return null;
		}
		return obj as T;
	}

	public void addAfterDeserializationHandler(Action handler) {
		afterDeserializationHandlers.Add(handler);
	}

	public void onAfterDeserialization() {
		// handlers may add further handlers, these run in the same pass
		for (int i = 0; i < afterDeserializationHandlers.Count; i++) {
			afterDeserializationHandlers[i]();
		}
		afterDeserializationHandlers.Clear();
	}

	public void Dispose() {
		references.Clear();
		afterDeserializationHandlers.Clear();
	}
}
