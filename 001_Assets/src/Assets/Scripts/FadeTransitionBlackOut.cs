/*
 * Coroutine that lowers the first child Image's alpha from 1 to 0 over countdown seconds of
 * unscaled time; Awake must have run first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


/** Transition from black to transparent (fade out)
  * Uses <code>countdown</code> property
 */
public class FadeTransitionBlackOut : MonoBehaviour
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
            // A countdown of 0 makes t infinite after the first frame, so the image clears at
            // once.
            t += Time.unscaledDeltaTime / countdown;

            c.a = Mathf.Lerp(1f, 0f, t);
            image.color = c;

            yield return null;
        }
	}
}
