/*
 * Drives one global Fabric parameter named ZoomLevel that serves as the music mix. Outside the
 * paused and track-builder states, the parameter follows the value passed to setZoomLevel. When
 * time speed drops to zero, or the track builder has been open for five real seconds, a coroutine
 * eases the parameter to 1 over five seconds. It starts a transition back toward the zoom level
 * when both states clear. updateMusicMix compares the desired state with musicEnforced and
 * restarts the transition only when that state changes.
 */
using UnityEngine;
using System.Collections;

public class BGMusicController : MonoBehaviour
{
	private static BGMusicController __instance;
	private bool gamePaused;
	private bool trackBuilderOpened;
	private bool musicEnforced;
	private float zoomLevel;

	public static BGMusicController Instance
	{
		// Lazily creates a host GameObject, so callers get an instance even if none was placed in
		// the scene.
		get {
			if (__instance == null) {
				GameObject gameObject = new GameObject("BGMusicController");
				__instance = gameObject.AddComponent<BGMusicController>();
			}
			return __instance;
		}
	}

	void Awake()
	{
		EventManager.Instance.OnTimeSpeedChanged += onTimeSpeedChanged;
	}

	void OnDestroy()
	{
		if (GameController.Instance.isQuittingGame) {
			return;
		}

		EventManager.Instance.OnTimeSpeedChanged -= onTimeSpeedChanged;
	}

	void onTimeSpeedChanged(float oldSpeed, float newSpeed)
	{
		setGamePaused(newSpeed == 0);
	}

	void setGamePaused(bool value)
	{
		gamePaused = value;
		updateMusicMix();
	}

	public void setZoomLevel(float zoomLevel)
	{
		this.zoomLevel = zoomLevel;
		updateMusicMix();
	}

	public void setTrackBuilderOpened(bool value)
	{
		trackBuilderOpened = value;

		// Cancelling any pending delayed update first leaves at most one pending after repeated
		// toggles; closing the builder applies at once.
		StopCoroutine("delayedUpdateMusicMix");
		if (!trackBuilderOpened)
		{
		    updateMusicMix();
		} else {
		    StartCoroutine("delayedUpdateMusicMix", 5);
		}
	}

	private bool shouldEnforceMusic()
	{
		return gamePaused || trackBuilderOpened;
	}

	void updateMusicMix()
	{
	    bool shouldEnforceMusic = this.shouldEnforceMusic();
	    // The fade restarts only when the enforced state flips, so repeated pause or zoom calls do
	    // not interrupt a running transition.
	    if (shouldEnforceMusic != musicEnforced) {
            musicEnforced = shouldEnforceMusic;

            StopCoroutine("transitionMusic");
            StartCoroutine("transitionMusic");
        }

	    if (!musicEnforced) {
	        setMusicVolume(zoomLevel);
	    }
	}

    IEnumerator delayedUpdateMusicMix(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        updateMusicMix();
    }

	IEnumerator transitionMusic()
	{
		float startVolume = Fabric.EventManager.Instance.GetGlobalParameter("ZoomLevel");

		float endVolume = zoomLevel;
		if (musicEnforced) {
			endVolume = 1.0f;
		}

		float t = 0f;
		while (t < 1f) {
			// Unscaled time keeps the fade running while the game is paused; t reaches 1 after
			// five real seconds.
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 5.0f);
			setMusicVolume(Mathfx.Hermite(startVolume, endVolume, t));

			yield return null;
		}
	}

	void setMusicVolume(float volume)
	{
		if (Fabric.EventManager.Instance != null) {
			Fabric.EventManager.Instance.SetGlobalParameter("ZoomLevel", volume);
		}
	}
}
