using UnityEngine;

// Wobbles a freshly built path attachment back and forth along its forward axis like a spring, then removes itself.
public class ForwardWiggleAnimator : MonoBehaviour {

    public float startTilt = 12f;

    private Quaternion startRotation;
    private float tilt;
    private float tiltVelocity;

    void Start() {
        startRotation = transform.rotation;
        tilt = startTilt;
        apply();
    }

    void Update() {
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        tiltVelocity += (-tilt * 150f - tiltVelocity * 8f) * dt;
        tilt += tiltVelocity * dt;
        if (Mathf.Abs(tilt) < 0.01f && Mathf.Abs(tiltVelocity) < 0.1f) {
            transform.rotation = startRotation;
            Destroy(this);
            return;
        }
        apply();
    }

    private void apply() {
        transform.rotation = Quaternion.AngleAxis(tilt, startRotation * Vector3.right) * startRotation;
    }
}
