/*
 * Groups static meshes into 20-unit spatial cells and combines each cell with Unity static
 * batching after a quiet period of 10 unscaled seconds. Callers queue root objects with
 * addToBatchQueue, and Update starts batchLoop whenever the queue is non-empty and no loop is
 * running. The loop sorts each queued root's MeshFilter objects into cells, then rebatches each
 * changed cell, one per frame. Each add stops any running loop, Update starts a fresh one on a
 * later frame, and the 10-second wait begins again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeBatcher : MonoBehaviour
{
	/// <summary>
	/// One grid cell: the static objects that are combined under root.
	/// </summary>
	private class BatchEntry
	{
		public GameObject root;

		public int gridIndex;

		public List<GameObject> gameObjects = new List<GameObject>();

		public void add(GameObject go)
		{
			// Non-static objects are skipped, and an object is stored only once even if it is
			// sorted repeatedly.
			if (go.isStatic && !gameObjects.Contains(go))
			{
				gameObjects.Add(go);
			}
		}
	}

	private const int waitTimeBeforeRebatching = 10;

	private const int batchGridSize = 20;

	public static RuntimeBatcher Instance
	{
		get
		{
			if (__instance == null)
			{
				// Created from the asset manager's prefab on first access and parented under the
				// park transform.
				__instance = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.runtimeBatcherGO);
				__instance.transform.parent = GameController.Instance.park.transform;
			}
			return __instance;
		}
	}

	private Dictionary<int, BatchEntry> batchGrid = new Dictionary<int, BatchEntry>();

	private List<BatchEntry> needRebatching = new List<BatchEntry>();

	private List<GameObject> batchingQueue = new List<GameObject>();

	private Coroutine batchLoopCoroutine;

	private float debugLastRebatchTriggerTime;

	private static RuntimeBatcher __instance;

	private void Update()
	{
		if (Global.USE_RUNTIME_BATCHER && batchLoopCoroutine == null && batchingQueue.Count > 0)
		{
			batchLoopCoroutine = StartCoroutine(batchLoop());
		}
	}

	public void startRebatchTimer()
	{
		if (Global.USE_RUNTIME_BATCHER)
		{
			startRebatchCoroutine();
		}
	}

	/// <summary>
	/// This only stops the running loop. Update restarts it on a later frame if the queue is
	/// non-empty, which also restarts the 10-second wait.
	/// </summary>
	private void startRebatchCoroutine()
	{
		if (batchLoopCoroutine != null)
		{
			StopCoroutine(batchLoopCoroutine);
			batchLoopCoroutine = null;
		}
	}

	private IEnumerator batchLoop()
	{
		debugLastRebatchTriggerTime = Time.realtimeSinceStartup;
		yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(10f));
		while (batchingQueue.Count > 0)
		{
			GameObject goToBatch = batchingQueue[0];
			// The whole queue is sorted in a single frame; only rebatching is spread across
			// frames.
			batchingQueue.RemoveAt(0);
			sortIntoGrid(goToBatch);
		}
		while (needRebatching.Count > 0)
		{
			BatchEntry batchEntry = needRebatching[0];
			needRebatching.RemoveAt(0);
			rebatch(batchEntry);
			// Yields after each cell so every Combine call runs in its own frame.
			yield return new WaitForEndOfFrame();
		}
		batchLoopCoroutine = null;
	}

	public void addToBatchQueue(GameObject batchedObject)
	{
		if (Global.USE_RUNTIME_BATCHER)
		{
			if (!batchingQueue.Contains(batchedObject))
			{
				batchingQueue.Add(batchedObject);
			}
			startRebatchTimer();
		}
	}

	public void sortIntoGrid(GameObject batchedObjectRoot)
	{
		// Null or destroyed roots are ignored.
		if (!(batchedObjectRoot == null))
		{
			// Each mesh child is placed by its own position, so one root can feed several cells.
			MeshFilter[] componentsInChildren = batchedObjectRoot.GetComponentsInChildren<MeshFilter>();
			foreach (MeshFilter meshFilter in componentsInChildren)
			{
				GameObject gameObject = meshFilter.gameObject;
				int gridIndex = getBatchGridIndex(gameObject.transform.position);
				if (!batchGrid.ContainsKey(gridIndex))
				{
					BatchEntry batchEntry = new BatchEntry();
					batchEntry.root = new GameObject("Batch " + gridIndex);
					batchEntry.root.transform.parent = base.transform;
					batchEntry.gridIndex = gridIndex;
					batchGrid.Add(gridIndex, batchEntry);
				}
				batchGrid[gridIndex].add(gameObject);
				if (!needRebatching.Contains(batchGrid[gridIndex]))
				{
					needRebatching.Add(batchGrid[gridIndex]);
				}
			}
		}
	}

	private void rebatch(BatchEntry batchEntry)
	{
		// Drops entries that now compare equal to null, such as destroyed objects, so Combine only
		// receives live objects.
		for (int i = batchEntry.gameObjects.Count - 1; i >= 0; i--)
		{
			if (batchEntry.gameObjects[i] == null)
			{
				batchEntry.gameObjects.RemoveAt(i);
			}
		}
		StaticBatchingUtility.Combine(batchEntry.gameObjects.ToArray(), batchEntry.root);
	}

	/// <summary>
	/// Flattens cell coordinates into one int: x cell + y cell × gridWidth + z cell × gridWidth ×
	/// gridHeight, where both sizes are the park size divided by 20 and rounded up. Example: xSize
	/// 100 and ySize 60 give width 5 and height 3, so position (45, 5, 70) maps to 2 + 0 + 3×15 =
	/// 47.
	/// </summary>
	public int getBatchGridIndex(Vector3 position)
	{
		int gridWidth = Mathf.CeilToInt((float)GameController.Instance.park.xSize / 20f);
		int gridHeight = Mathf.CeilToInt((float)GameController.Instance.park.ySize / 20f);
		return Mathf.FloorToInt(position.x / 20f) + Mathf.FloorToInt(position.y / 20f) * gridWidth + Mathf.FloorToInt(position.z / 20f) * gridWidth * gridHeight;
	}

	public virtual void drawDebugUI()
	{
		GUILayout.Label("RuntimeBatcher");
		GUILayout.Label("Batching queue length: " + batchingQueue.Count);
		if (batchLoopCoroutine != null)
		{
			// Counts down from 10 seconds, measured from when the current loop started.
			GUILayout.Label("Next rebatch in " + TextUtility.formatTime(10 - Mathf.FloorToInt(Time.realtimeSinceStartup - debugLastRebatchTriggerTime)));
		}
		if (!Global.USE_RUNTIME_BATCHER)
		{
			GUILayout.Label("RuntimeBatcher disabled");
			// The button calls the same stop routine that startRebatchTimer uses.
			if (GUILayout.Button("Trigger rebatching"))
			{
				startRebatchCoroutine();
			}
		}
	}
}
