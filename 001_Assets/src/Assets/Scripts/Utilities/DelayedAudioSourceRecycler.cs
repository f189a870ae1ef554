/*
 * Hands each pooled audio source back to ObjectPoolExtensions after a wait, using one coroutine
 * per source that runs on a single shared object.
 */
using System.Collections;
using UnityEngine;

// Puts pooled one-shot audio sources back into their pool once their clip has played.
public class DelayedAudioSourceRecycler : MonoBehaviour
{
	private static DelayedAudioSourceRecycler __instance;

	public static DelayedAudioSourceRecycler Instance
	{
		get
		{
			if (__instance == null)
			{
				// The shared object is created lazily on first access, under its own new
				// GameObject.
				__instance = new GameObject("DelayedAudioSourceRecycler").AddComponent<DelayedAudioSourceRecycler>();
			}
			return __instance;
		}
	}

	public void delayedRecycle(AudioSource audioSource, float delay)
	{
		StartCoroutine(recycle(audioSource, delay));
	}

	private IEnumerator recycle(AudioSource audioSource, float delay)
	{
		// Realtime waiting keeps the delay in real seconds, so pausing or scaling game time does
		// not hold sounds back.
		yield return new WaitForSecondsRealtime(delay);
		// The Unity null check skips sources that were destroyed during the wait.
		if (audioSource != null)
		{
			audioSource.Recycle();
		}
	}
}
