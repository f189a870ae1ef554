/*
 * Initialize records the axis, the rate and the top speed, and takes the current local rotation as
 * the rest rotation. start, pause and stop only set the state and target speed; tick does all the
 * turning. State, speeds, rotated degrees and direction are saved, while the axis and rest
 * rotation come from Initialize again. rotatedDegrees counts every degree turned, which gives the
 * rotation counts.
 */
using UnityEngine;

// Spins an axis of a flat ride: speeds up to its running speed, can pause (slow down to a halt wherever it is)
// and, when stopped, slows down so that it comes to rest exactly at its initial rotation again, where the seats
// line up with the ride's waypoints.
public class Rotator : SerializedRawObject
{
	public enum State
	{
		STOPPED,
		STARTING,
		RUNNING,
		PAUSING,
		STOPPING
	}

	private Transform axis;

	private Vector3 rotationAxis;

	private float acceleration;

	private float maxSpeed;

	/// <summary>
	/// The random target speed never falls below this fraction of maxSpeed; 1 means always full
	/// speed.
	/// </summary>
	private float minRotationSpeedPercent = 1f;

	private Quaternion initialRotation;

	[Serialized]
	private Rotator.State state;

	[Serialized]
	private float currentSpeed;

	[Serialized]
	private float targetSpeed;

	[Serialized]
	private float rotatedDegrees;

	[Serialized]
	private int direction = 1;

	public void Initialize(Transform axis, float acceleration, float maxSpeed)
	{
		this.Initialize(axis, acceleration, maxSpeed, Vector3.up);
	}

	public void Initialize(Transform axis, float acceleration, float maxSpeed, Vector3 rotationAxis)
	{
		this.axis = axis;
		this.acceleration = acceleration;
		this.maxSpeed = maxSpeed;
		this.rotationAxis = rotationAxis.normalized;
		this.initialRotation = axis.localRotation;
	}

	public void setInitialRotation(Quaternion rotation)
	{
		this.initialRotation = rotation;
		if (this.state == Rotator.State.STOPPED)
		{
			this.axis.localRotation = rotation;
		}
	}

	/// <summary>
	/// Unlike setInitialRotation, this leaves the axis where it is, even when stopped.
	/// </summary>
	public void resetInitialRotation(Quaternion rotation)
	{
		this.initialRotation = rotation;
	}

	public void setMinRotationSpeedPercent(float percent)
	{
		this.minRotationSpeedPercent = percent;
	}

	public void start()
	{
		if (this.state == Rotator.State.STOPPED)
		{
			this.rotatedDegrees = 0f;
		}
		// Each start picks a new target: with maxSpeed 100 and percent 0.5, it lies anywhere from
		// 50 to 100 degrees per second.
		this.targetSpeed = this.maxSpeed * Random.Range(this.minRotationSpeedPercent, 1f);
		this.state = Rotator.State.STARTING;
	}

	public void pause()
	{
		this.state = Rotator.State.PAUSING;
	}

	public void stop()
	{
		if (this.state != Rotator.State.STOPPED)
		{
			this.state = Rotator.State.STOPPING;
		}
	}

	public void tick(float deltaTime)
	{
		if (this.axis == null || this.state == Rotator.State.STOPPED)
		{
			return;
		}
		float step;
		if (this.state == Rotator.State.STOPPING)
		{
			float remaining = this.getDegreesToInitialRotation();
			// The braking speed from v² = 2·a·d caps the speed so the axis can still halt at the
			// rest rotation: 90 degrees left with acceleration 20 allows 60 degrees per second.
			float brakingSpeed = Mathf.Sqrt(2f * this.acceleration * remaining);
			this.currentSpeed = Mathf.Min(this.currentSpeed + this.acceleration * deltaTime, this.maxSpeed, brakingSpeed);
			// At least 1 degree per second keeps a slow axis creeping home instead of stalling,
			// and the step never passes the rest rotation.
			step = Mathf.Min(Mathf.Max(1f, this.currentSpeed) * deltaTime, remaining);
			// Within 0.01 degrees, the axis snaps to the exact rest rotation and stops.
			if (remaining - step <= 0.01f)
			{
				this.axis.localRotation = this.initialRotation;
				this.rotatedDegrees += remaining;
				this.currentSpeed = 0f;
				this.state = Rotator.State.STOPPED;
				return;
			}
		}
		else
		{
			if (this.state == Rotator.State.PAUSING)
			{
				this.currentSpeed = Mathf.Max(0f, this.currentSpeed - this.acceleration * deltaTime);
			}
			else
			{
				this.currentSpeed = Mathf.MoveTowards(this.currentSpeed, this.targetSpeed, this.acceleration * deltaTime);
				if (this.state == Rotator.State.STARTING && this.currentSpeed >= this.targetSpeed)
				{
					this.state = Rotator.State.RUNNING;
				}
			}
			step = this.currentSpeed * deltaTime;
		}
		this.axis.Rotate(this.rotationAxis, step * (float)this.direction);
		this.rotatedDegrees += step;
	}

	private float getDegreesToInitialRotation()
	{
		// This is the rotation still needed to reach the rest rotation; the part of its vector
		// along the rotation axis gives the signed angle.
		Quaternion delta = Quaternion.Inverse(this.axis.localRotation) * this.initialRotation;
		float sin = Vector3.Dot(new Vector3(delta.x, delta.y, delta.z), this.rotationAxis);
		float angle = 2f * Mathf.Atan2(sin, delta.w) * Mathf.Rad2Deg;
		// The axis can turn only in its current direction, so the remaining angle is taken modulo
		// 360: −30 degrees in direction 1 becomes 330. Just under 360 counts as already there.
		float remaining = Mathf.Repeat(angle * (float)this.direction, 360f);
		return remaining > 359.99f ? 0f : remaining;
	}

	public Rotator.State getState()
	{
		return this.state;
	}

	public bool isStopped()
	{
		return this.state == Rotator.State.STOPPED;
	}

	public bool reachedFullSpeed()
	{
		return this.state == Rotator.State.RUNNING;
	}

	public float getCurrentSpeed()
	{
		return this.currentSpeed;
	}

	public float getMaxSpeed()
	{
		return this.maxSpeed;
	}

	public int getDirection()
	{
		return this.direction;
	}

	public void setDirection(int direction)
	{
		this.direction = direction;
	}

	public float getRotationsCount()
	{
		return this.rotatedDegrees / 360f;
	}

	public int getCompletedRotationsCount()
	{
		return (int)(this.rotatedDegrees / 360f);
	}

	public void resetRotations()
	{
		this.rotatedDegrees = 0f;
	}
}
