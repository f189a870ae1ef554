/*
 * Simulates a car spinning freely about its vertical axis: each reposition estimates acceleration
 * from frame-to-frame positions and turns its sideways part into angular velocity on
 * carRotationAxis. A toggle segment locks rotation and a station clears the lock; while locked or
 * in a station, the car is steered to a facing of 0 or 180 degrees.
 */
using UnityEngine;

public class SpinningCar : Car
{
	private float angularVelocity;

	private const float gravity = 9.81f;

	public float angularFriction = 0.6f;

	private Vector3 previousCarVelocityVector;

	private Vector3 previousCarPosition;

	private int warmUpFrames;

	[Serialized]
	private bool rotationLocked;

	private bool stoppingRotation;

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
		// Velocity estimate from the position change since the last call, scaled by 3.
		Vector3 velocity = (base.transform.position - previousCarPosition) / Time.deltaTime * 3f;
		// Two counted calls fill previousCarPosition and previousCarVelocityVector before any
		// acceleration is taken; calls during game loading are not counted.
		if (warmUpFrames >= 2)
		{
			float lateralForce = 0f;
			Vector3 acceleration = (velocity - previousCarVelocityVector) / Time.deltaTime;
			// Adding gravity lets a banked segment, whose side axis tilts, push the car sideways.
			acceleration.y += 9.81f;
			Vector3 tangentPoint = track.getTangentPoint(frontAxisPosition);
			lateralForce = Vector3.Dot(acceleration, Vector3.Cross(currentFrontNormal, tangentPoint)) / 9.81f;
			float friction = angularFriction;
			bool inStation = track.trackSegments[(int)frontAxisPosition] is Station;
			if (rotationLocked || inStation)
			{
				friction = 0.9f;
			}
			angularVelocity -= angularVelocity * friction * Time.deltaTime;
			// Example: a lateral force of 0.5 adds 20 degrees per second to the spin rate each
			// second.
			angularVelocity += lateralForce * 40f * Time.deltaTime;
			if (rotationLocked || inStation)
			{
				stopRotation();
			}
			else
			{
				carRotationAxis.localRotation *= Quaternion.AngleAxis(angularVelocity * Time.deltaTime, Vector3.up);
			}
		}
		previousCarVelocityVector = velocity;
		previousCarPosition = base.transform.position;
		if (!gameController.isLoadingGame)
		{
			warmUpFrames++;
		}
	}

	private void stopRotation()
	{
		if (!isRotationStopped())
		{
			float targetAngle = 0f;
			float currentAngle = carRotationAxis.localRotation.eulerAngles.y;
			// Targets 180 when spinning the current way reaches it first, else 0, so the car
			// settles without reversing its spin.
			if (Mathf.Sign(Mathf.DeltaAngle(currentAngle, 180f)) == Mathf.Sign(angularVelocity))
			{
				targetAngle = 180f;
			}
			float remainingAngle = Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle));
			// Turns at least 20 degrees per second, capped by the remaining angle; example: 50
			// degrees left at spin 10 gives 20.
			float rotationSpeed = Mathf.Max(20f, Mathf.Abs(angularVelocity));
			rotationSpeed = Mathf.Min(remainingAngle, rotationSpeed);
			carRotationAxis.localRotation *= Quaternion.AngleAxis(Mathf.Sign(angularVelocity) * rotationSpeed * Time.deltaTime, Vector3.up);
		}
	}

	private bool isInRestingRotation()
	{
		float y = carRotationAxis.localRotation.eulerAngles.y;
		if (!(Mathf.Abs(Mathf.DeltaAngle(y, 0f)) < 5f))
		{
			return Mathf.Abs(Mathf.DeltaAngle(y, 180f)) < 5f;
		}
		return true;
	}

	private bool isRotationStopped()
	{
		if (Mathf.Abs(angularVelocity) < 5f)
		{
			return isInRestingRotation();
		}
		return false;
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		if (base.isReadyForLettingGuestsInAndOut())
		{
			return isRotationStopped();
		}
		return false;
	}

	protected override void onReachedNewTrackSegment(TrackSegment4 trackSegment)
	{
		base.onReachedNewTrackSegment(trackSegment);
		if (trackSegment.isToggleSpinning)
		{
			// Each toggle segment flips the lock; a station always clears it, even if it is also a
			// toggle.
			rotationLocked = !rotationLocked;
		}
		if (trackSegment is Station)
		{
			rotationLocked = false;
		}
	}
}
