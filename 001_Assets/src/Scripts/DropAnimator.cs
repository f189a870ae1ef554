using UnityEngine;

// Drops a freshly built object from above into its place, falling faster and faster; tells when it has landed and
// then removes itself. Its parts fall: the object itself stays where it was built, where the game reads and keeps it.
public class DropAnimator : MonoBehaviour {

    public delegate void OnAnimationFinishedHandler();

    public event OnAnimationFinishedHandler OnAnimationFinished;

    public float dropHeight = 2f;
    public float gravity = 20f;

    private Transform[] parts;
    private Vector3[] partPositions;
    private float height;
    private float fallSpeed;

    void Awake() {
        parts = new Transform[transform.childCount];
        partPositions = new Vector3[parts.Length];
        for (int i = 0; i < parts.Length; i++) {
            parts[i] = transform.GetChild(i);
            partPositions[i] = parts[i].localPosition;
        }
        height = dropHeight;
        lift();
    }

    void Update() {
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        fallSpeed += gravity * dt;
        height = Mathf.Max(0f, height - fallSpeed * dt);
        lift();

        if (height <= 0f) {
            if (OnAnimationFinished != null)
                OnAnimationFinished();
            Destroy(this);
        }
    }

    // the parts as high over their places as the object now falls
    private void lift() {
        Vector3 up = transform.InverseTransformVector(Vector3.up * height);
        for (int i = 0; i < parts.Length; i++)
            if (parts[i] != null) parts[i].localPosition = partPositions[i] + up;
    }
}
