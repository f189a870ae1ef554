using UnityEngine;

// Moves a part of a flat ride between two local positions, easing in and out, taking the given number of seconds.
public class Mover : SerializedRawObject
{
	private Transform transform;

	private Vector3 from;

	private Vector3 to;

	private float duration;

	/// <summary>
	/// Only progress (0..1) and target are saved. Initialize must run again after loading to
	/// restore transform, ends and duration.
	/// </summary>
	[Serialized]
	private float position;

	[Serialized]
	private float target;

	public void Initialize(Transform transform, Vector3 from, Vector3 to, float duration)
	{
		this.transform = transform;
		this.from = from;
		this.to = to;
		this.duration = duration;
		// Needs a non-null transform here, unlike tick.
		this.applyPosition();
	}

	public void startFromTo()
	{
		this.target = 1f;
	}

	public void startToFrom()
	{
		this.target = 0f;
	}

	public bool reachedTarget()
	{
		// Exact comparison works because MoveTowards lands exactly on the target.
		return this.position == this.target;
	}

	public void tick(float deltaTime)
	{
		if (this.transform == null || this.reachedTarget())
		{
			return;
		}
		// Progress per tick is deltaTime / duration, e.g. 0.5 s of a 2 s move adds 0.25.
		this.position = Mathf.MoveTowards(this.position, this.target, deltaTime / this.duration);
		this.applyPosition();
	}

	private void applyPosition()
	{
		this.transform.localPosition = Vector3.Lerp(this.from, this.to, Mathfx.Hermite(0f, 1f, this.position));
	}
}
