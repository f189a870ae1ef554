/*
 * Initialize stores the axis, angle and swing time and records the rest rotation. tick advances
 * the phase and amplitude, while start and stop only switch the state, which changeState reports
 * through OnStateChanged. State, amplitude and phase are serialized, so a loaded pendulum resumes
 * mid-swing once Initialize has set the axis again.
 */
using UnityEngine;

// Swings an axis of a flat ride back and forth around its local x axis: the swing grows to its full angle when
// started and dies down again when stopped, so the axis comes to rest where it began.
public class Pendulum : SerializedRawObject
{
	public enum State
	{
		STOPPED,
		STARTING,
		RUNNING,
		STOPPING
	}

	public delegate void OnStateChangedHandler(Pendulum pendulum);

	public event Pendulum.OnStateChangedHandler OnStateChanged;

	public Transform axis { get; private set; }

	private float maxAngle;

	private float swingDuration;

	private Quaternion initialRotation;

	[Serialized]
	private Pendulum.State state;

	[Serialized]
	private float amplitude;

	[Serialized]
	private float phase;

	public void Initialize(Transform axis, float maxAngle, float swingDuration)
	{
		this.axis = axis;
		this.maxAngle = maxAngle;
		this.swingDuration = swingDuration;
		this.initialRotation = axis.localRotation;
		this.applyRotation();
	}

	public void start()
	{
		if (this.state == Pendulum.State.STOPPED || this.state == Pendulum.State.STOPPING)
		{
			this.changeState(Pendulum.State.STARTING);
		}
	}

	public void stop()
	{
		if (this.state == Pendulum.State.STARTING || this.state == Pendulum.State.RUNNING)
		{
			this.changeState(Pendulum.State.STOPPING);
		}
	}

	public void tick(float deltaTime)
	{
		if (this.axis == null || this.state == Pendulum.State.STOPPED)
		{
			return;
		}
		// The amplitude grows or shrinks by maxAngle per swingDuration: with maxAngle 40 and
		// swingDuration 4, reaching full swing takes 4 seconds. The phase completes one swing per
		// swingDuration and wraps at 1.
		float amplitudeChange = this.maxAngle * deltaTime / this.swingDuration;
		this.phase = Mathf.Repeat(this.phase + deltaTime / this.swingDuration, 1f);
		if (this.state == Pendulum.State.STARTING)
		{
			this.amplitude = Mathf.Min(this.maxAngle, this.amplitude + amplitudeChange);
			if (this.amplitude >= this.maxAngle)
			{
				this.changeState(Pendulum.State.RUNNING);
			}
		}
		else if (this.state == Pendulum.State.STOPPING)
		{
			this.amplitude = Mathf.Max(0f, this.amplitude - amplitudeChange);
			if (this.amplitude <= 0f)
			{
				// Resetting the phase makes the next start swing out from the rest rotation, since
				// sin(0) = 0.
				this.phase = 0f;
				this.changeState(Pendulum.State.STOPPED);
			}
		}
		this.applyRotation();
	}

	private void applyRotation()
	{
		// At phase 0.25 the angle is +amplitude; at phase 0.75 it is −amplitude.
		float angle = this.amplitude * Mathf.Sin(this.phase * 2f * Mathf.PI);
		this.axis.localRotation = this.initialRotation * Quaternion.AngleAxis(angle, Vector3.right);
	}

	private void changeState(Pendulum.State state)
	{
		this.state = state;
		if (this.OnStateChanged != null)
		{
			this.OnStateChanged(this);
		}
	}

	public Pendulum.State getState()
	{
		return this.state;
	}

	public bool isStopped()
	{
		return this.state == Pendulum.State.STOPPED;
	}
}
