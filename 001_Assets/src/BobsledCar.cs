/*
 * Makes a bobsled car swing sideways in its tube like a pendulum hanging below the track. The
 * swing is driven by the inertial forces measured from how the swing point moves between frames.
 * After each step the car is placed and the base axis logic runs. The whole train derails when the
 * swing strays too far from the track's banking, or when the front car gets a strong upward force.
 */
using UnityEngine;

public class BobsledCar : Car
{
	/// <summary>
	/// Largest allowed difference, in degrees, between the car's swing angle and the track's
	/// banking before the train derails.
	/// </summary>
	private const float trackTubeDerailAngle = 75f;

	public float maxSwingAngle = 90f;

	public float angularFriction = 0.2f;

	public float swingStrength = 1f;

	private float currentAngleInRad;

	private float angularVelocity;

	private float armLength = 0.455f;

	private Vector3 previousSwingPointPosition;

	private Vector3 previousCarVelocityVector;

	/// <summary>
	/// Gravity used both in the pendulum equation and to scale measured forces into units of g.
	/// </summary>
	private const float gravity = 4.9f;

	/// <summary>
	/// Counts frames with time running and no game loading. The forces are ignored until two frames
	/// have passed, because the velocity and the velocity change both need earlier samples.
	/// </summary>
	private int warmUpFrames;

	private bool warmedUp;

	protected override void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		if (warmUpFrames >= 2)
		{
			warmedUp = true;
		}
		Vector3 swingDirection = Vector3.down;
		Vector3 tangentPoint = track.getTangentPoint(frontAxisPosition);
		Vector3 swingPoint = base.transform.position + swingDirection * armLength;
		float friction = angularFriction;
		TrackSegment4 trackSegment = track.trackSegments[(int)frontAxisPosition];
		// On lift hills, stations and brakes the swing is damped almost fully.
		if (trackSegment.isLifthill || trackSegment is Station || trackSegment is Brake)
		{
			friction = 0.99f;
		}
		// The swing point's velocity comes from its move since the last frame, scaled by 3.
		Vector3 carVelocity = (swingPoint - previousSwingPointPosition) / Time.deltaTime * 3f;
		float lateralForce = 0f;
		float verticalForce = 0f;
		if (warmedUp)
		{
			// Previous minus current velocity gives the inertial pull felt in the car. Gravity is
			// then added downward.
			Vector3 velocityChange = previousCarVelocityVector - carVelocity;
			Vector3 acceleration = velocityChange / Time.deltaTime;
			acceleration.y -= gravity;
			// Lateral force is the part of that pull along the sideways axis, cross(down,
			// tangent), in units of g and scaled by swingStrength. Vertical force is the part
			// along down, with the acceleration divided by 3 first.
			lateralForce = Vector3.Dot(acceleration, Vector3.Cross(swingDirection, tangentPoint)) / gravity * swingStrength;
			verticalForce = Vector3.Dot(acceleration / 3f, swingDirection) / gravity;
		}
		// Pendulum term -g·sin(θ)/L. For example, at θ=30°: -4.9·0.5/0.455 ≈ -5.38 rad/s², pulling
		// the car back toward hanging straight down.
		float angularAcceleration = -4.9f * Mathf.Sin(currentAngleInRad) / armLength;
		if (warmedUp)
		{
			angularAcceleration -= lateralForce;
		}
		// Damping takes friction·dt of the velocity per frame; with friction 0.99 and dt 0.02
		// about 2% is lost each frame.
		angularVelocity -= angularVelocity * friction * Time.deltaTime;
		angularVelocity += angularAcceleration * Time.deltaTime;
		currentAngleInRad += angularVelocity * Time.deltaTime;
		if (trackSegment.isLifthill || trackSegment is Station || trackSegment is Brake)
		{
			angularVelocity = 0f;
			// On these segments the swing stops and the angle eases toward zero by 5·dt of the
			// remaining angle each frame.
			currentAngleInRad = Mathf.Lerp(currentAngleInRad, 0f, Time.deltaTime * 5f);
		}
		// Reaching the limit kills the velocity, so the car stops at the clamp instead of pushing
		// into it.
		if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * Mathf.Deg2Rad)
		{
			angularVelocity = 0f;
		}
		currentAngleInRad = Mathf.Clamp(currentAngleInRad, (0f - maxSwingAngle) * Mathf.Deg2Rad, maxSwingAngle * Mathf.Deg2Rad);
		Vector3 localEulerAngles = base.transform.localEulerAngles;
		localEulerAngles.z = currentAngleInRad * Mathf.Rad2Deg;
		base.transform.localEulerAngles = localEulerAngles;
		// The pivot is the track point; the car is moved one arm length along its rotated down
		// axis so it hangs from the pivot.
		base.transform.position += -base.transform.up * armLength;
		base.onRepositionAxis(frontAxisPosition, backAxisPosition);
		// Down projected perpendicular to the tangent gives the normal of an unbanked track. The
		// signed angle from it to the actual front normal is the track's banking.
		Vector3 expectedNormal = Vector3.Cross(tangentPoint, Vector3.Cross(Vector3.down, tangentPoint));
		float normalAngle = Vector3.Angle(currentFrontNormal, expectedNormal) * Mathf.Sign(Vector3.Dot(Vector3.Cross(expectedNormal, currentFrontNormal), tangentPoint));
		if (Time.timeScale > 0f)
		{
			// The train derails when the front car's vertical force is below -1 g, or when any
			// car's swing differs from the banking by more than 75°.
			if ((carNumber == 0 && verticalForce < -1f) || Mathf.Abs(Mathf.DeltaAngle(currentAngleInRad * Mathf.Rad2Deg, normalAngle)) > trackTubeDerailAngle)
			{
				train.onDerail();
				if (!train.isPreview)
				{
					// Outside previews, each car becomes a free rigidbody moving forward at the
					// train speed divided by 3, and the train drops its cars.
					foreach (Car car in train.cars)
					{
						Rigidbody body = car.GetComponent<Rigidbody>();
						body.isKinematic = false;
						body.velocity = car.transform.forward * train.velocity / 3f;
						car.onDerail();
					}
					train.cars.Clear();
				}
			}
			if (!gameController.isLoadingGame)
			{
				warmUpFrames++;
			}
		}
		previousSwingPointPosition = swingPoint;
		previousCarVelocityVector = carVelocity;
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		// Guests may board or leave only when the swing has settled: angular speed at most 0.1
		// rad/s and an angle under 1°.
		if (base.isReadyForLettingGuestsInAndOut() && !(Mathf.Abs(angularVelocity) > 0.1f))
		{
			return !(Mathf.Abs(currentAngleInRad) * Mathf.Rad2Deg >= 1f);
		}
		return false;
	}
}
