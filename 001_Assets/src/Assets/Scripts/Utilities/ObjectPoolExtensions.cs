/*
 * Spawn takes an inactive instance from a prefab's pool, or instantiates a new one. It records
 * which prefab the instance came from so that Recycle can hand it back to the right pool. Both
 * dictionaries are static and shared by every caller. A pool must be created before spawning for
 * its instances to be reused. Instances spawned before that are untracked, so Recycle destroys
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

// Reuses instances of often spawned prefabs: Recycle deactivates an instance and keeps it for the next Spawn of its prefab.
// Prefabs without a pool (see CreatePool) are simply instantiated and destroyed.
public static class ObjectPoolExtensions
{
	/// <summary>
	/// Maps each pooled prefab to its inactive instances. Recycle appends to the list and Spawn
	/// takes from its end.
	/// </summary>
	private static readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
	/// <summary>
	/// Maps each live pooled instance to its prefab. Only instances of pooled prefabs get an entry.
	/// </summary>
	private static readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();
	private static Transform poolRoot;

	private static Transform PoolRoot
	{
		get
		{
			if (poolRoot == null)
			{
				GameObject go = new GameObject("ObjectPool");
				// The root survives scene loads, so instances parked under it are kept.
				Object.DontDestroyOnLoad(go);
				poolRoot = go.transform;
			}
			return poolRoot;
		}
	}

	public static void CreatePool<T>(this T prefab) where T : Component
	{
		CreatePool(prefab.gameObject, 0);
	}

	public static void CreatePool(this GameObject prefab)
	{
		CreatePool(prefab, 0);
	}

	public static void CreatePool(this GameObject prefab, int initialPoolSize)
	{
		// A null prefab or a second call for the same prefab does nothing, so an existing pool and
		// its instances stay untouched.
		if (prefab == null || pooledObjects.ContainsKey(prefab))
		{
			return;
		}

		List<GameObject> pool = new List<GameObject>(initialPoolSize);
		for (int i = 0; i < initialPoolSize; i++)
		{
			GameObject instance = Object.Instantiate(prefab, PoolRoot);
			instance.SetActive(false);
			pool.Add(instance);
		}
		pooledObjects.Add(prefab, pool);
	}

	public static T Spawn<T>(this T prefab) where T : Component
	{
		return Spawn(prefab.gameObject, null, prefab.transform.position, prefab.transform.rotation).GetComponent<T>();
	}

	public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
	{
		return Spawn(prefab.gameObject, null, position, prefab.transform.rotation).GetComponent<T>();
	}

	public static GameObject Spawn(this GameObject prefab)
	{
		return Spawn(prefab, null, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject Spawn(this GameObject prefab, Transform parent)
	{
		GameObject instance = Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
		instance.transform.localPosition = prefab.transform.localPosition;
		instance.transform.localRotation = prefab.transform.localRotation;
		return instance;
	}

	private static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		List<GameObject> pool;
		// Unpooled prefabs are just instantiated and never recorded in spawnedObjects.
		if (!pooledObjects.TryGetValue(prefab, out pool))
		{
			return Object.Instantiate(prefab, position, rotation, parent);
		}

		GameObject instance = null;
		// instances can be gone with the scene that held them
		while (instance == null && pool.Count > 0)
		{
			// Taking the last entry makes removal cheap and reuses the most recently recycled
			// instance first.
			instance = pool[pool.Count - 1];
			pool.RemoveAt(pool.Count - 1);
		}

		if (instance == null)
		{
			instance = Object.Instantiate(prefab, position, rotation, parent);
		}
		else
		{
			instance.transform.SetParent(parent, false);
			instance.transform.position = position;
			instance.transform.rotation = rotation;
			instance.SetActive(true);
		}
		// Fresh and reused instances alike are recorded, so both go back to the pool when
		// recycled.
		spawnedObjects[instance] = prefab;
		return instance;
	}

	public static void Recycle<T>(this T instance) where T : Component
	{
		Recycle(instance.gameObject);
	}

	public static void Recycle(this GameObject instance)
	{
		GameObject prefab;
		// An untracked instance is either already parked under the root, which is then left alone,
		// or was never pooled and is destroyed.
		if (!spawnedObjects.TryGetValue(instance, out prefab))
		{
			// already back in its pool
			if (poolRoot != null && instance.transform.parent == poolRoot)
			{
				return;
			}
			Object.Destroy(instance);
			return;
		}

		spawnedObjects.Remove(instance);
		instance.SetActive(false);
		instance.transform.SetParent(PoolRoot, false);
		// The pool is sure to exist, since only pooled prefabs get spawnedObjects entries.
		pooledObjects[prefab].Add(instance);
	}
}
