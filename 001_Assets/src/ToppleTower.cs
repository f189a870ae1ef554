/*
 * Runs a topple-tower ride built from four helpers that are ticked together every frame: a Rotator
 * on mainAxis, a Pendulum tipping towerAxis, and a Mover and a Rotator both acting on gondolaAxis.
 * onStartRide lifts and spins the gondola, and once the Mover reports its target, RUNNING starts
 * the main rotation and the pendulum. After the configured rounds, all motion is told to stop.
 * Only when the pendulum has stopped does the gondola move back and the state become STOPPING.
 * Pendulum state changes are relayed to sounds through onToppleStateChanged.
 */
using UnityEngine;
using Fabric;

public class ToppleTower : FlatRide
{
	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}

	public Transform mainAxis;

	public Transform towerAxis;

	public Transform gondolaAxis;

	public FabricEvent toppleAccelerateSound;

	public FabricEvent toppleRunloopSound;

	public FabricEvent toppleDecelerateSound;

	private int accelerationSpeed = 1;

	private float maxSpeed = 8f;

	private int gondolaAccelerationSpeed = 5;

	private float gondolaMaxSpeed = 60f;

	private float toppleAngle = 50f;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(1);

	[Serialized]
	private ToppleTower.State currentState;

	[Serialized]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	private Pendulum towerPendulum = new Pendulum();

	[Serialized]
	private Rotator gondolaRotator = new Rotator();

	[Serialized]
	private Mover gondolaMover = new Mover();

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
	}

	public override void Start()
	{
		base.Start();
		this.mainRotator.Initialize(this.mainAxis, (float)this.accelerationSpeed, this.maxSpeed);
		Vector3 localPosition = this.gondolaAxis.localPosition;
		localPosition.y = 3.8f;
		// The from point is wherever the gondola sits when Start runs, and the to point is the
		// same position with y = 3.8.
		this.gondolaMover.Initialize(this.gondolaAxis, this.gondolaAxis.localPosition, localPosition, 15f);
		this.gondolaRotator.Initialize(this.gondolaAxis, (float)this.gondolaAccelerationSpeed, this.gondolaMaxSpeed);
		this.towerPendulum.Initialize(this.towerAxis, this.toppleAngle, 5f);
		// Subscribed once in Start. The handler posts its sounds on the pendulum axis's object
		// rather than on the ride's.
		this.towerPendulum.OnStateChanged += new Pendulum.OnStateChangedHandler(this.onToppleStateChanged);
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.currentState = ToppleTower.State.STARTING;
		this.gondolaMover.startFromTo();
		this.gondolaRotator.start();
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		this.mainRotator.tick(Time.deltaTime);
		this.gondolaMover.tick(Time.deltaTime);
		this.gondolaRotator.tick(Time.deltaTime);
		this.towerPendulum.tick(Time.deltaTime);
		if (this.currentState == ToppleTower.State.STARTING)
		{
			if (this.gondolaMover.reachedTarget())
			{
				this.currentState = ToppleTower.State.RUNNING;
				this.mainRotator.start();
				this.towerPendulum.start();
				base.triggerRunloopSound();
			}
		}
		else if (this.currentState == ToppleTower.State.RUNNING && this.mainRotator.getRotationsCount() > (float)this.roundSettings.rounds - 0.33333334f)
		{
			// Reached when rotations exceed rounds minus 1/3, which is 0.667 with the default of 1
			// round. These stops are sent again on each tick until the pendulum reports that it
			// has stopped.
			this.towerPendulum.stop();
			this.mainRotator.stop();
			this.gondolaRotator.stop();
			if (this.towerPendulum.isStopped())
			{
				// The mover runs back from its target to its start, and shouldLetGuestsOut reuses
				// reachedTarget to detect its arrival.
				this.gondolaMover.startToFrom();
				this.currentState = ToppleTower.State.STOPPING;
				base.triggerDecelerateSound();
			}
		}
	}

	public override bool shouldLetGuestsOut()
	{
		return this.currentState == ToppleTower.State.STOPPING && this.gondolaRotator.isStopped() && this.gondolaMover.reachedTarget() && this.mainRotator.isStopped();
	}

	private void onToppleStateChanged(Pendulum pendulum)
	{
		Pendulum.State state = pendulum.getState();
		if (state == Pendulum.State.STARTING)
		{
			EventManager.Instance.PostEvent(this.toppleAccelerateSound.name, pendulum.axis.gameObject);
		}
		else if (state == Pendulum.State.RUNNING)
		{
			EventManager.Instance.PostEvent(this.toppleRunloopSound.name, pendulum.axis.gameObject);
		}
		else if (state == Pendulum.State.STOPPING)
		{
			EventManager.Instance.PostEvent(this.toppleDecelerateSound.name, pendulum.axis.gameObject);
		}
	}
}
