using UnityEngine;

// Drops a freshly built object from above into its place, falling faster and faster; tells when it has landed and
// then removes itself.
public class DropAnimator : MonoBehaviour {

    public delegate void OnAnimationFinishedHandler();

    public event OnAnimationFinishedHandler OnAnimationFinished;

    public float dropHeight = 2f;
    public float gravity = 20f;

    public Vector3 targetPosition { get; private set; } // where it lands, as a savegame stores it
    private float height;
    private float fallSpeed;

    void Awake() {
        targetPosition = transform.position;
        height = dropHeight;
        transform.position = targetPosition + Vector3.up * height;
    }

    void Update() {
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        fallSpeed += gravity * dt;
        height = Mathf.Max(0f, height - fallSpeed * dt);
        transform.position = targetPosition + Vector3.up * height;

        if (height <= 0f) {
            if (OnAnimationFinished != null)
                OnAnimationFinished();
            Destroy(this);
        }
    }
}
