/*
 * Serializable holder for a single audio clip.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundEffectSettings
{
	public AudioClip audioClip;
}
