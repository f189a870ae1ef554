/*
 * Simulates a swinging-ship ride as a damped pendulum. Each tick integrates the arm angle from
 * gravity and friction, writes it to mainAxis, and advances a three-stage state machine. STARTING
 * and RUNNING pump extra speed near the bottom of the swing until the target speed is reached.
 * RUNNING counts bottom crossings against the configured rounds, and STOPPING brakes near the
 * bottom until shouldLetGuestsOut sees the ship at rest. onStartRide resets the angle and swing
 * count, and swing sounds fire at each turning point according to how far the ship swung.
 */
using UnityEngine;
using Fabric;

public class SwingingShip : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	/// <summary>
	/// Pendulum length used only in the gravity term, where it is tripled, so the divisor is 13.5.
	/// </summary>
	private float armLength = 4.5f;

	/// <summary>
	/// Speed in radians per second that ends STARTING and caps the pumping in STARTING and RUNNING.
	/// </summary>
	private float targetAngularVelocity = 0.7f;

	public Transform mainAxis;

	public FabricEvent swingLowSound;

	public FabricEvent swingMediumSound;

	public FabricEvent swingHighSound;

	public FabricEvent accelerationStartSound;

	public FabricEvent accelerationStopSound;

	/// <summary>
	/// Kept in a field because shouldLetGuestsOut tests it to confirm the ship is hanging at the
	/// bottom as well as still.
	/// </summary>
	private float angularAcceleration;

	private float previousAngle;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3, I18N.GetString("Swings"));

	[Serialized]
	private SwingingShip.State currentState;

	[Serialized]
	private float mainAxisAngularVelocity;

	[Serialized]
	private float currentAngle;

	/// <summary>
	/// Counts crossings of the vertical, so one full back-and-forth swing adds two.
	/// </summary>
	[Serialized]
	private float completedSwings;

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = SwingingShip.State.STARTING;
		EventManager.Instance.PostEvent(this.accelerationStartSound.name, base.gameObject);
		this.currentAngle = 0f;
		this.completedSwings = 0f;
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		float previousAngularVelocity = this.mainAxisAngularVelocity;
		// Gravity term is -9.8·sin(θ)/13.5; at θ = 0.5 rad this gives about -0.35 rad/s². Euler
		// steps follow: velocity first, then 5% per second friction, then the angle from the new
		// velocity.
		this.angularAcceleration = -9.8f * Mathf.Sin(this.currentAngle) / (this.armLength * 3f);
		this.mainAxisAngularVelocity += this.angularAcceleration * Time.deltaTime;
		this.mainAxisAngularVelocity -= this.mainAxisAngularVelocity * 0.05f * Time.deltaTime;
		this.previousAngle = this.currentAngle;
		this.currentAngle += this.mainAxisAngularVelocity * Time.deltaTime;
		this.mainAxis.localRotation = Quaternion.Euler(this.currentAngle * Mathf.Rad2Deg, 0f, 0f);
		if (this.currentState == SwingingShip.State.STARTING || this.currentState == SwingingShip.State.RUNNING)
		{
			if (Mathf.Abs(this.mainAxisAngularVelocity) < this.targetAngularVelocity)
			{
				// localEulerAngles.x lies in 0..360, so DeltaAngle is used to measure distance
				// from vertical across the wrap.
				if (Mathf.Abs(Mathf.DeltaAngle(this.mainAxis.localEulerAngles.x, 0f)) < 15f)
				{
					// Pushes in the current direction of motion. Mathf.Sign returns 1 for zero, so
					// a ship at rest starts swinging in the positive direction.
					this.mainAxisAngularVelocity += Time.deltaTime * 0.15f * Mathf.Sign(this.mainAxisAngularVelocity);
				}
			}
		}
		if (this.currentState == SwingingShip.State.STARTING)
		{
			if (Mathf.Abs(this.mainAxisAngularVelocity) >= this.targetAngularVelocity)
			{
				this.currentState = SwingingShip.State.RUNNING;
				EventManager.Instance.PostEvent(this.accelerationStopSound.name, base.gameObject);
			}
		}
		else if (this.currentState == SwingingShip.State.RUNNING)
		{
			// The sign flips when the angle crosses zero. Mathf.Sign treats 0 as positive.
			if (Mathf.Sign(this.previousAngle) != Mathf.Sign(this.currentAngle))
			{
				this.completedSwings += 1f;
			}
			if (this.completedSwings >= (float)this.roundSettings.rounds)
			{
				this.currentState = SwingingShip.State.STOPPING;
			}
		}
		else if (this.currentState == SwingingShip.State.STOPPING)
		{
			if (Mathf.Abs(Mathf.DeltaAngle(this.mainAxis.localEulerAngles.x, 0f)) < 15f)
			{
				// Extra braking of 25% per second, applied only within 15° of vertical.
				this.mainAxisAngularVelocity -= this.mainAxisAngularVelocity * 0.25f * Time.deltaTime;
			}
		}
		// A change of sign in velocity marks a turning point, and the amplitude picks the sound.
		// Swings of 20° or less play none.
		if (Mathf.Sign(previousAngularVelocity) != Mathf.Sign(this.mainAxisAngularVelocity))
		{
			if (Mathf.Abs(this.currentAngle * Mathf.Rad2Deg) > 60f)
			{
				EventManager.Instance.PostEvent(this.swingHighSound.name, base.gameObject);
			}
			else if (Mathf.Abs(this.currentAngle * Mathf.Rad2Deg) > 40f)
			{
				EventManager.Instance.PostEvent(this.swingMediumSound.name, base.gameObject);
			}
			else if (Mathf.Abs(this.currentAngle * Mathf.Rad2Deg) > 20f)
			{
				EventManager.Instance.PostEvent(this.swingLowSound.name, base.gameObject);
			}
		}
	}

	public override bool shouldLetGuestsOut()
	{
		// |acceleration| ≤ 0.001 means |sin θ| is below about 0.0014, so the ship must hang
		// straight down as well as be still.
		return this.currentState == SwingingShip.State.STOPPING && Mathf.Abs(this.mainAxisAngularVelocity) <= 0.01f && Mathf.Abs(this.angularAcceleration) <= 0.001f;
	}
}
