/*
 * position runs from 0 (from) to 1 (to). The start methods only set target, and tick moves
 * position toward it while applyRotation slerps with a Hermite ease. Only position and target are
 * saved, so Initialize must set the axis and rotations again after loading.
 */
using UnityEngine;

// Turns a part of a flat ride between two local rotations, easing in and out, taking the given number of seconds.
public class RotateBetween : SerializedRawObject
{
	private Transform axis;

	private Quaternion from;

	private Quaternion to;

	private float duration;

	[Serialized]
	private float position;

	[Serialized]
	private float target;

	public void Initialize(Transform axis, Quaternion from, Quaternion to, float duration)
	{
		this.axis = axis;
		this.from = from;
		this.to = to;
		this.duration = duration;
		this.applyRotation();
	}

	public void startFromTo()
	{
		this.target = 1f;
	}

	public void startToFrom()
	{
		this.target = 0f;
	}

	public float getNormalizedPosition()
	{
		return this.position;
	}

	public bool isStopped()
	{
		return this.position == this.target;
	}

	public void tick(float deltaTime)
	{
		if (this.axis == null || this.isStopped())
		{
			return;
		}
		// With duration 2, position moves 0.5 per second, so a full sweep takes 2 seconds.
		this.position = Mathf.MoveTowards(this.position, this.target, deltaTime / this.duration);
		this.applyRotation();
	}

	private void applyRotation()
	{
		this.axis.localRotation = Quaternion.Slerp(this.from, this.to, Mathfx.Hermite(0f, 1f, this.position));
	}
}
