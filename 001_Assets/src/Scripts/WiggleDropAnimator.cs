/*
 * Start records the placed position and rotation as the target, and apply draws the object height
 * units above it, tilted by the tilt vector. Update first lets it fall; after landing it runs a
 * damped spring on tilt until it settles, then restores the exact target.
 */
using UnityEngine;

// Drops a freshly built object (rocks and the like) into its place, leaning the way the ghost was moving; on landing it
// puffs up dust and wobbles upright like a spring, then removes itself.
public class WiggleDropAnimator : MonoBehaviour {

    public Vector3 ghostVelocity;
    public GameObject plopParticlesGO;
    public float dropHeight = 1f;
    public float gravity = 20f;

    private Vector3 targetPosition;
    private Quaternion startRotation;
    private float height;
    private float fallSpeed;
    private bool landed;
    private Vector3 tilt;
    private Vector3 tiltVelocity;

    void Start() {
        targetPosition = transform.position;
        startRotation = transform.rotation;
        height = dropHeight;
        // Only horizontal ghost movement counts: a velocity of (10, 0, 0) gives (1, 0, 0), which
        // is clamped to length 0.5.
        tilt = Vector3.ClampMagnitude(new Vector3(ghostVelocity.x, 0f, ghostVelocity.z) * 0.1f, 0.5f);
        apply();
    }

    void Update() {
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);

        if (!landed) {
            fallSpeed += gravity * dt;
            height = Mathf.Max(0f, height - fallSpeed * dt);
            if (height <= 0f) {
                landed = true;
                // At impact this reverses the lean and makes it four times stronger, so the spring
                // swings the object past upright.
                tiltVelocity = -tilt * 4f;
                if (plopParticlesGO != null) {
                    GameObject plop = Instantiate(plopParticlesGO);
                    plop.transform.position = targetPosition;
                }
            }
        } else {
            // A stiffness of 150 with damping of 8 is below critical damping (about 24.5), so the
            // tilt overshoots a few times before settling.
            tiltVelocity += (-tilt * 150f - tiltVelocity * 8f) * dt;
            tilt += tiltVelocity * dt;
            if (tilt.magnitude < 0.001f && tiltVelocity.magnitude < 0.01f) {
                transform.position = targetPosition;
                transform.rotation = startRotation;
                Destroy(this);
                return;
            }
        }
        apply();
    }

    private void apply() {
        transform.position = targetPosition + Vector3.up * height;
        transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.up + tilt) * startRotation;
    }
}
