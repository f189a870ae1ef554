/*
 * Drives the Animator's Speed parameter from the train velocity after each reposition, and hides
 * the smoke particles on preview cars instead.
 */
using UnityEngine;

public class MiniatureRailwayLeadCar : Car
{
	public ParticleSystem smokeParticles;

	private Animator animator;

	private int animationParamSpeed = Animator.StringToHash("Speed");

	protected override void Awake()
	{
		base.Awake();
		animator = GetComponent<Animator>();
	}

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
		if (!isPreview)
		{
			// The factor is one third, so a velocity of 6 sets Speed to 2.
			animator.SetFloat(animationParamSpeed, train.velocity * 0.333333343f);
		}
		else
		{
			smokeParticles.gameObject.SetActive(false);
		}
	}
}
