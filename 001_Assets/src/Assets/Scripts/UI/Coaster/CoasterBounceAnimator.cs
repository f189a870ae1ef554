/*
 * Slides a UI element up into place once. It starts 85 units below its anchored position, waits a
 * random 0 to 1 scaled seconds, then eases up with Sinerp over 1.5 unscaled seconds.
 */
using System.Collections;
using UnityEngine;

public class CoasterBounceAnimator : MonoBehaviour
{
	private RectTransform rectTransform;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
	}

	private void Start()
	{
		StartCoroutine(animateBounce());
	}

	private IEnumerator animateBounce()
	{
		Vector2 endPos = rectTransform.anchoredPosition;
		Vector2 startPos = endPos - Vector2.up * 85f;
		rectTransform.anchoredPosition = startPos;
		yield return new WaitForSeconds(Random.Range(0f, 1f));
		float t = 0f;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime / 1.5f;
			rectTransform.anchoredPosition = Mathfx.Sinerp(startPos, endPos, t);
			yield return null;
		}
		rectTransform.anchoredPosition = endPos;
	}
}
