using UnityEngine;

public class BuildIndicatorArrowAnimator : MonoBehaviour
{
    private float pos;
    private Vector3 startingPos;
    public Vector3 bounceTranslation = Vector3.forward * 0.15f;
    // Use this for initialization
    void Awake()
    {
        startingPos = transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the arrow moving while the game is paused. One bounce takes 2π/5,
        // about 1.26 seconds.
        pos += Time.unscaledDeltaTime * 5;
        transform.localPosition = startingPos + bounceTranslation* Mathf.Sin(pos);
    }
}
