/*
 * Scrolls the renderer's texture vertically at a rate set by the assigned ride's lift speed, and
 * runs Update only while the renderer is visible to a camera.
 */
using UnityEngine;

public class ChainLiftAnimator : MonoBehaviour
{
	private Vector2 uvOffset = Vector2.zero;

	private Vector2 uvAnimationRate = Vector2.zero;

	private string textureName = "_MainTex";

	private Material materialInstance;

	private TrackedRide trackedRide;

	private void Awake()
	{
		OnBecameInvisible();
	}

	private void Start()
	{
		materialInstance = GetComponent<Renderer>().material;
	}

	private void Update()
	{
		// Negated, so a positive lift speed scrolls the texture downward in V; setTrackedRide must
		// have been called before Update runs.
		uvAnimationRate.y = 0f - trackedRide.liftSpeed;
		uvOffset += uvAnimationRate * Time.deltaTime;
		materialInstance.SetTextureOffset(textureName, uvOffset);
	}

	public void setTrackedRide(TrackedRide trackedRide)
	{
		this.trackedRide = trackedRide;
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
