using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TVImageController : MonoBehaviour
{
    private const int tvTextureSize = 256;
    private const int capturedImagesCount = 4;
    private const int capturedImageCycleDuration = 10;

    private static TVImageController __instance;

    public Camera tvImageCaptureCamera;
    public Material tvImageMaterialInstance { get; private set; }
    public Material tvImageBrokenMaterialInstance { get; private set; }

    private bool tvsAreOn;

    private List<Texture2D> capturedTVImages = new List<Texture2D>();
    private bool hasImages;

    private Vector2 tvNoiseOffset;
    private Color screenEmissionColor = new Color(0.75f, 0.75f, 0.75f);

    private bool isSetup;

    public static TVImageController Instance
    {
        get
        {
            // Created lazily from the AssetManager prefab on first access.
            if (__instance == null)
            {
                __instance = Object.Instantiate<TVImageController>(ScriptableSingleton<AssetManager>.Instance.tvImageController);
            }
            return __instance;
        }
    }

    public void setup()
    {
        if (isSetup)
        {
            return;
        }
        isSetup = true;
    }

    private void Awake()
    {
        // Copies of the asset materials, so the per-frame offsets and colours never change the
        // shared asset. The screen starts black until the first fade-in.
        tvImageMaterialInstance = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.tvImageMaterial);
        tvImageMaterialInstance.color = Color.black;
        tvImageMaterialInstance.SetColor("_EmissionColor", Color.black);
        tvImageBrokenMaterialInstance = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.tvImageBrokenMaterial);
        // The camera never renders by itself. It only captures through the explicit Render() call
        // below.
        tvImageCaptureCamera.enabled = false;
    }

    private void Start()
    {
        // Start with empty images
        for (int i = 0; i < capturedImagesCount; i++)
        {
            // Four blank 256x256 textures, so cycleTVImages can index them before any capture
            // exists.
            capturedTVImages.Add(new Texture2D(tvTextureSize, tvTextureSize, TextureFormat.ARGB32, false));
        }

        StartCoroutine(updateTVImage());
        StartCoroutine(cycleTVImages());
    }

    private void Update()
    {
        // Add some random noise to the TV material when viewing a camera image
        tvNoiseOffset.x = Random.value;
        tvImageMaterialInstance.SetTextureOffset("_DetailAlbedoMap", tvNoiseOffset);

        // And a random noise offset to the static one
        tvImageBrokenMaterialInstance.SetTextureOffset("_MainTex", new Vector2(Random.value, Random.value));
    }

    private IEnumerator updateTVImage()
    {
        while (true)
        {
            // Turn camera on, enable rendering
            tvImageCaptureCamera.gameObject.SetActive(true);
            RenderTexture renderTexture = RenderTexture.GetTemporary(tvTextureSize, tvTextureSize, 24);

            // Get all attractions
            IList<Attraction> attractions = GameController.Instance.park.getAttractions();
            // The index is incremented before use, so capture starts at the attraction after this
            // random one.
            int attractionIndex = Random.Range(0, attractions.Count);

            // For each cycle (which has it's own image), adjust the camera, take a screenshot and put it in the TV material
            for (int j = 0; j < capturedTVImages.Count && attractions.Count > 0; j++)
            {
                // With fewer attractions than images, attractions repeat. For example, two
                // attractions fill four slots as A, B, A, B.
                attractionIndex = (attractionIndex + 1) % attractions.Count;
                Attraction attraction = attractions[attractionIndex];

                // Capture the picture
                // Adjust the angle of the camera randomly
                Vector3 angle = tvImageCaptureCamera.transform.eulerAngles;
                // Yaw is a multiple of 90 plus atan(0.5), about 26.57 degrees.
                angle.y = Random.Range(0, 4) * 90 + Mathf.Atan(0.5f) * Mathf.Rad2Deg;
                tvImageCaptureCamera.transform.eulerAngles = angle;

                // Adjust the height of the camera randomly
                Vector3 pos = tvImageCaptureCamera.transform.position;
                // The int overload excludes the max, giving heights 125 to 174.
                pos.y = Random.Range(125, 175);
                tvImageCaptureCamera.transform.position = pos;

                // Move the camera position back so that it points at the center of the attraction,
                // but keep the angle unaltered.
                Plane cameraPlane = new Plane(Vector3.up, tvImageCaptureCamera.transform.position);
                Ray cameraPlaneRay = new Ray(attraction.getCameraFocusPoint(), -tvImageCaptureCamera.transform.forward);
                float enter;
                cameraPlane.Raycast(cameraPlaneRay, out enter);
                tvImageCaptureCamera.transform.position = cameraPlaneRay.GetPoint(enter);

                // Force rendering, capture and disable rendering again
                tvImageCaptureCamera.targetTexture = renderTexture;
                tvImageCaptureCamera.Render();
                // ReadPixels reads from the active render texture, so it must be set first.
                RenderTexture.active = renderTexture;
                Texture2D image = capturedTVImages[j];
                image.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                image.Apply();
                hasImages = true;
                // One capture per frame spreads the rendering cost.
                yield return null;
            }

            RenderTexture.ReleaseTemporary(renderTexture);

            // Turn camera off
            tvImageCaptureCamera.gameObject.SetActive(false);

            // Waits 4 * 10 = 40 s, one full display cycle, before capturing again.
            yield return new WaitForSeconds(capturedImagesCount * capturedImageCycleDuration);
        }
    }


    private IEnumerator cycleTVImages()
    {
        while (true)
        {
            // Make the tv images cycle
            for (int j = 0; j < capturedTVImages.Count && hasImages; j++)
            {
                tvImageMaterialInstance.mainTexture = capturedTVImages[j];
                tvImageMaterialInstance.SetTexture("_EmissionMap", capturedTVImages[j]);

                // Wait while TVs are on
                if (tvsAreOn)
                {
                    yield return new WaitForSeconds(capturedImageCycleDuration);
                }
                else
                {
                    break;
                }
            }
            // Fade from black and white to color
            if (!tvsAreOn && hasImages)
            {
                float t = 0;
                // The fade takes 1 s of scaled time and pauses while timeScale is 0.
                while (t < 1)
                {
                    t = Mathf.Clamp01(t + Time.deltaTime);
                    tvImageMaterialInstance.color = Color.Lerp(Color.black, Color.white, t);
                    tvImageMaterialInstance.SetColor("_EmissionColor", Color.Lerp(Color.black, screenEmissionColor, t));
                    yield return null;
                }
                // Nothing in this class sets tvsAreOn back to false, so the fade runs at most
                // once.
                tvsAreOn = true;
                // Also wait an additional cycle after we faded.
                yield return new WaitForSeconds(capturedImageCycleDuration);
            }

            // Keeps the outer loop from spinning within one frame while hasImages is false.
            yield return null;
        }
    }
}
