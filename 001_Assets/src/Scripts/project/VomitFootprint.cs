/*
 * VomitFootprint is a decal that restarts its animation each time it is enabled. It grows in while
 * fading to an alpha of intensity, holds for 10 seconds, then fades out and hands itself back
 * through Recycle.
 */
using System.Collections;
using UnityEngine;

public class VomitFootprint : MonoBehaviour
{
    /// <summary>
    /// The alpha approaches this value, so with the default of 0 the footprint stays fully
    /// transparent.
    /// </summary>
    [System.NonSerialized]
    public float intensity = 0;

    private const float duration = 10f;

    private void OnEnable()
    {
        this.StartCoroutine(Flow());
    }

    private IEnumerator Flow()
    {
        Vector3 targetScale = transform.localScale;
        Vector3 scale = Vector3.zero;
        transform.localScale = scale;
        Renderer renderer = GetComponent<Renderer>();
        Color color = Color.white;
        color.a = 0;
        while (scale.x < targetScale.x - 0.01f)
        {
            scale = Vector3.Lerp(scale, targetScale, 8f * Time.deltaTime);
            color.a = Mathf.Lerp(color.a, intensity, 6f * Time.deltaTime);
            renderer.material.color = color;
            transform.localScale = scale;
            yield return null;
        }

        transform.localScale = targetScale;
        yield return new WaitForSeconds(duration);
        // fadePosition decays toward 0 by deltaTime/4 of the gap each frame, and alpha is
        // fadePosition times intensity. The loop ends below 0.01, so with an intensity of 0.01 or
        // less it ends at once.
        float fadePosition = 1;
        while (color.a > 0.01f)
        {
            fadePosition = Mathf.Lerp(fadePosition, 0, Time.deltaTime / 4f);
            color.a = fadePosition * intensity;
            renderer.material.color = color;
            yield return null;
        }
        
        this.gameObject.Recycle();
    }
}
