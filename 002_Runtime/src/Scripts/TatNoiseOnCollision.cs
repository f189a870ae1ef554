/*
 * Plays the assigned sound on hard collisions, passing a 0–1 strength as the first input
 * parameter, with a cooldown between triggers.
 */
using UnityEngine;

public class TatNoiseOnCollision : MonoBehaviour
{
    public TatSoundObject AudioEvent;
    public float minMagnitude = 5.0f;
    public float minTriggerDelay = .5f; //in seconds
    public bool staticOtputToggle;
    public float staticOutput = 1f;
    public bool graphDebugInfo;
    /// <summary>
    /// Starts at 0, so a hit within minTriggerDelay of the run starting is ignored.
    /// </summary>
    private float _lastCollision;

    void Update()
    {

    }

    protected void OnCollisionEnter(Collision col)
    {
        if (AudioEvent != null)
        {
            float magnitude = col.relativeVelocity.magnitude;

            if (magnitude >= minMagnitude && Time.time - _lastCollision > minTriggerDelay)
            {
                float value;
                if (!staticOtputToggle)
                {
                    value = magnitude;
                    // Uses a log scale of the excess over minMagnitude. With a minimum of 5, a
                    // speed of 25 gives log10(2) ≈ 0.30 and 105 gives 1, while any speed up to 15
                    // clamps to 0.
                    value = Mathf.Clamp01(Mathf.Log10((magnitude - minMagnitude) / 10));
                    if (TatManager.Instance.config.debugMode) { Debug.Log(AudioEvent.name + " triggered at a magnitude of " + magnitude + " / result: " + value); }
                }
                else
                {
                    value = staticOutput;
                }
                TatManager.PlaySound(AudioEvent, transform, value);
                _lastCollision = Time.time;
            }
        }
    }
}
