/*
 * Sets an AudioSource's volume to a base level times a gain that moves toward a target. Fade
 * starts or retargets the fade, and Update steps it each frame until the gain arrives.
 */
using UnityEngine;

// Fades the AudioSource of a Tat child in (from silence) or out over a given time.
public class AudioFader : MonoBehaviour
{
    public bool muteAfterFade;
    public bool Running { get; private set; }

    private AudioSource source;
    private TatChildController child;
    private float gain = 1f, target = 1f, speed, level = 1f;

    public void Fade(float time, float targetGain)
    {
        if (source == null)
        {
            source = GetComponent<AudioSource>();
            child = GetComponent<TatChildController>();
        }
        if (!Running)
        {
            // A fresh fade reads the base level from the Tat child's trigger and instance volumes,
            // or from the source when there is no child. A fade toward a positive gain starts from
            // silence.
            level = child != null ? child._triggerVolume * child.instanceVolume : source.volume;
            if (targetGain > 0f) gain = 0f;
        }
        target = targetGain;
        // A time of zero or less jumps straight to the target on the first step. A 2 s fade moves
        // the gain 0.5 per second.
        speed = time > 0f ? 1f / time : float.MaxValue;
        Running = true;
        Step(0f);
    }

    public void ResetFader()
    {
        Running = muteAfterFade = false;
        gain = target = 1f;
    }

    private void Update()
    {
        if (Running) Step(Time.deltaTime);
    }

    private void Step(float deltaTime)
    {
        gain = speed == float.MaxValue ? target : Mathf.MoveTowards(gain, target, deltaTime * speed);
        source.volume = level * gain;
        if (gain == target)
        {
            Running = false;
            // With muteAfterFade set, the source ends silent whatever the target was.
            if (muteAfterFade) source.volume = 0f;
        }
    }
}
