/*
 * Marks the object's serialized component as not to be saved and initializes it in Awake. Start
 * then raises the object from 4 units below to its position with Berp over 1.5 unscaled seconds,
 * after a random delay of up to one second.
 */
using System.Collections;
using UnityEngine;

public class RideBounceAnimator : MonoBehaviour
{
	private void Awake()
	{
		SerializedMonoBehaviour component = GetComponent<SerializedMonoBehaviour>();
		component.dontSerialize = true;
		component.Initialize();
	}

	private void Start()
	{
		StartCoroutine(animateBounce());
	}

	private IEnumerator animateBounce()
	{
		Vector3 endPos = transform.position;
		Vector3 startPos = endPos - Vector3.up * 4f;
		transform.position = startPos;
		yield return new WaitForSeconds(Random.Range(0f, 1f));
		float t = 0f;
		while (t < 1f)
		{
			t += Time.unscaledDeltaTime / 1.5f;
			transform.position = Mathfx.Berp(startPos, endPos, t);
			yield return null;
		}
		transform.position = endPos;
	}
}
