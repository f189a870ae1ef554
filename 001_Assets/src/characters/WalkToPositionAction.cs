using System.Collections.Generic;
using BehaviourTree;
using UnityEngine;


/// <summary>
/// WalkToPositionAction will navigate the person from their current position to the position given as 
/// input.
/// </summary>
public class WalkToPositionAction : Node
{
	/// <summary>
	/// Optional per-context speed cap. A value of float.MaxValue counts as no cap.
	/// </summary>
	public const string speedLimitKey = "WalkToPositionAction_speedLimit";

	private const float avoidanceRadius = 0.25f;
	/// <summary>
	/// 0.0625. Comparing squared distances avoids a square root.
	/// </summary>
	private const float avoidanceRadiusSqr = avoidanceRadius * avoidanceRadius;

	private bool avoidPeople = true;
	/// <summary>
	/// Flipped on every run, so the neighbour query runs every other run. On the other runs
	/// nearbyPersonList from the previous query is reused.
	/// </summary>
	private bool updateNearbyPeople = true;
	private bool justStarted = true;

	private Vector3 position;
	private Person person;
	private float goalRangeSquared;

	private bool walkingOnTerrain;

	private string inPosition;

	/// <summary>
	/// The default goal range of 0.3 gives goalRangeSquared 0.09.
	/// </summary>
	public WalkToPositionAction(string inPosition, bool walkingOnTerrain = false)
		: this(inPosition, 0.3f, walkingOnTerrain)
	{
	}

	private List<Person> nearbyPersonList = new List<Person> (10); // Cached between run calls.
	public WalkToPositionAction(string inPosition, float goalRange, bool walkingOnTerrain = false)
	{
		this.inPosition = inPosition;

		this.walkingOnTerrain = walkingOnTerrain;
		this.goalRangeSquared = goalRange * goalRange;
	}

	public WalkToPositionAction setAvoidPeople(bool avoidPeople)
	{
		this.avoidPeople = avoidPeople;
		return this;
	}

	public override void initialize(DataContext dataContext)
	{
		base.initialize(dataContext);

		person = dataContext.person;

		// Wait, so their position isn't where they expect? Better tell them.
		person.onMoved();
		position = dataContext.get<Vector3> (inPosition);
		// Forces at least one movement step, so the first run never returns SUCCESS, even when the
		// person is already in range.
		justStarted = true;
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		// We want to get within a certain distance on the xz plane of the target block, and
		// want to be within a certain distance on the y axis
		// of our block height.
		Vector3 delta = position - person.currentPosition;

		Vector3 xzDelta = delta;
		xzDelta.y = 0;
		// Only horizontal distance is tested here. Height is checked through the block instead.
		bool withinGoalRangeOnXZ = xzDelta.sqrMagnitude < goalRangeSquared;
		bool onTargetBlock = false;
		if (withinGoalRangeOnXZ)
		{
			// On terrain there is no block to match, so being in range is enough.
			onTargetBlock = walkingOnTerrain ||
				person.currentBlock == dataContext.gameController.park.blockData.getBlockForPerson(position);
		}
		if (!justStarted && withinGoalRangeOnXZ && onTargetBlock)
		{
			return Result.SUCCESS;
		}

		person.interpolateMovement();

		// Walk to the target using the speed limit given.

		if (withinGoalRangeOnXZ && !onTargetBlock && (delta.y * delta.y) > goalRangeSquared)
		{
			// Jump up or down to just above or below the next block to walk to.
			person.currentPosition = position;
		}
		justStarted = false;

		Vector3 currentPosition = person.currentPosition;

		float personMovementSpeed = person.getWalkingSpeed();

		if (dataContext.contains(speedLimitKey))
		{
			float speedLimitForMovement = dataContext.get<float>(speedLimitKey);
			if (speedLimitForMovement < float.MaxValue)
			{
				personMovementSpeed =
					Mathf.Min(personMovementSpeed,
							  speedLimitForMovement); // Only walk as fast or slower than the limit.
			}
		}

		// With zero speed the person stands still and the node stays RUNNING until the speed
		// rises.
		if (personMovementSpeed == 0)
		{
			person.setAnimationSpeedFromWalkingSpeed(0f);
			person.velocity = Vector3.zero;
			return Result.RUNNING;
		}

		// A zero delta normalizes to zero, giving zero target velocity.
		Vector3 targetVelocity = delta.normalized * personMovementSpeed;

		if (avoidPeople && person.isVisible)
		{
			int collisions = 0; // Don't let people avoid too many at a time.

			// Looks ahead three frames at the current velocity.
			Vector3 futurePosition = currentPosition + person.velocity * deltaTime * 3f;
			if (updateNearbyPeople)
				GameController.Instance.park.getPersonsFromBins (currentPosition, position, nearbyPersonList);

			updateNearbyPeople = !updateNearbyPeople;

			for (int i = 0; i < nearbyPersonList.Count; i++)
			{
				Person otherPerson = nearbyPersonList[i];
				// Skips self and nulls. A person above 0.7 tiredness does not give way to anyone
				// less tired.
				if (otherPerson == person || otherPerson == null ||
					(person.Tiredness > 0.7f && person.Tiredness > otherPerson.Tiredness))
				{
					continue; // Don't avoid you or those who are less tired.
				}

				Vector3 otherFuturePosition = otherPerson.currentPosition + otherPerson.velocity * deltaTime * 3f;

				float direFuturePositionDelta = (futurePosition - otherFuturePosition).sqrMagnitude;
				if (direFuturePositionDelta < avoidanceRadiusSqr)
				{
					// The push is 1 when both future positions coincide and 0 at the radius. A
					// squared distance of 0.03125 gives 0.5.
					Vector3 delta2 =
						(futurePosition - otherFuturePosition).normalized * (1f -
																			 direFuturePositionDelta /
																			 avoidanceRadiusSqr);
					delta2.y = 0; // Only dodge people on the same plane.

					targetVelocity += delta2;

					collisions++;
					// The loop stops at the first overlap, so one person is dodged per run.
					break;
				}

				if (collisions >= 3) break;
			}
		}

		// https://code.google.com/p/steering-behaviors-for-unity3d/wiki/SteeringBehaviors#Steering_Force

		// Steering = Desired_Velocity - Current_Velocity
		Vector3 steering = targetVelocity - person.velocity;
		// Triples the steering to make the agent more responsive.
		steering *= 3.0f; // Get a little more responsiveness from agents.

		// Force = Steering / Mass
		// Assumes m = 1
		Vector3 force = steering;

		// Velocity += Accleration * Time.deltaTime
		// Yes, technically we want to calculate an acceleration here but, for RCT, we choose
		// a velocity to move in directly (based on direction to the target and speed based
		// on how far the person has left to walk).

		// What we really want to do here is not normalize, but to just steer smoothly, cap it at
		// some maximum value.
		person.velocity += force * deltaTime;
		// Caps speed at the movement speed, so the avoidance push never makes the person faster.
		person.velocity = Vector3.ClampMagnitude(person.velocity, personMovementSpeed);

		Vector3 nextPosition;

		// Stop the person at the target if the next step would overshoot.  This helps for when
		// the targets are extremely close together.
		Vector3 nextPositionDelta = person.velocity * deltaTime;
		float nextPositionDeltaSqrMag = nextPositionDelta.sqrMagnitude;
		float deltaSqrMag = delta.sqrMagnitude;
		// If this step would pass the target, land on it exactly. The step length shrinks to the
		// remaining distance, which also feeds the tiredness below.
		if (nextPositionDeltaSqrMag > deltaSqrMag)
		{
			nextPositionDelta = nextPositionDelta.normalized * Mathf.Sqrt(deltaSqrMag);
			nextPosition = position;
		}
		else
		{
			nextPosition = currentPosition + nextPositionDelta;
			// Clamp to not pass through blocks.
			nextPosition.x = Mathf.Clamp(nextPosition.x, 
				                         Mathf.Min(Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(position.x)) + .001f, 
				                         Mathf.Max(Mathf.CeilToInt(currentPosition.x), Mathf.CeilToInt(position.x)) - .001f);
			nextPosition.y = Mathf.Clamp(nextPosition.y, 
				                         Mathf.Min(Mathf.FloorToInt(currentPosition.y), Mathf.FloorToInt(position.y)) + .001f, 
				                         Mathf.Max(Mathf.CeilToInt(currentPosition.y), Mathf.CeilToInt(position.y)) - .001f);
			nextPosition.z = Mathf.Clamp(nextPosition.z,
										 Mathf.Min(Mathf.FloorToInt(currentPosition.z), Mathf.FloorToInt(position.z)) + .001f,
										 Mathf.Max(Mathf.CeilToInt(currentPosition.z), Mathf.CeilToInt(position.z)) - .001f);

		}

		if (walkingOnTerrain)
		{
			// Terrain height overrides any clamped y.
			nextPosition.y = dataContext.gameController.park.getHeightAt(nextPosition);
		}
		else if (person.currentBlock != null && person.currentBlock.enforceGuestYPosition())
		{
			nextPosition.y = person.currentBlock.getTopSideY(nextPosition);
		}

		// Walk faster if the person is walking faster.
		person.setAnimationSpeedFromWalkingSpeed(person.velocity.magnitude);

		person.currentPosition = nextPosition;

		// Tiredness grows with distance walked. A 0.05 step with 100 units until tired adds
		// 0.0005.
		person.Tiredness += nextPositionDelta.magnitude/person.getUnitsToWalkUntilTired();

		Vector3 flatVelocity = person.velocity;
		flatVelocity.y = 0;
		// Rotation is only updated while moving horizontally. LookRotation needs a non-zero
		// direction.
		if (flatVelocity != Vector3.zero)
			person.currentRotation = Quaternion.LookRotation(flatVelocity);

		person.lerpRotation();

		// Arrival is only reported at the top of a later run.
		return Result.RUNNING;
	}
}
