/*
 * Randomizes a particle system's start delay and maximum emission rate within configured limits,
 * once on Awake and again on every start call, so separate instances play differently.
 */
using UnityEngine;

public class WaterParticleEffect : MonoBehaviour {
    public float maxStartDelay = 0f;
    public float maxEmissionRate = 0f;

    public ParticleSystem particleSystemInstance { get; private set; }

    private void Awake() {
        particleSystemInstance = GetComponent<ParticleSystem>();
        randomize();
    }

    public void start() {
        randomize();

        particleSystemInstance.Play();
    }

    private void randomize() {
        // A limit of zero leaves the system's own value untouched.
        if(maxStartDelay > 0f) {
            particleSystemInstance.startDelay = Random.Range(0f, maxStartDelay);
        }

        if(maxEmissionRate > 0f) {
            ParticleSystem.EmissionModule emission = particleSystemInstance.emission;
            // MinMaxCurve is a struct, so the changed curve has to be assigned back to the module.
            ParticleSystem.MinMaxCurve rate = emission.rate;
            rate.constantMax = Random.Range(0f, maxEmissionRate);
            emission.rate = rate;
        }
    }
}
