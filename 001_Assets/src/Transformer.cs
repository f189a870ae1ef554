/*
 * Runs a transformer ride with four linked axes. platformAxis spins about up, spinAxis
 * counter-spins at twice that speed, liftAxis rises and falls, and flipAxis tumbles the gondola.
 * STARTING raises the lift, and RUNNING speeds up the flip and counts flipped degrees in
 * currentRotation against the round setting. SLOW_DOWN brings the flip to rest and lowers the
 * lift, and STOPPING parks the platform and then the spin axis. Awake records the lift's bottom
 * height, which lowerLift and shouldLetGuestsOut use as the resting point.
 */
using UnityEngine;

public class Transformer : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		SLOW_DOWN,
		STOPPING
	}

	public Transform platformAxis;

	public Transform liftAxis;

	public Transform flipAxis;

	public Transform spinAxis;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

	private int accelerationSpeed = 10;

	private float maxSpeed = 60f;

	private int flipAccelerationSpeed = 15;

	private float flipMaxSpeed = 40f;

	private float liftSpeed = 0.1f;

	/// <summary>
	/// Lift rest height, read in Awake from the lift's starting position.
	/// </summary>
	private float liftAxisBottomY;

	public float liftAxisTopY = 1.17f;

	[Serialized]
	private Transformer.State currentState;

	[Serialized]
	private float mainAxisSpeed;

	[Serialized]
	private float flipAxisSpeed;

	[Serialized]
	private float currentRotation;

	/// <summary>
	/// Latched in STOPPING once the spin axis enters its stop window, and cleared at each ride
	/// start.
	/// </summary>
	private bool stoppingSpinAxis;

	[Serialized]
	private float spinAxisSpeed;

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
		this.liftAxisBottomY = this.liftAxis.transform.localPosition.y;
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = Transformer.State.STARTING;
		this.currentRotation = 0f;
		this.stoppingSpinAxis = false;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		// The flip step uses the speed from before this tick's change; only flip degrees go into
		// currentRotation.
		float flipStep = this.flipAxisSpeed * Time.deltaTime;
		if (this.currentState == Transformer.State.STARTING || this.currentState == Transformer.State.RUNNING || this.currentState == Transformer.State.SLOW_DOWN)
		{
			if (this.mainAxisSpeed < this.maxSpeed)
			{
				this.mainAxisSpeed += Time.deltaTime * (float)this.accelerationSpeed;
				// Spin speed is set only while the platform accelerates, so it stays at 120 once
				// the platform holds 60.
				this.spinAxisSpeed = 2f * this.mainAxisSpeed;
			}
			this.platformAxis.Rotate(Vector3.up, this.mainAxisSpeed * Time.deltaTime);
			this.spinAxis.Rotate(Vector3.up, -this.spinAxisSpeed * Time.deltaTime);
		}
		if (this.currentState == Transformer.State.SLOW_DOWN || this.currentState == Transformer.State.STOPPING)
		{
			this.lowerLift();
		}
		if (this.currentState == Transformer.State.STARTING)
		{
			Vector3 localPosition = this.liftAxis.transform.localPosition;
			if (localPosition.y < this.liftAxisTopY)
			{
				// The lift rises at 0.1 units per second. The top check runs before the step, so
				// the lift may end slightly above liftAxisTopY.
				localPosition.y += this.liftSpeed * Time.deltaTime;
				this.liftAxis.transform.localPosition = localPosition;
			}
			else
			{
				this.currentState = Transformer.State.RUNNING;
				base.triggerRunloopSound();
			}
		}
		else if (this.currentState == Transformer.State.RUNNING)
		{
			if (this.flipAxisSpeed < this.flipMaxSpeed)
			{
				this.flipAxisSpeed += Time.deltaTime * (float)this.flipAccelerationSpeed;
			}
			else if (this.currentRotation / 360f >= (float)this.roundSettings.rounds - 0.25f)
			{
				// The round check runs only once flip speed is at its maximum. With 3 rounds,
				// slow-down starts after 2.75 turns, or 990°.
				this.currentState = Transformer.State.SLOW_DOWN;
				base.triggerDecelerateSound();
			}
			this.flipAxis.Rotate(Vector3.forward, -flipStep);
		}
		else if (this.currentState == Transformer.State.SLOW_DOWN)
		{
			Quaternion flipRestRotation = Quaternion.AngleAxis(0f, Vector3.forward);
			float flipAngleToRest = Quaternion.Angle(this.flipAxis.localRotation, flipRestRotation);
			// The flip approaches rest with its speed capped at the degrees left and a floor of
			// 1°/s for RotateTowards, so it settles smoothly and still arrives.
			this.flipAxisSpeed = Mathf.Min(this.flipAxisSpeed, flipAngleToRest);
			this.flipAxis.localRotation = Quaternion.RotateTowards(this.flipAxis.localRotation, flipRestRotation, Mathf.Max(1f, this.flipAxisSpeed) * Time.deltaTime);
			flipStep = this.flipAxisSpeed * Time.deltaTime;
			if (flipAngleToRest < 1f)
			{
				this.lowerLift();
				// STOPPING begins only once the lift is below 45% of its travel and the platform
				// yaw is strictly between 180° and 270°. For example, with a bottom of 0 and a top
				// of 1.17, the lift must be below 0.53.
				if (this.liftAxis.transform.localPosition.y < this.liftAxisBottomY + (this.liftAxisTopY - this.liftAxisBottomY) * 0.45f && this.platformAxis.localEulerAngles.y > 180f && this.platformAxis.localEulerAngles.y < 270f)
				{
					this.currentState = Transformer.State.STOPPING;
				}
			}
		}
		else if (this.currentState == Transformer.State.STOPPING)
		{
			this.lowerLift();
			Quaternion axisRestRotation = Quaternion.AngleAxis(0f, Vector3.up);
			float angleToRest = Quaternion.Angle(this.platformAxis.localRotation, axisRestRotation);
			this.mainAxisSpeed = Mathf.Min(this.mainAxisSpeed, angleToRest);
			this.platformAxis.localRotation = Quaternion.RotateTowards(this.platformAxis.localRotation, axisRestRotation, Mathf.Max(1f, this.mainAxisSpeed) * Time.deltaTime);
			angleToRest = Quaternion.Angle(this.spinAxis.localRotation, axisRestRotation);
			// The window is 90° to 120° of yaw. Once the flag is latched, the spin axis keeps
			// slowing even after its yaw leaves that range.
			if (this.spinAxis.localEulerAngles.y > 90f && this.spinAxis.localEulerAngles.y < 120f)
			{
				this.stoppingSpinAxis = true;
			}
			if (this.stoppingSpinAxis)
			{
				this.spinAxisSpeed = Mathf.Min(this.spinAxisSpeed, angleToRest);
				this.spinAxis.localRotation = Quaternion.RotateTowards(this.spinAxis.localRotation, axisRestRotation, Mathf.Max(1f, this.spinAxisSpeed) * Time.deltaTime);
			}
			else
			{
				this.spinAxisSpeed = 2f * this.mainAxisSpeed;
				this.spinAxis.Rotate(Vector3.up, -this.spinAxisSpeed * Time.deltaTime);
			}
		}
		this.currentRotation += flipStep;
	}

	public override bool shouldLetGuestsOut()
	{
		// Both speeds reach 0 only at their rest angles, through the caps above. The lift check
		// relies on lowerLift snapping the lift exactly to the bottom.
		return this.currentState == Transformer.State.STOPPING && this.mainAxisSpeed <= 0f && this.spinAxisSpeed <= 0f && this.liftAxis.transform.localPosition.y <= this.liftAxisBottomY;
	}

	private void lowerLift()
	{
		Vector3 localPosition = this.liftAxis.transform.localPosition;
		if (localPosition.y > this.liftAxisBottomY)
		{
			localPosition.y -= this.liftSpeed * Time.deltaTime;
		}
		else
		{
			// Snapping here gives the exact bottom height, because the step above can overshoot
			// it.
			localPosition.y = this.liftAxisBottomY;
		}
		this.liftAxis.transform.localPosition = localPosition;
	}
}
