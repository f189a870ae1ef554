/*
 * Animates a lightning impact mark: it gets a random yaw on wake, then a coroutine scales it from
 * 0 to full size in about a tenth of a second. It holds for 60 seconds, fades its child sprite's
 * alpha out over about 10 seconds and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightningImpact : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        Vector3 rotation = transform.localEulerAngles;
        rotation.y = UnityEngine.Random.Range(0f, 360f);
        transform.localEulerAngles = rotation;
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(animateFade());
    }

    private IEnumerator animateFade()
    {
        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 10f);

            transform.localScale = Vector3.one * t;
            yield return null;
        }

        yield return new WaitForSeconds(60f);

        Color c = spriteRenderer.color;
        t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 10f);

            c.a = 1f - t;
            spriteRenderer.color = c;

            yield return null;
        }

        Destroy(gameObject);
    }
}
