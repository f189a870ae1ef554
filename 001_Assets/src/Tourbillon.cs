/*
 * Runs a tourbillon ride in which a RotateBetween tilts the main arm out and back, and three
 * nested Rotators spin the outer, middle and inner seats on different axes. Running time, rather
 * than a round setting, ends the ride. After runDuration seconds the spinners are stopped in a
 * chain of outer, then middle, then inner, each waiting for the previous one to stop before the
 * arm returns. While running, changeRotationDirections pauses a random spinner and reverses it
 * once it has come to a halt. Start fills the rotators array that this method loops over.
 */
using System;
using UnityEngine;
using Fabric;

public class Tourbillon : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOP_MIDDLE,
		STOP_INNER,
		STOPPING
	}

	public Transform mainArmAxis;

	public Transform outerSpinnerAxis;

	public Transform middleSpinnerAxis;

	public Transform innerSpinnerAxis;

	public FabricEvent innerDecelerateSound;

	public FabricEvent midDecelerateSound;

	private float runDuration = 10f;

	private int accelerationSpeed = 15;

	private float maxSpeed = 100f;

	[Serialized]
	private Tourbillon.State currentState;

	[Serialized]
	private float runningForSeconds;

	[Serialized]
	private float directionChangeCountdown;

	/// <summary>
	/// Holds the same three Rotators as the fields below, in inner, middle, outer order.
	/// </summary>
	private Rotator[] rotators;

	[Serialized]
	private RotateBetween mainArmRotator = new RotateBetween();

	[Serialized]
	private Rotator outerRotator = new Rotator();

	[Serialized]
	private Rotator middleRotator = new Rotator();

	[Serialized]
	private Rotator innerRotator = new Rotator();

	public override void Start()
	{
		base.Start();
		this.mainArmRotator.Initialize(this.mainArmAxis, this.mainArmAxis.localRotation, Quaternion.Euler(-38f, 0f, 0f), 15f);
		// These are integer divisions: 15/3 gives 5, but 15/2 gives 7 rather than 7.5 for the
		// middle spinner. Top speeds divide as floats, giving 33.3 and 50.
		this.outerRotator.Initialize(this.outerSpinnerAxis, (float)(this.accelerationSpeed / 3), this.maxSpeed / 3f, Vector3.right);
		this.middleRotator.Initialize(this.middleSpinnerAxis, (float)(this.accelerationSpeed / 2), this.maxSpeed / 2f, Vector3.forward);
		this.innerRotator.Initialize(this.innerSpinnerAxis, (float)this.accelerationSpeed, this.maxSpeed, -Vector3.right);
		this.outerRotator.setMinRotationSpeedPercent(0.8f);
		this.middleRotator.setMinRotationSpeedPercent(0.8f);
		this.innerRotator.setMinRotationSpeedPercent(0.8f);
		this.rotators = new Rotator[]
		{
			this.innerRotator,
			this.middleRotator,
			this.outerRotator
		};
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = Tourbillon.State.STARTING;
		this.mainArmRotator.startFromTo();
		this.runningForSeconds = 0f;
		// Only the inner spinner's direction is reset; the middle and outer spinners keep whatever
		// direction the last run left them in.
		this.innerRotator.setDirection(1);
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		this.mainArmRotator.tick(Time.deltaTime);
		this.outerRotator.tick(Time.deltaTime);
		this.middleRotator.tick(Time.deltaTime);
		this.innerRotator.tick(Time.deltaTime);
		if (this.currentState == Tourbillon.State.STARTING)
		{
			// The spinners start once the arm is halfway out.
			if (this.mainArmRotator.getNormalizedPosition() >= 0.5f)
			{
				this.currentState = Tourbillon.State.RUNNING;
				this.innerRotator.start();
				this.middleRotator.start();
				this.outerRotator.start();
				base.triggerRunloopSound();
				this.resetDirectionChangeCountdown();
			}
			else
			{
				// Until then, the inner seat's forward vector is flattened onto the horizontal
				// plane each tick, holding the seat level as the arm tilts.
				Vector3 forward = this.innerSpinnerAxis.forward;
				forward.y = 0f;
				this.innerSpinnerAxis.forward = forward;
			}
		}
		else if (this.currentState == Tourbillon.State.RUNNING)
		{
			this.runningForSeconds += Time.deltaTime;
			this.changeRotationDirections();
			// All three spinners must be RUNNING, so none is stopped in the middle of a reversal.
			if (this.runningForSeconds >= this.runDuration && this.innerRotator.getState() == Rotator.State.RUNNING && this.middleRotator.getState() == Rotator.State.RUNNING && this.outerRotator.getState() == Rotator.State.RUNNING)
			{
				this.currentState = Tourbillon.State.STOP_MIDDLE;
				this.outerRotator.stop();
				EventManager.Instance.PostEvent(this.midDecelerateSound.name, base.gameObject);
			}
		}
		else if (this.currentState == Tourbillon.State.STOP_MIDDLE)
		{
			if (this.outerRotator.isStopped())
			{
				this.currentState = Tourbillon.State.STOP_INNER;
				this.middleRotator.stop();
				EventManager.Instance.PostEvent(this.innerDecelerateSound.name, base.gameObject);
			}
		}
		else if (this.currentState == Tourbillon.State.STOP_INNER)
		{
			if (this.middleRotator.isStopped())
			{
				this.currentState = Tourbillon.State.STOPPING;
				this.innerRotator.stop();
				this.mainArmRotator.startToFrom();
				base.triggerDecelerateSound();
			}
		}
	}

	public override bool shouldLetGuestsOut()
	{
		return this.currentState == Tourbillon.State.STOPPING && this.outerRotator.isStopped() && this.middleRotator.isStopped() && this.innerRotator.isStopped() && this.mainArmRotator.isStopped();
	}

	private void changeRotationDirections()
	{
		this.directionChangeCountdown -= Time.deltaTime;
		int pausingCount = 0;
		foreach (Rotator rotator in this.rotators)
		{
			if (rotator.getState() == Rotator.State.PAUSING)
			{
				// A paused spinner that has slowed to zero is reversed and restarted. It is still
				// counted on this tick, so no other pause can start on the same tick.
				if (rotator.getCurrentSpeed() <= 0f)
				{
					rotator.setDirection(rotator.getDirection() * -1);
					rotator.start();
				}
				pausingCount++;
			}
		}
		if (this.directionChangeCountdown <= 0f)
		{
			// New pauses stop after 80% of the run, which is 8 s by default, and start only when
			// no spinner is pausing. This keeps reversals from this method to one spinner at a
			// time.
			if (this.runningForSeconds < this.runDuration * 0.8f && pausingCount == 0)
			{
				Rotator randomRotator = this.rotators[UnityEngine.Random.Range(0, this.rotators.Length)];
				if (randomRotator.getState() == Rotator.State.RUNNING)
				{
					randomRotator.pause();
				}
			}
			this.resetDirectionChangeCountdown();
		}
	}

	private void resetDirectionChangeCountdown()
	{
		// The next delay is a random value from Utility.expovariate with 20 as its argument.
		this.directionChangeCountdown = Utility.expovariate(20f);
	}
}
