/*
 * Starts the attached AudioSource silent and raises it to targetVolume along a Hermite curve over
 * fadeDuration unscaled seconds, then sets the exact volume.
 */
using System.Collections;
using UnityEngine;

public class FadeSoundIn : MonoBehaviour
{
	private AudioSource audioSource;

	public float fadeDuration = 1.5f;

	public float targetVolume = 1f;

	private void Start()
	{
		audioSource = GetComponent<AudioSource>();
		StartCoroutine(fadeAudioIn());
	}

	private IEnumerator fadeAudioIn()
	{
		audioSource.volume = 0f;
		audioSource.Play();
		float t = 0f;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime / fadeDuration;
			audioSource.volume = Mathfx.Hermite(0f, targetVolume, t);
			yield return null;
		}
		audioSource.volume = targetVolume;
	}
}
