/*
 * Takes an isolated screenshot of a group of objects for a blueprint preview. Active mesh
 * renderers are moved to layer 22 through TemporaryLayerReplacement components and
 * MaterialReplacementManagers are disabled. The child camera is then fitted to the combined
 * bounds, and a render at twice the size is read back and Lanczos-scaled to the requested size.
 * Afterwards managers are re-enabled and every layer replacement in the children is killed.
 */
using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;

public class BlueprintScreenshotCamera : MonoBehaviour {

    private Camera screenshotCamera;

    public BlueprintScreenshotCamera() {
        
    }

    private void Awake() {
        screenshotCamera = GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// gameObjects needs at least one element; if no renderer qualifies, the bounds stay zero-sized
    /// at the origin.
    /// </summary>
    public Texture2D takeScreenshot(int width, int height, params GameObject[] gameObjects) {
        Vector3 firstPos = gameObjects[0].transform.position;

        bool b = false;
        Bounds bounds = new Bounds();

        foreach (GameObject gameObject in gameObjects) {
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>()) {
                if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer) || !renderer.gameObject.activeInHierarchy) {
                    continue;
                }

                // Renderers already on layer 22, or already carrying a TemporaryLayerReplacement,
                // get no new component.
                if (renderer.gameObject.layer != 22) {
                    TemporaryLayerReplacement tlr = renderer.gameObject.GetComponent<TemporaryLayerReplacement>();
                    if (tlr == null) {
                        tlr = renderer.gameObject.AddComponent<TemporaryLayerReplacement>();
                        tlr.setLayer(22);
                    }
                }

                // The first bounds replaces the default one instead of being merged, so the empty
                // bounds at the origin is never included.
                if (!b) {
                    bounds = renderer.bounds;
                    b = true;
                } else {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            foreach (MaterialReplacementManager manager in gameObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                manager.enabled = false;
            }
        }

        Vector3 c = bounds.center;
        Vector3 size = bounds.size;

        // Radius of a sphere around the bounds; for example, a 6 by 8 by 0 box has magnitude 10
        // and radius 5.
        float a = size.magnitude / 2f;
        float f = 2f * Mathf.Atan(Mathf.Tan(screenshotCamera.fieldOfView * Mathf.Deg2Rad / 2) * screenshotCamera.aspect) * Mathf.Rad2Deg;
        float fov = Mathf.Min(screenshotCamera.fieldOfView, f);
        float d = a / Mathf.Sin(fov * Mathf.Deg2Rad / 2f);

        screenshotCamera.transform.position = bounds.center;
        // Placing the camera one unit more than the radius behind the centre, along its own
        // forward, makes the bounding sphere begin one unit in front of the camera.
        screenshotCamera.transform.position -= (a + 1f) * screenshotCamera.transform.forward;
        // For an orthographic camera, half the view height equals the radius, so the whole sphere
        // fits vertically.
        screenshotCamera.orthographicSize = a;
        int upScale = 2;
        // Rendering at twice the size and scaling down smooths edges; a 512 by 512 request renders
        // at 1024 by 1024.
        RenderTexture renderTexture = new RenderTexture(width * upScale, height * upScale, 24);
        screenshotCamera.targetTexture = renderTexture;

        Texture2D screenshot = new Texture2D(width * upScale, height * upScale, TextureFormat.ARGB32, true);
        screenshotCamera.Render();
		RenderTexture.active = renderTexture;
        screenshot.ReadPixels(new Rect(0, 0, width * upScale, height * upScale), 0, 0);

        screenshotCamera.targetTexture = null;
        RenderTexture.active = null;

        UnityEngine.Object.Destroy(renderTexture);

        Color32[] pixels = screenshot.GetPixels32();
        int w = screenshot.width;
        int h = screenshot.height;

        screenshot = null;

        pixels = ScaleUnityTexture.ScaleLanczos(pixels, w, width, height);

        // The final texture has no mipmaps, unlike the read-back one.
        screenshot = new Texture2D(width, height, TextureFormat.RGBA32, false);
        screenshot.SetPixels32(pixels);

        foreach (GameObject gameObject in gameObjects) {
            foreach (MaterialReplacementManager manager in gameObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                manager.enabled = true;
            }

            foreach (TemporaryLayerReplacement tlr in gameObject.GetComponentsInChildren<TemporaryLayerReplacement>()) {
                tlr.Kill();
            }
        }

        return screenshot;
    }

	/// <summary>
	/// Objects that are children of another object in the array are skipped, because moving the
	/// parent already moves them and they would otherwise move twice.
	/// </summary>
	private void moveObjects(GameObject[] gameObjects, Vector3 translation) {
        foreach (GameObject c in gameObjects) {
            bool addPositionChange = true;
            foreach (GameObject c1 in gameObjects) {
                if (c == c1) {
                    continue;
                }
                if (c.transform.IsChildOf(c1.transform)) {
                    addPositionChange = false;
                    break;
                }
            }
            if (!addPositionChange) {
                continue;
            }
            c.transform.position += translation;
        }
	}

	/// <summary>
	/// Uses the same parent check as moveObjects, so nested objects turn only with their parent.
	/// </summary>
	private void rotateObjects(GameObject[] gameObjects, Vector3 point, Vector3 axis, float angle) {
        foreach (GameObject c in gameObjects) {
            bool addRotationChange = true;
            foreach (GameObject c1 in gameObjects) {
                if (c == c1) {
                    continue;
                }
                if (c.transform.IsChildOf(c1.transform)) {
                    addRotationChange = false;
                    break;
                }
            }
            if (!addRotationChange) {
                continue;
            }
            c.transform.RotateAround(point, axis, angle);
        }
	}
}
