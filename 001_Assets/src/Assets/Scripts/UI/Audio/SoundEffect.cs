/*
 * Single-clip container: the overloads play the clip via AudioUtility at the object's position, as
 * a one-off at volume 1 there, or as a one-shot on a source.
 */
using UnityEngine;

public class SoundEffect : SoundContainer
{
	public AudioClip soundEffect;

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		AudioUtility.playAtPoint(audioSourcePrefab, soundEffect, source.transform.position);
	}

	public override void play(GameObject source)
	{
		AudioSource.PlayClipAtPoint(soundEffect, source.transform.position, 1f);
	}

	public override void play(AudioSource source)
	{
		source.PlayOneShot(soundEffect);
	}
}
