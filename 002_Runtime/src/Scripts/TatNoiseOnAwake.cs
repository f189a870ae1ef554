/*
 * Plays the assigned sound, attached to this transform, when the object awakes.
 */
using UnityEngine;

public class TatNoiseOnAwake : MonoBehaviour
{
    public TatSoundObject AudioEvent;

    public void Awake()
    {
        if (AudioEvent != null)
        {
            TatManager.PlaySound(AudioEvent, transform);
        }
    }
}
