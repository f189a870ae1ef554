/*
 * Drives the animated repair box of an attraction. It shows broken-state particles that follow the
 * attraction's condition, and it exposes triggers for the repair and open/close animations and
 * their particle bursts.
 */
using System;
using UnityEngine;

public class AttractionRepairBox : MonoBehaviour
{
	/// <summary>
	/// Animator parameter names are hashed once, so each animation call avoids a string lookup.
	/// </summary>
	[NonSerialized]
	public static readonly int animationTriggerRepair = Animator.StringToHash("TriggerRepair");

	[NonSerialized]
	public static readonly int animationIsOpened = Animator.StringToHash("IsOpened");

	public Transform repairPosition;

	public ParticleSystem brokenParticles;

	public ParticleSystem repairParticles;

	public ParticleSystem boxOpenParticles;

	private Animator animator;

	private Attraction attraction;

	private void Awake()
	{
		animator = GetComponent<Animator>();
	}

	private void Destroy()
	{
		attraction.OnConditionChanged -= onConditionChanged;
	}

	public void setAttraction(Attraction attraction)
	{
		this.attraction = attraction;
		// Subscribing and then calling the handler right away makes the broken particles match the
		// current condition without waiting for the next change.
		attraction.OnConditionChanged += onConditionChanged;
		onConditionChanged();
	}

	public void animateRepair()
	{
		animator.SetTrigger(animationTriggerRepair);
	}

	public void OnTriggerSparks()
	{
		repairParticles.Play();
	}

	public void OnTriggerSmoke()
	{
		boxOpenParticles.Play();
	}

	private void onConditionChanged()
	{
		// Particles play while the attraction is broken and stop as soon as it is not.
		if (attraction.isBroken())
		{
			brokenParticles.Play();
		}
		else
		{
			brokenParticles.Stop();
		}
	}

	public void open()
	{
		animator.SetBool(animationIsOpened, value: true);
	}

	public void close()
	{
		animator.SetBool(animationIsOpened, value: false);
	}
}
