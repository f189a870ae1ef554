/*
 * Turns the light rig around its local x axis at rotationSpeed degrees per second. While its y
 * angle reads 180, both lights fade out; otherwise they fade in, toward the intensities they had
 * at Start.
 */
using UnityEngine;

public class DaynightRotator : MonoBehaviour
{
    public bool rotatorEnabled = true;

    public Light keyLight;
    public Light fillLight;
    public float rotationSpeed = 2f;

    private float keyIntensity;
    private float fillIntensity;
    private float fadeTime = 0f;

    // Use this for initialization
    void Start()
    {
        keyIntensity = keyLight.intensity;
        fillIntensity = fillLight.intensity;
    }

    // Update is called once per frame
    void Update()
    {
        if (rotatorEnabled)
        {
            transform.Rotate(Vector3.right * (Time.deltaTime * rotationSpeed));
        }

        if (transform.eulerAngles.y == 180)
        {
            // keylight is turned off.
            fadeTime += Time.deltaTime * .5f;
            // fadeTime grows by half a second per second. Lerp clamps its factor, so once fadeTime
            // reaches 1, after two seconds of accumulated time, the intensities hold at their end
            // values.
            fillLight.intensity = Mathf.Lerp(fillIntensity, 0, fadeTime);
            keyLight.intensity = Mathf.Lerp(keyIntensity, 0, fadeTime);
        }
        else
        {
            fadeTime += Time.deltaTime * .5f;
            fillLight.intensity = Mathf.Lerp(0, fillIntensity, fadeTime);
            keyLight.intensity = Mathf.Lerp(0, keyIntensity, fadeTime);
        }
    }
}
