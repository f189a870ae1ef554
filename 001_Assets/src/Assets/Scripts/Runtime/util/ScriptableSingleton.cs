using UnityEngine;

///<summary>
///A ScriptableObject asset of which the game uses exactly one: loaded from Resources by its type name, created empty if there is no asset.
///</summary>
public abstract class ScriptableSingleton<T> : ScriptableObject where T : ScriptableSingleton<T> {

	private static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = Resources.Load<T>(typeof(T).Name);
				if (instance == null) {
					instance = CreateInstance<T>();
				}
			}
			return instance;
		}
	}
}
