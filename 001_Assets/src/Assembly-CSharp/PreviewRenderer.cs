/*
 * Callers request pictures through render. Each request is either answered at once from the
 * per-key texture cache or the baked previews, or queued. LateUpdate takes the next entry and
 * makes a preview copy of the prefab, unless the caller supplied a prepared instance. It moves the
 * object to the renderer's position on the preview layer and has renderInstance frame it and draw
 * it into a new RenderTexture. The result goes into the cache when requested and then to the
 * callback, and the rendered object is destroyed. IOnPreviewRendered lets components of the copy
 * adjust themselves before the picture is taken.
 */
using System.Collections.Generic;
using UnityEngine;

// Objects that look different when only shown as a preview picture set themselves up for it here.
public interface IOnPreviewRendered
{
	void onPreviewRendered();
}

// Renders the pictures of objects in the builder menus and info windows: one queued object per frame is placed
// in front of the preview camera, framed by its renderers and rendered into a texture of its own.
public class PreviewRenderer : MonoBehaviour
{
	public delegate void OnRendered(GameObject prefab, Texture texture);

	public int textureSize = 256;

	/// <summary>
	/// Filled lazily by Instance from a prefab; Awake expects that prefab to have a Camera among
	/// its children.
	/// </summary>
	private static PreviewRenderer __instance;

	public static PreviewRenderer Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.previewRendererGO);
			}
			return __instance;
		}
	}

	private Camera previewCamera;
	private readonly Queue<RenderQueueEntry> renderQueue = new Queue<RenderQueueEntry>();
	/// <summary>
	/// Keyed by getCacheKey, so prefabs sharing a reference name share one texture; a destroyed
	/// texture compares equal to null in Unity and counts as missing.
	/// </summary>
	private readonly Dictionary<string, Texture> cachedTextures = new Dictionary<string, Texture>();

	private void Awake()
	{
		previewCamera = GetComponentInChildren<Camera>();
		// The camera only draws when renderInstance calls Render, and its culling mask sees only
		// the preview layer, so nothing else in the scene ends up in a picture.
		previewCamera.enabled = false;
		previewCamera.cullingMask = 1 << LayerMasks.ID_PREVIEWRENDERER;
	}

	public void render(GameObject prefab, OnRendered onRenderedHandler, bool cache)
	{
		render(new RenderQueueEntry { itemPrefab = prefab, onRenderedHandler = onRenderedHandler, cache = cache });
	}

	/// <summary>
	/// On a cache hit the handler runs before render returns; otherwise it runs in a later
	/// LateUpdate. Manually prepared instances are always queued, even with cache set.
	/// </summary>
	public void render(RenderQueueEntry renderQueueEntry)
	{
		if (renderQueueEntry.cache && !renderQueueEntry.isManuallyPreparedInstance)
		{
			Texture texture = fetchFromCache(renderQueueEntry.itemPrefab);
			if (texture != null)
			{
				if (renderQueueEntry.onRenderedHandler != null)
				{
					renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, texture);
				}
				return;
			}
		}
		renderQueue.Enqueue(renderQueueEntry);
	}

	public Texture fetchFromCache(GameObject prefab)
	{
		string key = getCacheKey(prefab);
		Texture texture;
		if (cachedTextures.TryGetValue(key, out texture) && texture != null)
		{
			return texture;
		}

		// A baked preview matches when its texture name equals the cache key; the first match is
		// returned and is not copied into cachedTextures.
		Texture[] bakedPreviews = ScriptableSingleton<BakedPreviewsManager>.Instance.bakedPreviews;
		if (bakedPreviews != null)
		{
			foreach (Texture bakedPreview in bakedPreviews)
			{
				if (bakedPreview != null && bakedPreview.name == key)
				{
					return bakedPreview;
				}
			}
		}
		return null;
	}

	// a manually prepared instance (e.g. a coaster with its train) shares the picture of the object it shows
	private static string getCacheKey(GameObject prefab)
	{
		SerializedMonoBehaviour serializedObject = prefab.GetComponentInChildren<SerializedMonoBehaviour>(true);
		return serializedObject != null ? serializedObject.getReferenceName() : prefab.name;
	}

	private void LateUpdate()
	{
		if (renderQueue.Count == 0)
		{
			return;
		}

		RenderQueueEntry entry = renderQueue.Dequeue();
		// An entry whose prefab is null or destroyed is dropped without calling its handler, and
		// nothing is rendered that frame.
		if (entry.itemPrefab == null)
		{
			return;
		}

		GameObject instance = entry.itemPrefab;
		if (!entry.isManuallyPreparedInstance)
		{
			// The prefab itself is left untouched; the copy's serialized components get isPreview
			// and dontSerialize before any onPreviewRendered hook is called.
			instance = Instantiate(entry.itemPrefab);
			foreach (SerializedMonoBehaviour serializedObject in instance.GetComponentsInChildren<SerializedMonoBehaviour>(true))
			{
				serializedObject.isPreview = true;
				serializedObject.dontSerialize = true;
			}
			foreach (IOnPreviewRendered onPreviewRendered in instance.GetComponentsInChildren<IOnPreviewRendered>(true))
			{
				onPreviewRendered.onPreviewRendered();
			}
		}

		instance.transform.position = transform.position;
		instance.SetActive(true);
		// Every transform, inactive ones included, moves to the preview layer, because the
		// camera's culling mask sees nothing else.
		foreach (Transform child in instance.GetComponentsInChildren<Transform>(true))
		{
			child.gameObject.layer = LayerMasks.ID_PREVIEWRENDERER;
		}

		Texture texture = renderInstance(instance, entry.downscaleBelowSize);
		if (entry.cache)
		{
			// Stored under the prefab's key, not the copy's, so later requests for the same prefab
			// are served from the cache.
			cachedTextures[getCacheKey(entry.itemPrefab)] = texture;
		}
		if (entry.onRenderedHandler != null)
		{
			entry.onRenderedHandler(entry.itemPrefab, texture);
		}

		// A manually prepared instance is destroyed here too, so callers must not keep using it
		// after handing it over.
		Destroy(instance);
	}

	private Texture renderInstance(GameObject instance, float downscaleBelowSize)
	{
		// Only mesh and skinned mesh renderers count; without any, the bounds stay a unit cube at
		// the instance's position.
		Bounds bounds = new Bounds(instance.transform.position, Vector3.one);
		bool hasBounds = false;
		foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>())
		{
			if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer))
			{
				continue;
			}
			if (!hasBounds)
			{
				bounds = renderer.bounds;
				hasBounds = true;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		// objects smaller than downscaleBelowSize are framed as if they had that size, so they show up smaller
		float radius = Mathf.Max(bounds.size.magnitude, downscaleBelowSize) / 2;
		// Perspective: the distance at which a sphere of this radius just fits the field of view,
		// e.g. radius 2 with fieldOfView 60 gives 2 / sin(30°) = 4. Orthographic: the size sets
		// the framing, so the camera only needs to sit outside the sphere.
		float distance = previewCamera.orthographic ? radius + 1 : radius / Mathf.Sin(previewCamera.fieldOfView * Mathf.Deg2Rad / 2);
		previewCamera.orthographicSize = radius;
		previewCamera.transform.position = bounds.center - previewCamera.transform.forward * distance;
		// The far plane only grows, so it always reaches past the back of the sphere.
		previewCamera.farClipPlane = Mathf.Max(previewCamera.farClipPlane, distance + radius * 2);

		// Each render gets its own textureSize by textureSize texture with a 24 bit depth buffer;
		// this texture is what the cache and the handler receive.
		RenderTexture renderTexture = new RenderTexture(textureSize, textureSize, 24);
		renderTexture.name = instance.name;
		previewCamera.targetTexture = renderTexture;
		previewCamera.Render();
		previewCamera.targetTexture = null;
		return renderTexture;
	}
}
