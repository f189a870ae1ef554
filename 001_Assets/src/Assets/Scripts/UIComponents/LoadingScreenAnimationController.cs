/*
 * Runs the loading screen's visuals: the fade in and out of its CanvasGroup, and a procession of
 * randomly dressed peeps walking across it. The peeps are filmed by peepCamera into a screen-sized
 * temporary RenderTexture shown in peepImage. The caller awaits animateIn, which then starts
 * spawnPeeps to add one peep every two real seconds. Kill stops all coroutines, fades the screen
 * out and destroys root. All timing uses unscaled or real time, so it runs whatever the game's
 * time scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenAnimationController : MonoBehaviour
{
    public Material peepMaterial;
    public GameObject peepRootGO;
    public Camera peepCamera;
    public RawImage peepImage;
    public CanvasGroup canvasGroup;
    public float fadeInDuration;
    public float fadeOutDuration;
    public GameObject root;
    private RenderTexture peepRenderTexture;

	private void Start ()
    {
        // The temporary texture is released in OnDestroy; it keeps the size the screen had at
        // Start.
        peepRenderTexture = RenderTexture.GetTemporary(Screen.width, Screen.height);
        peepImage.texture = peepRenderTexture;

        peepCamera.targetTexture = peepRenderTexture;

        canvasGroup.alpha = 0f;
	}

    public void Kill()
    {
        // Stops spawnPeeps and every peep walk before the fade-out starts.
        StopAllCoroutines();
        StartCoroutine(animateKill());
    }

    private IEnumerator animateKill()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        float t = 0f;
        while (t < 1f)
        {
            // t is not clamped, but Lerp clamps it, so alpha ends at 0.
            t += Time.unscaledDeltaTime / fadeOutDuration;

            canvasGroup.alpha = Mathf.Lerp(1f, 0f, t);

            yield return null;
        }

        Destroy(root);
    }

    private void OnDestroy()
    {
        RenderTexture.ReleaseTemporary(peepRenderTexture);
    }

    public IEnumerator animateIn()
    {
        // Every AudioSource's volume is recorded so each fades from its own level to 0 alongside
        // the screen; the volumes are not restored here.
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        float[] volumes = new float[audioSources.Length];

        for (int i = 0; i < audioSources.Length; i++)
        {
            volumes[i] = audioSources[i].volume;
        }

		canvasGroup.alpha = 0f;
		float t = 0f;

	    while (t < 1f)
	    {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / fadeInDuration);

		    canvasGroup.alpha = Mathf.Lerp(0f, 1f, t);

	        for (int i = 0; i < audioSources.Length; i++)
	        {
	            audioSources[i].volume = Mathf.Lerp(volumes[i], 0f, t);
	        }

	        yield return null;
	    }

        canvasGroup.alpha = 1f;

        // Started on this component, so Kill's StopAllCoroutines ends it.
        StartCoroutine(spawnPeeps());
    }

    private IEnumerator spawnPeeps()
    {
        // Acts as the due time of the next peep and advances by 2 per spawn. The inner loop
        // catches up after a late wake, e.g. at 2.3 s it spawns the peep due at 2 s and sets the
        // next due time to 4 s.
        float loadingStartTime = Time.realtimeSinceStartup;

        while (true)
        {
            while (Time.realtimeSinceStartup - loadingStartTime >= 0f)
            {
                addPeep(loadingStartTime);
                loadingStartTime += 2f;
            }

            yield return new WaitForSecondsRealtime(1f);
        }
    }

    private void addPeep(float loadingStartTime)
    {
        GameObject peepObject = spawnPeep();

        StartCoroutine(animatePeep(peepObject, loadingStartTime));
    }

    /// <summary>
    /// Each peep is placed from its own due time, not its spawn time, so a late one starts already
    /// advanced and the spacing stays even. At 0.3 units per second, a peep 0.3 s late starts 0.09
    /// units in.
    /// </summary>
    private IEnumerator animatePeep(GameObject peepObject, float loadingStartTime)
    {
        peepObject.transform.parent = transform;
        peepObject.transform.forward = Vector3.forward;

        // Start and end sit at the left and right screen edges, 10 units from the camera, shifted
        // 0.2 back and forward in z. Only z is compared, so the walk ends once the peep passes the
        // right edge's z.
        Vector3 startPosition = peepCamera.ScreenToWorldPoint(new Vector3(0f, 0f, 10f)) - new Vector3(0f, 0f, 0.2f);
        Vector3 endPosition = peepCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0f, 10f)) + new Vector3(0f, 0f, 0.2f);

        bool running = true;
        while (running)
        {
            peepObject.transform.localPosition = startPosition + (0.3f * (Time.realtimeSinceStartup - loadingStartTime) * Vector3.forward);

            if (peepObject.transform.localPosition.z > endPosition.z)
            {
                running = false;
                Destroy(peepObject);
            }

            yield return null;
        }
    }

    private GameObject spawnPeep()
    {
        GameObject peepInstance = Instantiate(peepRootGO);
        peepInstance.SetActive(true);

        BodyPartsContainer bodyPartsContainer = ScriptableSingleton<AssetManager>.Instance.maleGuestBodyparts;
        // Range(0, 2) yields 0 or 1, a 50/50 pick between the two body part sets.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            bodyPartsContainer = ScriptableSingleton<AssetManager>.Instance.femaleGuestBodyparts;
        }

        Animator animatorComponent = peepInstance.GetComponent<Animator>();
        animatorComponent.fireEvents = false;
        PersonStitcher.stitch(peepInstance, bodyPartsContainer, UnityEngine.Random.Range(0, bodyPartsContainer.getHeadsCount(true)), UnityEngine.Random.Range(0, bodyPartsContainer.getTorsosCount(true)), UnityEngine.Random.Range(0, bodyPartsContainer.getLegsCount(true)));

        // Looked up before OptimizeTransformHierarchy, which keeps only the named head transform
        // exposed so the hairstyle can be parented to it.
        Transform headTransform = peepInstance.transform.FindRecursive("HeadJ");
        AnimatorUtility.OptimizeTransformHierarchy(peepInstance, new string[] { headTransform.name });

        GameObject hairstyleObject = Instantiate(bodyPartsContainer.getHairstyle(UnityEngine.Random.Range(0, bodyPartsContainer.getHairstylesCount(true)), true));
        hairstyleObject.transform.parent = headTransform;
        hairstyleObject.transform.localPosition = Vector3.zero;
        hairstyleObject.transform.localRotation = Quaternion.Euler(90f, 270f, 0f);

        // Rebinds after stitching and the hierarchy change so the Animator picks up the new bones.
        animatorComponent.Rebind();
        animatorComponent.SetFloat(Person.animationParamWalkingSpeed, 0.25f); 

        Utility.turnIntoMaterial(peepInstance.transform, peepMaterial);
        return peepInstance;
    }
}
