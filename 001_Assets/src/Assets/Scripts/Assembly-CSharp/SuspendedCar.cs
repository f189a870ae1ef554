/*
 * Swings a suspended car as a pendulum around swingAxis: each reposition integrates the angle from
 * gravity plus a lateral force estimated from how the swing point above the car accelerates.
 * Friction is near total in stations, the angle is clamped to maxSwingAngle, and the base
 * reposition runs last.
 */
using System;
using UnityEngine;

public class SuspendedCar : Car
{
	public Transform swingAxis;

	public float maxSwingAngle = 90f;

	public float angularFriction = 0.2f;

	public float armLength = 1.1f;

	public float swingStrength = 1f;

	private float currentAngleInRad;

	private float angularVelocity;

	private Vector3 previousSwingPointPosition;

	private Vector3 previousCarVelocityVector;

	private const float gravity = 9.8f;

	private int warmUpFrames;

	private bool warmedUp;

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		// The lateral force waits until more than two calls have passed, so the stored previous
		// values are real.
		if (warmUpFrames > 2)
		{
			warmedUp = true;
		}
		Vector3 tangentPoint = track.getTangentPoint(frontAxisPosition);
		Vector3 swingPoint = base.transform.position + currentFrontNormal * armLength;
		float friction = angularFriction;
		if (track.trackSegments[(int)frontAxisPosition] is Station)
		{
			friction = 0.99f;
		}
		Vector3 swingPointVelocity = (swingPoint - previousSwingPointPosition) / Time.deltaTime * 3f;
		float lateralForce = 0f;
		if (warmedUp)
		{
			// Old minus new swing point velocity, taken over deltaTime.
			Vector3 acceleration = (previousCarVelocityVector - swingPointVelocity) / Time.deltaTime;
			Vector3 effectiveAcceleration = acceleration;
			effectiveAcceleration.y -= 9.8f;
			lateralForce = Vector3.Dot(effectiveAcceleration, Vector3.Cross(currentFrontNormal, tangentPoint)) / 9.8f * swingStrength;
		}
		// Pendulum term −g·sin(angle)/armLength; example: at 30 degrees with armLength 1.1 it is
		// about −4.45 rad/s².
		float angularAcceleration = -9.8f * Mathf.Sin(currentAngleInRad) / armLength;
		if (warmedUp)
		{
			angularAcceleration -= lateralForce;
		}
		angularVelocity -= angularVelocity * friction * Time.deltaTime;
		angularVelocity += angularAcceleration * Time.deltaTime;
		currentAngleInRad += angularVelocity * Time.deltaTime;
		// Reaching the limit zeroes the angular velocity, so the clamp below leaves the car
		// resting at the limit; 90 degrees allows ±π/2.
		if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * ((float)Math.PI / 180f))
		{
			angularVelocity = 0f;
		}
		currentAngleInRad = Mathf.Clamp(currentAngleInRad, (0f - maxSwingAngle) * ((float)Math.PI / 180f), maxSwingAngle * ((float)Math.PI / 180f));
		Vector3 eulerAngles = swingAxis.eulerAngles;
		eulerAngles.z = currentAngleInRad * Mathf.Rad2Deg;
		swingAxis.eulerAngles = eulerAngles;
		previousSwingPointPosition = swingPoint;
		previousCarVelocityVector = swingPointVelocity;
		warmUpFrames++;
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		if (base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(angularVelocity) <= 0.1f)
		{
			// Guests board only once the swing has nearly stopped: angular speed at most 0.1 rad/s
			// and angle under 1 degree.
			return Mathf.Abs(currentAngleInRad) * Mathf.Rad2Deg < 1f;
		}
		return false;
	}
}
