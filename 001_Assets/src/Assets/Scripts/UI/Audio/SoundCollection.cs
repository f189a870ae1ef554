/*
 * Plays one of several clips, choosing a different clip from the last one played.
 */
using UnityEngine;

public class SoundCollection : SoundContainer
{
	public AudioClip[] soundEffects;

	private int lastPlayedIndex;

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		lastPlayedIndex = getRandomClipIndex();
		AudioUtility.playAtPoint(audioSourcePrefab, soundEffects[lastPlayedIndex], source.transform.position);
	}

	public override void play(GameObject source)
	{
		lastPlayedIndex = getRandomClipIndex();
		float maxDistance = 1f;
		AudioSource.PlayClipAtPoint(soundEffects[lastPlayedIndex], source.transform.position, maxDistance);
	}

	public override void play(AudioSource source)
	{
		lastPlayedIndex = getRandomClipIndex();
		source.PlayOneShot(soundEffects[lastPlayedIndex]);
	}

	/// <summary>
	/// Adds 1..Length-1 to the last index modulo Length, so with two or more clips the same clip
	/// never plays twice in a row. Example: 4 clips, last 2, roll 3 gives 1.
	/// </summary>
	private int getRandomClipIndex()
	{
		return (Random.Range(1, soundEffects.Length) + lastPlayedIndex) % soundEffects.Length;
	}
}
