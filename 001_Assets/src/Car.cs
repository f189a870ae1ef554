/*
 * A train car that follows a Track4. Each call to reposition takes the train's track position,
 * spaces this car behind the previous car, and places and orients it between its front and back
 * axis points. It then notifies track segments as the car crosses them and animates car rotation
 * changes set by segments. The car also reports gravity force and segment acceleration to its
 * train, manages seat occupancy and restraint state, and turns into a physics wreck that kills its
 * riders when derailed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(VisuallyInterestingObject))]
[RequireComponent(typeof(BoxCollider))]
public class Car : SerializedMonoBehaviour
{
	/// <summary>
	/// Spacing between neighbouring cars is this car's offsetFront plus the previous car's
	/// offsetBack.
	/// </summary>
	public float offsetBack;

	public float offsetFront;

	[SerializeField]
	protected Transform frontAxis;

	[SerializeField]
	protected Transform backAxis;

	[SerializeField]
	protected Transform carRotationAxis;

	[SerializeField]
	protected FabricEvent changeCarRotationSound;

	[SerializeField]
	protected DrivingAxisConfiguration[] drivingAxes;

	[SerializeField]
	protected bool keepUpright;

	[NonSerialized]
	public Track4 track;

	[NonSerialized]
	public float currentTrackPosition;

	[NonSerialized]
	public float backsideTrackPosition;

	protected Vector3 currentFrontWorldPosition;

	protected Vector3 currentBackWorldPosition;

	protected Vector3 currentFrontNormal;

	/// <summary>
	/// Distance from the front axis to the back axis, read from the z of the "backAxis" marker in
	/// Awake.
	/// </summary>
	[NonSerialized]
	public float lengthAxis;

	[NonSerialized]
	public bool derailed;

	public float mass = 1f;

	private float vg;

	private float velocity;

	private RestraintController[] restraintControllers;

	protected Train train;

	/// <summary>
	/// Index of this car in its train, passed to track segments on enter and leave.
	/// </summary>
	protected int carNumber;

	public float seatWaypointOffset = 0.2f;

	[NonSerialized]
	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	public Seats seats = new Seats();

	protected Renderer meshRenderer;

	/// <summary>
	/// The rotation animates from changeCarRotationFromAngle to changeCarRotationToAngle over one
	/// segment. Zero values are not written out.
	/// </summary>
	[DontSerializeIfValue(0f)]
	[Serialized]
	protected float currentCarRotationAngle;

	[DontSerializeIfValue(0f)]
	[Serialized]
	protected float changeCarRotationToAngle;

	[Serialized]
	[DontSerializeIfValue(0f)]
	protected float changeCarRotationFromAngle;

	private float rollingResistanceCoefficient = 0.999f;

	/// <summary>
	/// Starts at -1 so the first reposition always computes the track points; after that, repeated
	/// positions reuse the cached values.
	/// </summary>
	private float previousPosition = -1f;

	public CustomColors customColors { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		meshRenderer = GetComponentInChildren<Renderer>();
		customColors = GetComponent<CustomColors>();
		if (customColors != null)
		{
			customColors.OnColorsChanged += onCustomColorsChanged;
		}
		seats.initialize(base.transform);
		restraintControllers = GetComponents<RestraintController>();
		// Without the marker, lengthAxis stays 0, the back point equals the front, and reposition
		// leaves the rotation unchanged.
		Transform backAxisMarker = base.transform.Find("backAxis");
		if (backAxisMarker != null)
		{
			lengthAxis = Mathf.Abs(backAxisMarker.localPosition.z);
		}
		else
		{
			Debug.LogError("backAxis marker is missing! " + getReferenceName());
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		// Restores the saved rotation angle onto the rotation axis.
		if (carRotationAxis != null)
		{
			Vector3 localEulerAngles = carRotationAxis.localEulerAngles;
			localEulerAngles.y = currentCarRotationAngle;
			carRotationAxis.localEulerAngles = localEulerAngles;
		}
	}

	public override void Start()
	{
		base.Start();
		if (track != null && track.TrackedRide != null)
		{
			track.TrackedRide.assignSittingTypesToSeats(seats);
		}
		if (!isPreview)
		{
			Utility.attachMouseSelectionCollidersRecursive(base.transform);
		}
	}

	protected override void Reset()
	{
		base.Reset();
		// Adds a kinematic Rigidbody only when none exists, so there is one to switch to
		// non-kinematic if the car derails.
		base.gameObject.layer = 8;
		Rigidbody rigidbody = GetComponent<Rigidbody>();
		if (rigidbody == null)
		{
			rigidbody = base.gameObject.AddComponent<Rigidbody>();
			rigidbody.isKinematic = true;
		}
	}

	private void onCustomColorsChanged()
	{
		// Stores the new colors on the ride under this car's index in the train and the train's
		// number.
		track.TrackedRide.setCustomizedCarColors(train.cars.IndexOf(this), train.trainNumber, customColors.getColors());
	}

	public override void onOpenInfoWindow()
	{
		if (track.TrackedRide != null)
		{
			track.TrackedRide.onOpenInfoWindow();
		}
	}

	public float calculateForce(Train train)
	{
		// Averages the gravity force at the front axis and at the back axis, which lies lengthAxis
		// behind it on the train's lane.
		float frontForce = calculateForceAt(train, currentTrackPosition);
		float backForce = calculateForceAt(train, track.getTForDistance(currentTrackPosition, 0f - lengthAxis, train.lane));
		return (frontForce + backForce) / 2f;
	}

	private float calculateForceAt(Train train, float t)
	{
		int segmentIndex = (int)t;
		float result = 0f;
		// A position outside the segment list, or a ride with zero gravity, gives no force.
		if (segmentIndex >= track.trackSegments.Count || segmentIndex < 0 || track.TrackedRide.gravity == 0f)
		{
			return result;
		}
		TrackSegment4 trackSegment = track.trackSegments[segmentIndex];
		Vector3 tangent = track.getTangentPoint(t).normalized;
		float angle = Vector3.Angle(Vector3.down, tangent);
		// Gravity times the cosine of the angle between down and the tangent. Straight down (0°)
		// gives full gravity, level track (90°) gives 0, and straight up (180°) gives -gravity.
		return track.TrackedRide.gravity * Mathf.Cos(angle * Mathf.Deg2Rad);
	}

	public float getTrackAcceleration()
	{
		int frontIndex = (int)currentTrackPosition;
		// Uses the larger acceleration of the segments under the front and back axes. It returns 0
		// if either axis is off the track.
		int backIndex = (int)track.getTForDistance(currentTrackPosition, 0f - lengthAxis, train.lane);
		if (frontIndex >= track.trackSegments.Count || frontIndex < 0 || backIndex >= track.trackSegments.Count || backIndex < 0)
		{
			return 0f;
		}
		TrackSegment4 frontSegment = track.trackSegments[frontIndex];
		TrackSegment4 backSegment = track.trackSegments[backIndex];
		return Mathf.Max(frontSegment.getAcceleration(), backSegment.getAcceleration());
	}

	public void reposition(float position, int lane, Car previousCar)
	{
		int previousSegmentIndex = (int)currentTrackPosition;
		// World points and the normal are recomputed only when the train position changes. The
		// transform is still reapplied on every call.
		if (position != previousPosition)
		{
			previousPosition = position;
			if (previousCar != null)
			{
				// A following car is placed behind the given position along the lane. For example,
				// offsetFront 0.3 plus the previous car's offsetBack 0.4 moves it 0.7 units back.
				float distance = offsetFront + previousCar.offsetBack;
				position = track.getTForDistance(position, 0f - distance, lane);
			}
			currentTrackPosition = position;
			currentFrontWorldPosition = track.getPoint(currentTrackPosition, lane) + Vector3.up * track.TrackedRide.meshGenerator.trackOffsetY();
			backsideTrackPosition = track.getTForDistance(currentTrackPosition, 0f - lengthAxis, lane);
			currentBackWorldPosition = track.getPoint(backsideTrackPosition, lane) + Vector3.up * track.TrackedRide.meshGenerator.trackOffsetY();
			currentFrontNormal = track.getNormalPoint(currentTrackPosition).normalized;
		}
		base.transform.position = currentFrontWorldPosition;
		Vector3 direction = currentFrontWorldPosition - currentBackWorldPosition;
		// A zero direction, from coincident axis points, would give an invalid look rotation, so
		// the previous rotation is kept.
		if (direction != Vector3.zero)
		{
			base.transform.rotation = Quaternion.LookRotation(direction, -currentFrontNormal);
		}
		// Called after the transform is placed, so overrides can adjust the final pose.
		onRepositionAxis(currentTrackPosition, backsideTrackPosition);
		int currentSegmentIndex = (int)currentTrackPosition;
		// When the car crosses into a new segment, the new segment hears about the entry before
		// the old one hears about the exit. Indices past the end of the list are skipped for these
		// two calls.
		if (previousSegmentIndex != currentSegmentIndex)
		{
			if (currentSegmentIndex < track.trackSegments.Count)
			{
				track.trackSegments[currentSegmentIndex].onCarEnters(train, carNumber);
			}
			if (previousSegmentIndex < track.trackSegments.Count)
			{
				track.trackSegments[previousSegmentIndex].onCarLeaves(train, carNumber);
			}
			onReachedNewTrackSegment(track.trackSegments[currentSegmentIndex]);
		}
		// While a rotation change is pending, the angle eases across the segment with a Hermite
		// curve. For example, from 0° to 90° at progress 0.5 it reaches 45°.
		if (track.TrackedRide.canChangeCarRotation && changeCarRotationToAngle != changeCarRotationFromAngle && carRotationAxis != null)
		{
			float segmentProgress = currentTrackPosition - currentSegmentIndex;
			currentCarRotationAngle = Mathf.LerpAngle(changeCarRotationFromAngle, changeCarRotationToAngle, Mathfx.Hermite(0f, 1f, segmentProgress));
			Vector3 localEulerAngles = carRotationAxis.localEulerAngles;
			localEulerAngles.y = currentCarRotationAngle;
			carRotationAxis.localEulerAngles = localEulerAngles;
		}
	}

	protected virtual void onReachedNewTrackSegment(TrackSegment4 trackSegment)
	{
		// On entering a segment, a rotation still in progress first snaps to its target. The
		// segment may then set a new target; stations always reset it to 0.
		if (track.TrackedRide.canChangeCarRotation)
		{
			if (changeCarRotationFromAngle != changeCarRotationToAngle)
			{
				changeCarRotationFromAngle = changeCarRotationToAngle;
				currentCarRotationAngle = changeCarRotationFromAngle;
				if (carRotationAxis != null)
				{
					Vector3 localEulerAngles = carRotationAxis.localEulerAngles;
					localEulerAngles.y = currentCarRotationAngle;
					carRotationAxis.localEulerAngles = localEulerAngles;
				}
			}
			float previousTargetAngle = changeCarRotationToAngle;
			if (trackSegment.isChangeCarRotation)
			{
				changeCarRotationToAngle = trackSegment.specialValueCarRotationAngle;
			}
			if (trackSegment is Station)
			{
				changeCarRotationToAngle = 0f;
			}
			// The sound plays only when the target really changed and differs from the current
			// angle, and never in previews.
			if (changeCarRotationToAngle != previousTargetAngle && changeCarRotationToAngle != currentCarRotationAngle && !isPreview)
			{
				Fabric.EventManager.Instance.PostEvent(changeCarRotationSound.name, base.gameObject);
			}
		}
	}

	public float getFilledAmount()
	{
		// A car with no seats counts as full. Otherwise the result is occupied seats over total
		// seats, so 2 of 4 gives 0.5.
		if (seats.Count <= 0)
		{
			return 1f;
		}
		int occupiedCount = 0;
		foreach (Seat seat in seats)
		{
			if (seat.occupiedByPerson != null)
			{
				occupiedCount++;
			}
		}
		return (float)occupiedCount / seats.Count;
	}

	public void removePassengers(StationController stationController)
	{
		// Only riders that must leave at this station are released.
		foreach (Seat seat in seats)
		{
			if (seat.occupiedByPerson == null || !seat.occupiedByPerson.shouldLeaveTrackedRide(stationController))
			{
				continue;
			}
			Person person = seat.occupiedByPerson;
			// The seat is freed first. Only riders still in OnAttractionBehaviour are then sent to
			// walk to the exit from that seat.
			seat.beFreed();
			if (!(person == null) && person.currentBehaviour is OnAttractionBehaviour)
			{
				WalkToAttractionExitBehaviour behaviour = person.getBehaviour<WalkToAttractionExitBehaviour>();
				behaviour.stationController = stationController;
				behaviour.fromSeat = seat;
				person.changeBehaviour(behaviour);
			}
		}
	}

	public void onDerail()
	{
		// The car leaves its parent and serialization, and every rider is moved under the park and
		// killed.
		derailed = true;
		dontSerialize = true;
		base.transform.parent = null;
		Vector3 carVelocity = GetComponent<Rigidbody>().velocity;
		foreach (Seat seat in seats)
		{
			if (seat.occupiedByPerson != null)
			{
				seat.occupiedByPerson.transform.parent = gameController.park.transform;
				seat.occupiedByPerson.die(DeathReason.COASTER_CRASHED);
			}
		}
		VisuallyInterestingObject visuallyInterestingObject = GetComponent<VisuallyInterestingObject>();
		if (visuallyInterestingObject != null)
		{
			// Makes the wreck as interesting as possible to look at, then adds crash particles and
			// removes the car after 30 seconds.
			visuallyInterestingObject.value = 1f;
		}
		base.gameObject.AddComponent<DerailedCarParticleSpawner>();
		Invoke("despawnDerailed", 30f);
	}

	private void despawnDerailed()
	{
		Kill();
	}

	public bool restraintsOpened()
	{
		// True only if every restraint is open. A car with no restraints counts as open, and also
		// as closed in restraintsClosed.
		bool result = true;
		RestraintController[] array = restraintControllers;
		foreach (RestraintController restraintController in array)
		{
			if (!restraintController.isOpen())
			{
				result = false;
			}
		}
		return result;
	}

	public bool restraintsClosed()
	{
		bool result = true;
		RestraintController[] array = restraintControllers;
		foreach (RestraintController restraintController in array)
		{
			if (!restraintController.isClosed())
			{
				result = false;
			}
		}
		return result;
	}

	public bool restraintsOpeningOrClosing()
	{
		// True as soon as any restraint is still moving.
		RestraintController[] array = restraintControllers;
		foreach (RestraintController restraintController in array)
		{
			if (restraintController.isOpeningOrClosing())
			{
				return true;
			}
		}
		return false;
	}

	public void setRestraintsClosed()
	{
		RestraintController[] array = restraintControllers;
		foreach (RestraintController restraintController in array)
		{
			restraintController.setToClosedPosition();
		}
	}

	public void setRestraintsOpened()
	{
		RestraintController[] array = restraintControllers;
		foreach (RestraintController restraintController in array)
		{
			restraintController.setToOpenedPosition();
		}
	}

	/// <summary>
	/// The base car is always ready; subclasses can add conditions such as the bobsled's swing.
	/// </summary>
	public virtual bool isReadyForLettingGuestsInAndOut()
	{
		return true;
	}

	public void onAddToTrain(Train train, int carNumber)
	{
		this.train = train;
		this.carNumber = carNumber;
	}

	public void onResetTrain()
	{
	}

	protected virtual void onRepositionAxis(float frontAxisPosition, float backAxisPosition)
	{
		// Axis, wheel and upright adjustments are skipped while the car is not visible.
		if (!meshRenderer.isVisible)
		{
			return;
		}
		if (frontAxis != null)
		{
			Vector3 normalPoint = track.getNormalPoint(frontAxisPosition);
			Vector3 tangentPoint = track.getTangentPoint(frontAxisPosition);
			// Each axis faces along the tangent with its up along the inverted track normal.
			frontAxis.rotation = Quaternion.LookRotation(tangentPoint, -normalPoint);
		}
		if (backAxis != null)
		{
			Vector3 normalPoint2 = track.getNormalPoint(backAxisPosition);
			Vector3 tangentPoint2 = track.getTangentPoint(backAxisPosition);
			backAxis.rotation = Quaternion.LookRotation(tangentPoint2, -normalPoint2);
		}
		DrivingAxisConfiguration[] array = drivingAxes;
		foreach (DrivingAxisConfiguration drivingAxisConfiguration in array)
		{
			if (drivingAxisConfiguration.wheelRadius != 0f)
			{
				// Wheel spin is speed/3 divided by wheel radius times dt, in degrees. For example,
				// speed 3, radius 0.5 and dt 0.02 give 0.04 rad ≈ 2.3° per frame. Zero-radius
				// entries are skipped to avoid dividing by zero.
				drivingAxisConfiguration.axis.Rotate(drivingAxisConfiguration.rotatesAround * train.velocity / 3f / drivingAxisConfiguration.wheelRadius * Time.deltaTime * Mathf.Rad2Deg, Space.World);
			}
		}
		if (keepUpright && carRotationAxis != null)
		{
			// Zeroing world pitch and roll keeps the rotation axis level while yaw still follows
			// the track.
			Vector3 eulerAngles = carRotationAxis.eulerAngles;
			eulerAngles.x = 0f;
			eulerAngles.z = 0f;
			carRotationAxis.eulerAngles = eulerAngles;
		}
	}

	private void OnDrawGizmosSelected()
	{
		Utility.drawSeatsGizmo(base.transform);
		List<Transform> seatTransforms = new List<Transform>();
		Utility.recursiveFindTransformsStartingWith("Seat", base.transform, seatTransforms);
		Gizmos.color = Color.red;
		foreach (Transform item in seatTransforms)
		{
			// Marks each seat's waypoint seatWaypointOffset in front of the seat and 0.2 below it.
			Vector3 position = item.position + item.forward * seatWaypointOffset - Vector3.up * 0.2f;
			Gizmos.DrawSphere(position, 0.01f);
		}
	}
}
