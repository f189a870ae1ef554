/*
 * Runs a top-spin ride in which mainAxis swings the gondola arm in full circles, seatAxis follows
 * a movement pattern, and coroutines swing a ramp clear. tick accelerates the arm in STARTING and
 * picks a new random seat pattern at each full revolution in RUNNING. In SLOW_DOWN it eases the
 * arm back to its rest angle before raising the ramp. currentRotation accumulates the degrees
 * turned since onStartRide and decides when the run ends. runPattern is called on every active
 * tick, so the seat is always steered toward its current pattern.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fabric;

public class TopSpin : RotationRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		SLOW_DOWN
	}

	private enum Pattern
	{
		STAY_VERTICAL,
		STAY_TILTED_FORWARD,
		BIG_LOOP,
		BIG_LOOP_INVERTED,
		ROTATE,
		ROTATE_INVERTED
	}

	/// <summary>
	/// Degrees per second gained each second while starting; reaching 80 takes five seconds.
	/// </summary>
	private int accelerationSpeed = 16;

	private float maxSpeed = 80f;

	public Transform mainAxis;

	public Transform seatAxis;

	public Transform ramp;

	public FabricEvent changeDirectionSound;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(10);

	[Serialized]
	private TopSpin.State currentState;

	[Serialized]
	private float mainAxisSpeed;

	/// <summary>
	/// Total degrees the arm has turned since onStartRide reset it.
	/// </summary>
	[Serialized]
	private float currentRotation;

	/// <summary>
	/// Selects which pattern method steers seatAxis; it is STAY_VERTICAL at the start and end of a
	/// run.
	/// </summary>
	private TopSpin.Pattern pattern;

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
	}

	public override void Initialize()
	{
		base.Initialize();
		// The ramp is raised here only when no rotation is recorded; otherwise it keeps its
		// current pose.
		if (this.currentRotation == 0f)
		{
			base.StartCoroutine(this.raiseRamp());
		}
	}

	public override void onStartRide()
	{
		base.onStartRide();
		base.StartCoroutine(this.lowerRamp());
		this.currentState = TopSpin.State.STARTING;
		this.pattern = TopSpin.Pattern.STAY_VERTICAL;
		this.currentRotation = 0f;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		// The step uses the speed from before this tick's change and is added to currentRotation
		// at the end.
		float rotationStep = this.mainAxisSpeed * Time.deltaTime;
		if (this.currentState == TopSpin.State.STARTING)
		{
			if (this.mainAxisSpeed < this.maxSpeed)
			{
				this.mainAxisSpeed += Time.deltaTime * (float)this.accelerationSpeed;
			}
			else
			{
				this.currentState = TopSpin.State.RUNNING;
				base.triggerRunloopSound();
			}
			this.mainAxis.Rotate(Vector3.forward, rotationStep);
		}
		else if (this.currentState == TopSpin.State.RUNNING)
		{
			// localEulerAngles.z is always below 360, so this is true exactly when this tick's
			// step carries the arm past the wrap, once per revolution.
			if (this.mainAxis.localEulerAngles.z < 360f && this.mainAxis.localEulerAngles.z + rotationStep > 360f)
			{
				Array values = Enum.GetValues(typeof(TopSpin.Pattern));
				// Random.Range with ints excludes the upper bound, so an index from 1 to 5 is
				// picked and STAY_VERTICAL at index 0 is never chosen.
				this.pattern = (TopSpin.Pattern)values.GetValue(UnityEngine.Random.Range(1, values.Length));
				EventManager.Instance.PostEvent(this.changeDirectionSound.name, base.gameObject);
			}
			// With the default 10 rounds this triggers at 9.5 revolutions, or 3420°.
			if (this.currentRotation / 360f >= (float)this.roundSettings.rounds - 0.5f)
			{
				this.currentState = TopSpin.State.SLOW_DOWN;
				this.pattern = TopSpin.Pattern.STAY_VERTICAL;
				base.triggerDecelerateSound();
			}
			this.mainAxis.Rotate(Vector3.forward, rotationStep);
		}
		else if (this.currentState == TopSpin.State.SLOW_DOWN)
		{
			Quaternion restRotation = Quaternion.AngleAxis(0f, Vector3.forward);
			float angleToRest = Quaternion.Angle(this.mainAxis.localRotation, restRotation);
			// Capping the speed at the degrees left makes it fall as the arm nears rest and reach
			// zero there. For example, 80°/s with 30° to go becomes 30°/s.
			this.mainAxisSpeed = Mathf.Min(this.mainAxisSpeed, angleToRest);
			// The 1°/s floor keeps RotateTowards moving once the capped speed becomes tiny.
			this.mainAxis.localRotation = Quaternion.RotateTowards(this.mainAxis.localRotation, restRotation, Mathf.Max(1f, this.mainAxisSpeed) * Time.deltaTime);
			// Recomputed so that currentRotation grows by the slowed speed.
			rotationStep = this.mainAxisSpeed * Time.deltaTime;
			if (this.mainAxisSpeed <= 0f)
			{
				base.StartCoroutine(this.raiseRamp());
			}
		}
		this.runPattern();
		this.currentRotation += rotationStep;
	}

	public override bool shouldLetGuestsOut()
	{
		// Speed only reaches 0 once the arm is at its rest angle, through the cap in SLOW_DOWN.
		return this.currentState == TopSpin.State.SLOW_DOWN && this.mainAxisSpeed <= 0f;
	}

	private IEnumerator raiseRamp()
	{
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			Quaternion targetRotation = Quaternion.AngleAxis(-24f, Vector3.forward);
			// t grows with frame time and Lerp clamps it, so the last iteration with t ≥ 1 lands
			// exactly on -24° after about one second. lowerRamp works the same way toward 0°.
			this.ramp.localRotation = Quaternion.Lerp(this.ramp.localRotation, targetRotation, t);
			yield return null;
		}
		yield break;
	}

	private IEnumerator lowerRamp()
	{
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime;
			Quaternion targetRotation = Quaternion.AngleAxis(0f, Vector3.forward);
			this.ramp.localRotation = Quaternion.Lerp(this.ramp.localRotation, targetRotation, t);
			yield return null;
		}
		yield break;
	}

	private void runPattern()
	{
		switch (this.pattern)
		{
		case TopSpin.Pattern.STAY_VERTICAL:
			this.patternStayVertical();
			break;
		case TopSpin.Pattern.STAY_TILTED_FORWARD:
			this.patternStayTiltedForward();
			break;
		case TopSpin.Pattern.BIG_LOOP:
			this.patternBigLoop();
			break;
		case TopSpin.Pattern.BIG_LOOP_INVERTED:
			this.patternBigLoopInverted();
			break;
		case TopSpin.Pattern.ROTATE:
			this.patternRotate();
			break;
		case TopSpin.Pattern.ROTATE_INVERTED:
			this.patternRotateInverted();
			break;
		}
	}

	/// <summary>
	/// Uses world euler angles, so the seats hold a fixed world tilt while the arm turns. The step
	/// adds mainAxisSpeed so the correction can outrun the arm: being 30° off with the arm at 80°/s
	/// gives a step of (30 + 80)·dt. The tilted-forward variant does the same toward -45°.
	/// </summary>
	private void patternStayVertical()
	{
		float targetAngle = 0f;
		Vector3 eulerAngles = this.seatAxis.eulerAngles;
		float angleDelta = Mathf.DeltaAngle(eulerAngles.z, targetAngle);
		float correctionSpeed = Mathf.Min(80f, Mathf.Abs(angleDelta));
		eulerAngles.z = Mathf.MoveTowardsAngle(eulerAngles.z, targetAngle, (Mathf.Max(1f, correctionSpeed) + this.mainAxisSpeed) * Time.deltaTime);
		this.seatAxis.eulerAngles = eulerAngles;
	}

	private void patternStayTiltedForward()
	{
		float targetAngle = -45f;
		Vector3 eulerAngles = this.seatAxis.eulerAngles;
		float angleDelta = Mathf.DeltaAngle(eulerAngles.z, targetAngle);
		float correctionSpeed = Mathf.Min(80f, Mathf.Abs(angleDelta));
		eulerAngles.z = Mathf.MoveTowardsAngle(eulerAngles.z, targetAngle, (Mathf.Max(1f, correctionSpeed) + this.mainAxisSpeed) * Time.deltaTime);
		this.seatAxis.eulerAngles = eulerAngles;
	}

	/// <summary>
	/// Targets the local angle, so the seats stay fixed relative to the arm and loop with it. The
	/// inverted variant holds them at 180°.
	/// </summary>
	private void patternBigLoop()
	{
		float targetAngle = 0f;
		Vector3 localEulerAngles = this.seatAxis.localEulerAngles;
		float angleDelta = Mathf.DeltaAngle(localEulerAngles.z, targetAngle);
		float correctionSpeed = Mathf.Min(80f, Mathf.Abs(angleDelta));
		localEulerAngles.z = Mathf.MoveTowardsAngle(localEulerAngles.z, targetAngle, (Mathf.Max(1f, correctionSpeed) + this.mainAxisSpeed) * Time.deltaTime);
		this.seatAxis.localEulerAngles = localEulerAngles;
	}

	private void patternBigLoopInverted()
	{
		float targetAngle = 180f;
		Vector3 localEulerAngles = this.seatAxis.localEulerAngles;
		float angleDelta = Mathf.DeltaAngle(localEulerAngles.z, targetAngle);
		float correctionSpeed = Mathf.Min(80f, Mathf.Abs(angleDelta));
		localEulerAngles.z = Mathf.MoveTowardsAngle(localEulerAngles.z, targetAngle, (Mathf.Max(1f, correctionSpeed) + this.mainAxisSpeed) * Time.deltaTime);
		this.seatAxis.localEulerAngles = localEulerAngles;
	}

	private void patternRotate()
	{
		// Spins the seat at the arm's speed; the inverted variant turns it the other way at twice
		// that speed.
		this.seatAxis.transform.Rotate(Vector3.forward, this.mainAxisSpeed * Time.deltaTime);
	}

	private void patternRotateInverted()
	{
		this.seatAxis.transform.Rotate(Vector3.forward, -2f * this.mainAxisSpeed * Time.deltaTime);
	}
}
