using System.Collections;
using UnityEngine;

// Removes many objects at once (the bulldozer's selection), spread over frames so big selections don't stall the game.
public class DestructManager : MonoBehaviour
{
	/// <summary>
	/// Time budget per frame in seconds (5 ms). Once removals exceed it, the rest wait for the next
	/// frame.
	/// </summary>
	private const float maxSecondsPerFrame = 0.005f;

	private static DestructManager __instance;

	public static DestructManager Instance
	{
		get
		{
			// Created from the prefab on first access.
			if (__instance == null)
			{
				__instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.destructManagerGO);
			}
			return __instance;
		}
	}

	// the objects are removed in the given order
	public void destruct(SerializedMonoBehaviour[] objects)
	{
		StartCoroutine(destructObjects(objects));
	}

	private IEnumerator destructObjects(SerializedMonoBehaviour[] objects)
	{
		float frameStartTime = Time.realtimeSinceStartup;
		foreach (SerializedMonoBehaviour serializedObject in objects)
		{
			// might have been removed together with an earlier one
			BuildableObject buildableObject = serializedObject as BuildableObject;
			if (buildableObject == null || !buildableObject.canBeDestroyedByPlayer())
			{
				continue;
			}

			buildableObject.destruct();

			// Checked after each removal, so at least one object is removed per frame even if it
			// alone takes longer than the budget.
			if (Time.realtimeSinceStartup - frameStartTime > maxSecondsPerFrame)
			{
				yield return null;
				frameStartTime = Time.realtimeSinceStartup;
			}
		}
	}
}
