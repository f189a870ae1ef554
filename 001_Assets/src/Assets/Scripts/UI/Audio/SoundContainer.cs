/*
 * Base for sound assets that play through a prefab source, at an object's position, or on an
 * existing source.
 */
using UnityEngine;

public abstract class SoundContainer : ScriptableObject
{
	public abstract void play(AudioSource audioSourcePrefab, GameObject source);

	public abstract void play(GameObject source);

	public abstract void play(AudioSource source);
}
