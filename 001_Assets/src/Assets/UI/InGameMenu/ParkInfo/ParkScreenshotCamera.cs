using UnityEngine;

public class ParkScreenshotCamera : MonoBehaviour
{
	Camera screenshotCamera;

	void Awake()
	{
		screenshotCamera = GetComponentInChildren<Camera>();
	}

	/// <summary>
	/// Frames every active mesh and skinned renderer of saved objects, renders at double size and
	/// scales down with Lanczos. The caller owns the returned texture.
	/// </summary>
	public Texture2D takeScreenshot(int width, int height)
	{
		bool hasBounds = false;
		Bounds bounds = new Bounds();

		foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())
		{
			foreach (Renderer renderer in serializedObject.GetComponentsInChildren<Renderer>())
			{
				bool isRelevantRenderer = renderer is MeshRenderer || renderer is SkinnedMeshRenderer;
				if (!isRelevantRenderer || !renderer.gameObject.activeInHierarchy)
					continue;
				if(!hasBounds)
				{
					bounds = renderer.bounds;
					hasBounds = true;
				}
				else
				{
					bounds.Encapsulate(renderer.bounds);
				}
			}
			// Material replacers are off during capture. Afterwards every one is switched on,
			// including any that were off before.
			foreach(var matReplacer in serializedObject.GetComponentsInChildren<MaterialReplacementManager>())
			    matReplacer.enabled = false;
		}

		// Half the bounds diagonal. The camera backs off that distance plus one unit. With no
		// renderers, the bounds stay zero-sized at the origin.
		float objectSize = bounds.size.magnitude / 2;
        screenshotCamera.transform.position = bounds.center;
        screenshotCamera.transform.position -= (objectSize + 1) * screenshotCamera.transform.forward;

        screenshotCamera.orthographicSize = objectSize;

		// Rendering at double size, such as 512×256 for a 256×128 result, then scaling down
		// smooths edges.
		const int superSize = 2;

		//we'll change the lod bias temporarily to make sure that all lods have the right detail level.
		//Culling checks if not in range will still be enforced.
		float originalLODBias = QualitySettings.lodBias;
		QualitySettings.lodBias = float.PositiveInfinity;

		//telling the rendering system to use the screenshot camera instead of the main camera,
		// otherwise all lods will be above maximum supported screen space error (inf).
		CullingGroupManager.Instance.setTargetCamera(screenshotCamera);

		RenderTexture rt = new RenderTexture(width * superSize, height * superSize, 24);
		screenshotCamera.targetTexture = rt;

		Texture2D screenShot = new Texture2D(width * superSize, height * superSize, TextureFormat.ARGB32, true);

		screenshotCamera.Render();

		RenderTexture.active = rt;

		screenShot.ReadPixels(new Rect(0, 0, width * superSize, height * superSize), 0, 0);

		screenshotCamera.targetTexture = null;
		RenderTexture.active = null;

		Destroy(rt);

		// The LOD bias and culling camera must be restored before returning, or later frames keep
		// the screenshot settings.
		QualitySettings.lodBias = originalLODBias;
		CullingGroupManager.Instance.setTargetCamera(Camera.main);

		var srcPixels = screenShot.GetPixels32();
		int srcW = screenShot.width;

		Destroy(screenShot);
		screenShot = null;

		srcPixels = ScaleUnityTexture.ScaleLanczos(srcPixels, srcW, width, height);

		screenShot = new Texture2D(width, height, TextureFormat.RGBA32, false);
		screenShot.SetPixels32(srcPixels);

		foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())
		{
			foreach (var matReplacer in serializedObject.GetComponentsInChildren<MaterialReplacementManager>())
				matReplacer.enabled = true;
		}

		return screenShot;
	}
}
