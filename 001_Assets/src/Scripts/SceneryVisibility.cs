/*
 * Switches off the renderers of decoration objects once the main camera is farther away than a
 * distance that grows with the object's size, and switches them on again when the camera comes
 * closer. Objects enter through onNewObject and leave through onRemoveObject. Update walks the
 * dense entries list round-robin through nextIndex, and entryByObject finds an object's entry for
 * removal. setHidden is the only place that flips renderers and keeps hiddenCount.
 */
using System.Collections.Generic;
using UnityEngine;

// Hides scenery too far from the camera to be made out (the smaller the object, the sooner); a slice of the
// registered objects is checked every frame.
public class SceneryVisibility : MonoBehaviour
{
	private const float baseVisibleDistance = 40f;
	private const float visibleDistancePerSize = 60f;
	private const int checksPerFrame = 500;

	/// <summary>
	/// A class, not a struct: the list and the dictionary share one instance, so a change to index
	/// or hidden made through either is seen by both.
	/// </summary>
	private class Entry
	{
		public int index;
		public Renderer[] renderers;
		public Vector3 center;
		public float visibleDistanceSqr;
		public bool hidden;
	}

	private static SceneryVisibility __instance;

	public static SceneryVisibility Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new GameObject("SceneryVisibility").AddComponent<SceneryVisibility>();
			}
			return __instance;
		}
	}

	private readonly List<Entry> entries = new List<Entry>();
	private readonly Dictionary<BuildableObject, Entry> entryByObject = new Dictionary<BuildableObject, Entry>();
	private int nextIndex;
	private int hiddenCount;

	public void onNewObject(BuildableObject buildableObject)
	{
		// trees switch their renderers themselves when leaving the camera's view
		if (!(buildableObject is Deco) || buildableObject is TreeEntity || entryByObject.ContainsKey(buildableObject))
		{
			return;
		}

		Renderer[] renderers = buildableObject.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return;
		}

		// Starting the union from the first renderer's bounds keeps the world origin out of it;
		// the center found here is taken once, at registration.
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer renderer in renderers)
		{
			bounds.Encapsulate(renderer.bounds);
		}
		// Example: combined bounds whose size has magnitude 1 give 40 + 60 = 100 units, stored
		// squared as 10000 to compare against sqrMagnitude.
		float visibleDistance = baseVisibleDistance + bounds.size.magnitude * visibleDistancePerSize;

		Entry entry = new Entry { index = entries.Count, renderers = renderers, center = bounds.center, visibleDistanceSqr = visibleDistance * visibleDistance };
		entries.Add(entry);
		entryByObject.Add(buildableObject, entry);
	}

	public void onRemoveObject(BuildableObject buildableObject)
	{
		Entry entry;
		if (!entryByObject.TryGetValue(buildableObject, out entry))
		{
			return;
		}
		entryByObject.Remove(buildableObject);
		// Renderers are switched back on before the entry is dropped, so hiddenCount stays equal
		// to the number of hidden entries.
		setHidden(entry, false);

		// move the last entry into the removed one's place
		Entry last = entries[entries.Count - 1];
		entries[entry.index] = last;
		last.index = entry.index;
		entries.RemoveAt(entries.Count - 1);
	}

	private void Update()
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			return;
		}

		Vector3 cameraPosition = camera.transform.position;
		// Capped at the count so no entry is checked twice in one frame; with 2000 entries, each
		// one is checked every fourth frame.
		int checks = Mathf.Min(checksPerFrame, entries.Count);
		for (int i = 0; i < checks; i++)
		{
			if (nextIndex >= entries.Count)
			{
				nextIndex = 0;
			}
			Entry entry = entries[nextIndex++];
			setHidden(entry, (entry.center - cameraPosition).sqrMagnitude > entry.visibleDistanceSqr);
		}
	}

	private void setHidden(Entry entry, bool hidden)
	{
		if (hidden == entry.hidden)
		{
			return;
		}

		entry.hidden = hidden;
		hiddenCount += hidden ? 1 : -1;
		foreach (Renderer renderer in entry.renderers)
		{
			if (renderer != null)
			{
				renderer.enabled = !hidden;
			}
		}
	}

	public void drawDebugUI()
	{
		GUILayout.Label("SceneryVisibility");
		GUILayout.Label("Scenery objects: " + entries.Count + ", hidden by distance: " + hiddenCount);
	}
}
