/*
 * Coroutine that raises the first child Image's alpha from 0 to 1 over countdown seconds of
 * unscaled time, so it also runs while paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/** Fades transparency to black. Need to invoke manually with StartCoroutine */
public class FadeTransitionBlackIn : MonoBehaviour
{
	private Image image;
	public float countdown = 1f;

	private void Awake()
	{
		image = GetComponentInChildren<Image>();
	}

	public IEnumerator fade()
	{
		float t = 0f;
		Color c = image.color;

        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / countdown;

            // Lerp clamps t, so alpha ends at exactly 1 even if t overshoots.
            c.a = Mathf.Lerp(0f, 1f, t);
            image.color = c;

            yield return null;
        }
	}
}
