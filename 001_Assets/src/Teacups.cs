/*
 * Drives a teacup ride from one Rotator on mainAxis. tick advances it and moves through STARTING,
 * RUNNING and STOPPING based on its full-speed flag and rotation count. The spinners, cups and
 * central pot are derived from the main axis each frame. Start initializes the rotator, and
 * onStartRide resets the state and starts it.
 */
using UnityEngine;

public class Teacups : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	private int accelerationSpeed = 4;

	private float maxSpeed = 40f;

	public Transform mainAxis;

	public Transform pot;

	public Transform[] spinners;

	public Transform[] cups;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(5);

	[Serialized]
	private Teacups.State currentState;

	[Serialized]
	private Rotator mainRotator = new Rotator();

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
	}

	public override void Start()
	{
		base.Start();
		// The rotator gets acceleration 4 and top speed 40 here, before onStartRide can start it.
		this.mainRotator.Initialize(this.mainAxis, (float)this.accelerationSpeed, this.maxSpeed);
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = Teacups.State.STARTING;
		this.mainRotator.start();
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		this.mainRotator.tick(Time.deltaTime);
		if (this.currentState == Teacups.State.STARTING)
		{
			if (this.mainRotator.reachedFullSpeed())
			{
				this.currentState = Teacups.State.RUNNING;
				base.triggerRunloopSound();
			}
		}
		else if (this.currentState == Teacups.State.RUNNING && this.mainRotator.getRotationsCount() >= (float)this.roundSettings.rounds - 0.75f)
		{
			// The stop is issued 0.75 rotations before the configured count; with 5 rounds that
			// happens at 4.25.
			this.currentState = Teacups.State.STOPPING;
			this.mainRotator.stop();
			base.triggerDecelerateSound();
		}
		Transform[] spinnerArray = this.spinners;
		for (int i = 0; i < spinnerArray.Length; i++)
		{
			Transform spinner = spinnerArray[i];
			Vector3 spinnerEulerAngles = spinner.localEulerAngles;
			// Set absolutely from the main axis rather than accumulated. Three times a 0..360
			// angle stays continuous when the main angle wraps, because 3·360 is a whole number of
			// turns.
			spinnerEulerAngles.y = -this.mainAxis.localEulerAngles.y * 3f;
			spinner.localEulerAngles = spinnerEulerAngles;
		}
		Transform[] cupArray = this.cups;
		for (int j = 0; j < cupArray.Length; j++)
		{
			Transform cup = cupArray[j];
			Vector3 cupEulerAngles = cup.localEulerAngles;
			// Cups turn three times as fast as the main axis and in its direction, while spinners
			// turn the opposite way.
			cupEulerAngles.y = this.mainAxis.localEulerAngles.y * 3f;
			cup.localEulerAngles = cupEulerAngles;
		}
		// The pot turns opposite at 1.2 times the rotator's current speed, so it speeds up and
		// slows down with it.
		this.pot.Rotate(Vector3.up, -Time.deltaTime * this.mainRotator.getCurrentSpeed() * 1.2f);
	}

	public override bool shouldLetGuestsOut()
	{
		return this.currentState == Teacups.State.STOPPING && this.mainRotator.isStopped();
	}
}
