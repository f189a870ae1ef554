/*
 * Plays the assigned sound, attached to this transform, when Start runs.
 */
using UnityEngine;

public class TatNoiseOnStart : MonoBehaviour
{
    public TatSoundObject AudioEvent;

    public void Start()
    {
        if (AudioEvent != null)
        {
            TatManager.PlaySound(AudioEvent, transform);
        }
    }
}
