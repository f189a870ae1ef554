/*
 * Scrolls the wake texture horizontally at half the speed given to setSpeed, pausing Update
 * whenever the renderer is not visible.
 */
using UnityEngine;

public class LogFlumeWakeAnimator : MonoBehaviour
{
	private Vector2 uvOffset = Vector2.zero;

	private Vector2 uvAnimationRate;

	private string textureName = "_MainTex";

	private Material materialInstance;

	private void Awake()
	{
		materialInstance = GetComponent<Renderer>().material;
		OnBecameInvisible();
	}

	private void Update()
	{
		uvOffset += uvAnimationRate * Time.deltaTime;
		materialInstance.SetTextureOffset(textureName, uvOffset);
	}

	public void setSpeed(float speedInMpS)
	{
		// Example: a speed of 4 shifts the texture offset by -2 per second.
		uvAnimationRate.x = (0f - speedInMpS) / 2f;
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
