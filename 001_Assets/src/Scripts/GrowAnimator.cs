using UnityEngine;

// Grows a freshly built object from startScale (relative to its own scale, per axis) to its full size with a little
// bounce, then removes itself.
public class GrowAnimator : MonoBehaviour {

    public Vector3 startScale = Vector3.zero;
    public float duration = 0.5f;

    private Vector3 targetScale;
    private float t;

    void Start() {
        targetScale = transform.localScale;
        transform.localScale = Vector3.Scale(targetScale, startScale);
    }

    void Update() {
        t = Mathf.Min(1f, t + Mathf.Min(0.1f, Time.unscaledDeltaTime) / duration);
        transform.localScale = Vector3.Scale(targetScale, Mathfx.Berp(startScale, Vector3.one, t));

        if (t >= 1f) {
            transform.localScale = targetScale;
            Destroy(this);
        }
    }
}
