/*
 * Plays a clip once from a source spawned at a position, then queues that source for recycling
 * after the clip length.
 */
using UnityEngine;

public abstract class AudioUtility {
	
	public static void playAtPoint(AudioSource audioSourcePrefab, AudioClip clip, Vector3 position) {
		AudioSource audioSource = audioSourcePrefab.Spawn(position);
		audioSource.PlayOneShot(clip);
		DelayedAudioSourceRecycler.Instance.delayedRecycle(audioSource,clip.length);
	}
}
