/*
 * Pulses the object's x and y scale around its starting scale with a sine wave, using unscaled
 * time so Time.timeScale has no effect.
 */
using UnityEngine;

public class BuildIndicatorBounceAnimator : MonoBehaviour {

    private float pos;
    private Vector3 defaultScale;
    private float scaleRange = 0.05f;
    private float scaleSpeed = 3f;
	// Use this for initialization
	void Start () {
        defaultScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
        pos += Time.unscaledDeltaTime * scaleSpeed;

        Vector3 scale = defaultScale;
        // This reduces to 1 + sin(pos) * 0.05, so the factor runs from 0.95 to 1.05.
        float m = 1 + (Mathf.Sin(pos) + 1) * scaleRange - scaleRange;
        scale.x *= m;
        scale.y *= m;
        

        transform.localScale = scale;
	}
}
