using System.Collections.Generic;
using UnityEngine;

// Runs a callback once at the end of the current frame (after everything that frame got spawned or moved),
// however often it was requested for the same object; callbacks of objects destroyed in the meantime are dropped.
public class DelayedExecution : MonoBehaviour
{
	public delegate void Callback();

	private struct Entry
	{
		public GameObject gameObject;
		public Callback callback;
	}

	private static DelayedExecution __instance;

	private List<Entry> entries = new List<Entry>();
	private List<Entry> running = new List<Entry>();

	public static void add(GameObject gameObject, Callback callback)
	{
		if (__instance == null)
		{
			__instance = new GameObject("DelayedExecution").AddComponent<DelayedExecution>();
		}

		List<Entry> entries = __instance.entries;
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].gameObject == gameObject && entries[i].callback == callback)
			{
				return;
			}
		}
		entries.Add(new Entry { gameObject = gameObject, callback = callback });
	}

	private void LateUpdate()
	{
		// callbacks requested while running wait for the next frame
		List<Entry> toRun = entries;
		entries = running;
		running = toRun;

		foreach (Entry entry in toRun)
		{
			if (entry.gameObject == null)
			{
				continue;
			}
			try
			{
				entry.callback();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}
		}
		toRun.Clear();
	}
}
