/*
 * Spins the object about its local Y axis at 200 degrees per second times direction, only while
 * its renderer is visible.
 */
using UnityEngine;

public class FrictionWheelAnimator : MonoBehaviour
{
	[SerializeField]
	private int direction;

	private void Awake()
	{
		OnBecameInvisible();
	}

	private void Update()
	{
		base.transform.Rotate(0f, Time.deltaTime * 200f * (float)direction, 0f);
	}

	private void OnBecameVisible()
	{
		base.enabled = true;
	}

	private void OnBecameInvisible()
	{
		base.enabled = false;
	}
}
