/*
 * Moves a train of cars along a Track4 and runs its ride cycle. Each FixedUpdate averages the
 * cars' track forces, adds powered acceleration, and yields to a train ahead. It then drives a
 * small state machine (DRIVING, ENTERING_STATION, WAITING_FOR_PASSENGERS, LEAVING_STATION),
 * applies resistance, segment overrides and braking, and advances the fractional track position.
 * While a statsTracker is set, each step also records G-forces, drops, airtime and speed.
 * currentTrackPosition and currentBacksideTrackPosition are read by other trains for collision
 * checks, and repositionCars must run after the front moves so the back stays current.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Stepped in FixedUpdate. Car transforms follow the front position through repositionCars, and
/// station controllers trigger leaveStation.
/// </summary>
public class Train : SerializedMonoBehaviour {
	public delegate void OnDerailedHandler();
	/// <summary>
	/// Raised by onDerail after the train has been removed from its track.
	/// </summary>
	public event OnDerailedHandler OnDerailed;
	public delegate void OnReachedStationHandler(Station station);
	/// <summary>
	/// Raised only at the end of onReachedStation, and only when the station has a controller.
	/// </summary>
	public event OnReachedStationHandler OnReachedStation;

	/// <summary>
	/// Name of the runloop sound parameter. FixedUpdate sets it to the absolute velocity scaled by
	/// 3.6, and leaveStation resets it to 0.
	/// </summary>
	public const string fabricVelocityParameter = "Velocity";
	
	[NonSerialized]
	[Serialized]
	public Track4 track;
	[NonSerialized]
	public int trainNumber = 0;
	[NonSerialized]
	public List<Car> cars = new List<Car>();
	/// <summary>
	/// Bit field indexed by SpecialFlags, read and written through hasSpecial and setSpecial.
	/// </summary>
	[Serialized]
	int specials;
	
	[NonSerialized]
	[Serialized]
	public float velocity = 0f;
	// Track position of the first car
	[NonSerialized]
	[Serialized]
	public float currentTrackPosition = 0.1f;
	/// <summary>
	/// Recomputed from passenger load in Initialize and in leaveStation.
	/// </summary>
	float rollingResistanceCoefficient = 0f;
	const float airResistanceLoss = 0.035f;
	/// <summary>
	/// Track position of the rear of the last car, written by repositionCars and read by other
	/// trains' collision checks and by isFullyInStation.
	/// </summary>
	[NonSerialized]
	public float currentBacksideTrackPosition = 0f;
	
	[NonSerialized]
	[Serialized]
	[DontSerializeIfValue(0)]
	public int lane = 0;
	[NonSerialized]
	[Serialized]
	[DontSerializeIfValue(0)]
	public int lap = 0;
	[NonSerialized]
	[Serialized]
	[DontSerializeIfValue(0)]
	public int place = 0;
	
	/// <summary>
	/// Read by addPoweredAcceleration only when the ride allows a target velocity per segment. It
	/// is reset to the ride value in Initialize and leaveStation and changed in
	/// onReachedNewTrackSegment.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(0)]
	protected float targetVelocity = 0f;
	
	/// <summary>
	/// Velocity captured when the front enters a new segment whose max speed is exceeded; it is the
	/// start value of the braking interpolation.
	/// </summary>
	float brakeEnterVelocity = 0f;
	[NonSerialized]
	
	[Serialized]
	protected State state = State.DRIVING;
	[NonSerialized]
	[Serialized]
	protected PassengerState passengerState = PassengerState.ENTERING;
	
	/// <summary>
	/// Becomes BRAKED once the train has stopped on a segment whose max speed is below 0.1, so the
	/// stop sound is posted only once per stop.
	/// </summary>
	protected BrakeState brakeState = BrakeState.ENTERING_BRAKE;

	long t = 0;
	
	/// <summary>
	/// Set by onDerail, which makes FixedUpdate call updateDerailing; cleared by setToPosition.
	/// </summary>
	bool derailed = false;
	/// <summary>
	/// Cleared by setToPosition and set at the end of each FixedUpdate, so the first step after a
	/// reposition collects no stats.
	/// </summary>
	bool warmedUp = false;
	
	/// <summary>
	/// Front segment index before the latest move; comparing against it detects entry into a new
	/// brake segment.
	/// </summary>
	int lastSegmentIndex = -1;

	public TrackedRideStats statsTracker;
	/// <summary>
	/// Remembered so the lift sound is started or stopped only when the lift state changes.
	/// </summary>
	bool isOnLift = false;

	enum SpecialFlags {
		REVERSED = 0,
	}

	/// <summary>
	/// Stored as bit 0 of specials, so it is serialized with that field.
	/// </summary>
	public bool isReversed {
		get {
			return hasSpecial(SpecialFlags.REVERSED);
		}
		set {
			setSpecial(SpecialFlags.REVERSED, value);
		}
	}
	
	/// <summary>
	/// When set, FixedUpdate still advances currentTrackPosition but moves neither the train
	/// transform nor the cars.
	/// </summary>
	public bool freezePosition { get; set; }
	
	public enum State {
		ENTERING_STATION,
		WAITING_FOR_PASSENGERS,
		LEAVING_STATION,
		DRIVING
	}
	
	public enum PassengerState {
		LEAVING,
		ENTERING
	}
	
	public enum BrakeState {
		ENTERING_BRAKE,
		BRAKED
	}
	
	/// <summary>
	/// Kills the train if it has no track or ride. Registration with the track comes before
	/// placing, because a new train is positioned by track.setTrainToStartingPosition.
	/// </summary>
	public override void Initialize() {
		if(track == null || track.TrackedRide == null) {
			Debug.LogWarning("Train ("+getDebugData()+") doesn't belong to any track/tracked ride! Killing.");
			Kill();
			return;
		}
		
		base.Initialize();
		
		transform.parent = track.transform;
		
		track.addTrain(this);
		
		// New trains build cars and take the starting position. Deserialized trains get their cars
		// later, from the after-deserialization handler in deserialize.
		if(!isDeserialized) {
			instantiateCars(getTrainLength());
			track.setTrainToStartingPosition(this);
			
			if(track.TrackedRide.canChangeTargetVelocityPerSegment)
				targetVelocity = track.TrackedRide.targetVelocity;
		} else {
			if(state != State.WAITING_FOR_PASSENGERS)
				restraintsClosed();
		}
		
		if(state != State.WAITING_FOR_PASSENGERS && !isPreview) {
			Fabric.EventManager.Instance.PostEvent(track.TrackedRide.runloopSound.name, gameObject);
		}
		
		// Re-applies the current state so setRunningSound matches it after load.
		changeState(state);
		
		calculateRollingResistanceCoefficient();
		
		// If current position is set here, the train will be shown at the correct position immediately instead of at the station until this
		// is deserialized and the time has passed where too much speed has been subtracted (resulting in the train being forced back to the station)
		setToPosition(currentTrackPosition);
	}
	
	/// <summary>
	/// Passes the same array to every car that has customColors; a null array does nothing.
	/// </summary>
	public void applyCustomColors(Color[] colors) {
		if(colors == null)
			return;
		
		for(int i = 0; i < cars.Count; i++) {
			var car = cars[i];
			if(car.customColors != null)
				car.customColors.setColors(colors);
		}
	}
	
	/// <summary>
	/// Each car gets its own clone of the ride's color set for its index and this trainNumber.
	/// </summary>
	public void applyCustomColors() {
		for(int i = 0; i < cars.Count; i++) {
			var car = cars[i];
			if(car.customColors != null)
				car.customColors.setColors((Color[])track.TrackedRide.getCustomizedCarColors(i, trainNumber).Clone());
		}
	}
	
	/// <summary>
	/// The index passed to onAddToTrain is the count before adding, so the first car gets 0.
	/// </summary>
	private void addCar(Car car) {
		car.track = track;
		car.transform.parent = transform;
		car.transform.localRotation = Quaternion.identity;
		car.onAddToTrain(this, cars.Count);
		cars.Add(car);
	}
	
	/// <summary>
	/// Detaches from the track before killing every car.
	/// </summary>
	protected override void onKill() {
		base.onKill();
		
		if(track != null)
			track.removeTrain(this);

		for(int i = 0; i < cars.Count; i++)
			cars[i].Kill();
	}
	
	/// <summary>
	/// Example: REVERSED is 0, so the mask is 1 &lt;&lt; 0 = 1.
	/// </summary>
	private bool hasSpecial(SpecialFlags specialFlag) {
		return (specials & (1 << (int)specialFlag)) > 0;
	}
	
	private void setSpecial(SpecialFlags specialFlag, bool value) {
		if(value) {
			specials |= (1 << (int)specialFlag);
		} else {
			specials &= ~(1 << (int)specialFlag);
		}
	}
	
	/// <summary>
	/// Cars are saved only as an id array; deserialize reads them back as a list of strings.
	/// </summary>
	public override void serialize(SerializationContext context, Dictionary<string, object> values) {
		base.serialize(context, values);
		
		values.Add("cars", cars.Select(car => car.getId()).ToArray());
	}
	
	/// <summary>
	/// Car references are resolved in an after-deserialization handler so the cars exist by then.
	/// Ids that resolve to null are skipped, and repositioning errors are logged instead of thrown.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
		base.deserialize(context, values);

		Deserializer.Instance.addAfterDeserializationHandler( delegate {
			List<object> refCars = (List<object>)values["cars"];
			
			foreach(string refCar in refCars) {
				Car car = Deserializer.Instance.resolveReference<Car>(refCar);
				if(car != null)
					addCar(car);
			}
			
			try {
				repositionCars();
			} catch(Exception e) {
				Debug.LogError("Problem repositioning train after deserialization ("+getDebugData()+"): "+e);
			}
		});
	}
	
	// This is done in FixedUpdate because then it's easier to calculate distances on the track, for example.
	// Update is used to actually move things towards those positions.
	public virtual void FixedUpdate() {
		// Cleared while waiting for passengers so the stats block is skipped for that step.
		bool applyMatrices = true;
		
		if(derailed)
			updateDerailing();
		
		float totalAcceleration = 0;
		
		float maximumAccelerationFound = 0;
		
		for(int i = 0; i < cars.Count; i++) {
			Car car = cars[i];
			totalAcceleration += car.calculateForce(this);
			
			// Largest track acceleration over all cars, never below 0.
			maximumAccelerationFound = Mathf.Max(maximumAccelerationFound, car.getTrackAcceleration());
		}

		float avgAcceleration = totalAcceleration / cars.Count;
		
		// A self-powered ride below accelerationVelocity uses that value outright. Otherwise it
		// gains or loses accelerationVelocity toward its target.
		if(track.TrackedRide.isPowered) {
			float accel = track.TrackedRide.accelerationVelocity;
			
			if(track.TrackedRide.isSelfPowered && velocity < accel) {
				avgAcceleration = accel;
			} else {
				avgAcceleration += addPoweredAcceleration();
			}
		}
		
		// A segment acceleration above the current speed replaces the average. Example: velocity 3
		// and car track acceleration 5 give avgAcceleration 5.
		if(maximumAccelerationFound > 0 && velocity < maximumAccelerationFound) {
			avgAcceleration = maximumAccelerationFound;
		}
		
		int frontCurrTrackSegmentIndex = (int)currentTrackPosition;

		// Snaps the front just behind the other train's rear and shares one velocity. Example:
		// speeds 10 and 6 both become 8; a stopped train ahead stops this one too.
		if(track.trains.Count > 1) {
			var collidingTrain = getCollidingTrainFrontCheckOnly(lane);
			if(collidingTrain != null) {
				currentTrackPosition = (float)track.getTForDistance(collidingTrain.currentBacksideTrackPosition, -cars[0].offsetFront, lane);

				if(collidingTrain.velocity == 0) {
					velocity = 0;
					avgAcceleration = 0;
				} else {
					velocity = (velocity + collidingTrain.velocity) / 2f;
				}
				
				collidingTrain.velocity = velocity;
			}
		}

		// A front beyond the last segment counts as a derailment.
		if(frontCurrTrackSegmentIndex >= track.trackSegments.Count) {
			onDerail();
			return;
		}
		
		TrackSegment4 frontCurrTrackSegment = track.trackSegments[frontCurrTrackSegmentIndex];
		TrackSegment4 lastFrontTrackSegment = frontCurrTrackSegment;
		
		bool newIsOnLift = frontCurrTrackSegment.isLifthill;
		if(newIsOnLift != isOnLift) {
			isOnLift = newIsOnLift;
			if(!isPreview) {
				if(isOnLift) {
					Fabric.EventManager.Instance.PostEvent(track.TrackedRide.liftSound.name, Fabric.EventAction.PlaySound, gameObject);
				} else {
					Fabric.EventManager.Instance.PostEvent(track.TrackedRide.liftSound.name, Fabric.EventAction.StopSound, gameObject);
				}
			}
		}
		
		// Arriving at a station sets passengerState to LEAVING so guests get out once stopped. In
		// a race the lap count rises, and reaching laps finishes the race.
		if(state == State.DRIVING && frontCurrTrackSegment is Station) {
			changeState(State.ENTERING_STATION);
			passengerState = PassengerState.LEAVING;

			if(track.TrackedRide.isRace) {
				lap++;
				if(lap >= track.TrackedRide.laps) {
					Station station = frontCurrTrackSegment as Station;
					onFinishedRace(station);
				}
			}
		}
		
		// Leaving the station segments returns the train to DRIVING.
		if(state == State.ENTERING_STATION || state == State.LEAVING_STATION) {
			if(!(frontCurrTrackSegment is Station))
				changeState(State.DRIVING);
		}
		
		// In a race, stopping waits until some train has finished. The look-ahead adds this step's
		// distance to the stop offset; if that point falls outside a station segment, the station
		// is reached and the front is placed the offset before the end of its segment. The modulo
		// wraps the index past the last segment.
		if(state == State.ENTERING_STATION) {
			if(!track.TrackedRide.isRace || track.TrackedRide.finishedRacers > 0) {
				// If we are too close to the station, quickly retard the speed.
				// This probably doesn't happen all that often outside of the testing process and is not all that noticeable.
				// Don't want this to delay the reaching of the station of course, hence only when we're already close.
				if(Mathf.Abs(velocity) > Mathf.Abs(frontCurrTrackSegment.getAcceleration())) {
					velocity *= 0.95f;
				}
				
				float stationStopPositionOffset = 0.05f + track.TrackedRide.stationStopPositionOffset;
				float distance = velocity * (1f / 3f) * Time.deltaTime;
				float newTrackPosition = track.getTForDistance(currentTrackPosition, distance + stationStopPositionOffset, lane);
				int stationTrackSegmentPosition = (int)newTrackPosition % track.trackSegments.Count; 

				if(!(track.trackSegments[stationTrackSegmentPosition] is Station) ) {
					Station station = frontCurrTrackSegment as Station;
					onReachedStation(station);
					
					currentTrackPosition = (float)track.getTForDistance(frontCurrTrackSegmentIndex + 1, -stationStopPositionOffset, lane);
				}
			}
		}
		
		// Unloading needs a stopped train inside a single station with an exit, and all restraints
		// open.
		if(isReadyForLettingGuestsInAndOut()) {
			if(passengerState == PassengerState.LEAVING && velocity <= 0 && isFullyInStation()) {
				Station station = frontCurrTrackSegment as Station;
				if(station.stationController.getExit() != null && restraintsOpened()) {
					letGuestsOut(station.stationController);
				}
			}
			
			// Any car moving its restraints holds the train still.
			if(restraintsOpeningOrClosing()) {
				velocity = 0f;
				avgAcceleration = 0f;
			}
		}
		
		velocity += avgAcceleration * Time.deltaTime;
		
		// Remove some rolling resistance
		velocity -= velocity * rollingResistanceCoefficient * Time.deltaTime;
		
		// Remove some air resistance (air resistance loss is 3.5% of the total speed at 100km/h)
		float airResistance = (velocity * velocity * airResistanceLoss) / 771.60504f;
		// When velocity squared equals 771.60504 (velocity about 27.78, which is 100 after the 3.6
		// scaling), airResistance equals airResistanceLoss.
		velocity -= velocity * airResistance * Time.deltaTime;

		// avgAcceleration is recomputed from the forced speed so the near-zero snap below sees the
		// real change.
		if(frontCurrTrackSegment.overrideSpeed(this, frontCurrTrackSegmentIndex)) {
			float overrideSpeed = frontCurrTrackSegment.getOverrideSpeed(this, frontCurrTrackSegmentIndex);
			avgAcceleration = (overrideSpeed - velocity) / Time.deltaTime;
			
			velocity = overrideSpeed;
		}

		// Hook for subclasses; it does nothing here.
		applyBrakes();

		if(frontCurrTrackSegment.track.TrackedRide.isSpeedLimited) {
			velocity = Mathf.Clamp(velocity, -frontCurrTrackSegment.track.TrackedRide.maximumVelocity, frontCurrTrackSegment.track.TrackedRide.maximumVelocity);
		}

		// Speed is interpolated across the segment from brakeEnterVelocity toward maxSpeed.
		// Example: relative position 0.25, braked position 1, maxSpeed 2, entry 10 gives 0.25*2 +
		// 0.75*10 = 8; at relative position 1 it gives 2.
		float maxSpeed = frontCurrTrackSegment.getMaxSpeed(this, frontCurrTrackSegmentIndex);
		if(velocity > maxSpeed && maxSpeed < System.Single.PositiveInfinity) {
			if(frontCurrTrackSegmentIndex != lastSegmentIndex) {
				brakeEnterVelocity = velocity;
				brakeState = BrakeState.ENTERING_BRAKE;
			}
			
			float relativeTrackPos = currentTrackPosition - frontCurrTrackSegmentIndex;
			float brakedPosition = frontCurrTrackSegment.getBrakedPositionT(this);
			
			velocity = relativeTrackPos * maxSpeed + (brakedPosition - relativeTrackPos) * brakeEnterVelocity;
			
			// On a stopping brake, the first stopped step plays the stop sound; later steps hold
			// velocity at maxSpeed.
			if(Mathf.Abs(velocity) < 0.1f && maxSpeed < 0.1f) {
				if(brakeState != BrakeState.BRAKED) {
					if(!isPreview) {
						Fabric.EventManager.Instance.PostEvent(track.TrackedRide.stopSound.name, gameObject);
					}
					brakeState = BrakeState.BRAKED;
				} else {
					velocity = maxSpeed;
					avgAcceleration = 0f;
				}
			}
		}
		
		if(state == State.WAITING_FOR_PASSENGERS) {
			velocity = 0f;
			
			applyMatrices = false;
		}
		
		// Tiny speeds with almost no acceleration snap to 0 so the train comes to rest.
		if(Mathf.Abs(avgAcceleration) < 0.001f && Mathf.Abs(velocity) < 0.1f)
			velocity = 0;

		if(!isPreview) {
			Fabric.EventManager.Instance.SetParameter(track.TrackedRide.runloopSound.name, fabricVelocityParameter, Mathf.Abs(velocity) * 3.6f, gameObject);
		}

		// Track distance covered this step is velocity times deltaTime, scaled by one third.
		float distanceTravelled = velocity * (1f / 3f) * Time.deltaTime;
		Vector3 previousPosition = transform.position;
		
		if(distanceTravelled != 0) {
			// Get interpolation value between current position and next position for this frame's position.
			// By getting it this way, wider trains will not stretch, motion should be smooth and constant on all lanes.
			// * getTForDistance fetches positions on Bezier curves using a special method to make sure that they are at the absolute distance we want them to be
			//   meaning that the length of the train will always be equal everywhere in any track configuration.
			float newTrackPosition = (float)track.getTForDistance(currentTrackPosition, distanceTravelled, lane);

			// Moving forward, the segment just left must connect to the next one; moving backward,
			// the newly entered one must. An out-of-range index returns before the position is
			// stored, so the train stays put.
			lastSegmentIndex = frontCurrTrackSegmentIndex;
			frontCurrTrackSegmentIndex = (int)newTrackPosition;
			if(lastSegmentIndex != frontCurrTrackSegmentIndex ) {
				if(frontCurrTrackSegmentIndex < 0 || frontCurrTrackSegmentIndex >= track.trackSegments.Count)
					return;
				
				frontCurrTrackSegment = track.trackSegments[frontCurrTrackSegmentIndex];

				if(velocity > 0) {
					if(!lastFrontTrackSegment.isConnectedToNextSegment) {
						onDerail();
						return;
					}
				} else {
					if(!frontCurrTrackSegment.isConnectedToNextSegment) {
						onDerail();
						return;
					}
				}
				onReachedNewTrackSegment(lastFrontTrackSegment, frontCurrTrackSegment);
			}
		
			currentTrackPosition = newTrackPosition;
	
			if(!freezePosition) {
				Vector3 newPosition = track.getPoint(currentTrackPosition);
				transform.position = newPosition;
			}
		}

		// acceleration holds world-space velocity, displacement over deltaTime times 3;
		// centrifugalForce is its change since the previous measurement.
		if(applyMatrices && statsTracker != null && warmedUp && Time.timeScale > 0) {
			float deltaTime = Time.deltaTime;

			Vector3 acceleration = (this.transform.position - previousPosition) / deltaTime * 3f;
			Vector3 tangent = track.getTangentPoint(currentTrackPosition);
			Vector3 normal = track.getNormalPoint(currentTrackPosition);
			
			Vector3 centrifugalForce = (acceleration - statsTracker.previousVelocityVector) / deltaTime;
			Vector3 combinedForce = centrifugalForce;
			combinedForce /= 3f;
			// Adding gravity upward gives vertG 1 at rest on upright track, where the normal
			// points down: dot((0,9.8,0), up)/9.8 = 1.
			combinedForce.y += 9.8f;

			// Lateral axis, perpendicular to both normal and tangent.
			Vector3 combinedForceRelative = Vector3.Cross(normal, tangent);

			float vertG = Vector3.Dot(combinedForce, -normal) / 9.8f;
			float latG = Vector3.Dot(combinedForce, combinedForceRelative) / 9.8f;
			float longG = Vector3.Dot(combinedForce, tangent) / 9.8f;
			
			if(frontCurrTrackSegment is Station) {
				longG = 0f;
			}

			// Inversions, drops and head choppers are counted on the transition into the
			// condition, not on every step.
			bool isInvertedNow = normal.y > 0;
			if(isInvertedNow && !statsTracker.isInverted)
				statsTracker.inversions++;
			statsTracker.isInverted = isInvertedNow;

			bool isDroppingNow = tangent.y < -0.001f;
			if(isDroppingNow && !statsTracker.isDropping) {
				statsTracker.currentDropStartT = currentTrackPosition;
				statsTracker.currentDropStartHeight = transform.localPosition.y;
			}

			// The drop ends when the tangent stops pointing down. Its height difference, scaled by
			// 3, is added to the totals and replaces biggestDrop if larger.
			if(!isDroppingNow && statsTracker.isDropping) {
				float heightDifference = (statsTracker.currentDropStartHeight - transform.localPosition.y) * 3f;
				if(heightDifference > statsTracker.biggestDrop) {
					statsTracker.biggestDrop = heightDifference;
					statsTracker.biggestDropStartT = statsTracker.currentDropStartT;
				}

				statsTracker.totalDropHeight += heightDifference;
				statsTracker.drops++;
			}
			statsTracker.isDropping = isDroppingNow;

			bool isInHeadChopperNow = frontCurrTrackSegment.isHeadChopper;
			if(isInHeadChopperNow && !statsTracker.isInHeadChopper)
				statsTracker.headChoppers++;
			statsTracker.isInHeadChopper = isInHeadChopperNow;

			// Airtime band: vertG and longG both between -1 and 0.5. On the first step in the
			// band, startTime is now, so nothing is added until the next step.
			if(vertG < 0.5f && vertG > -1f && longG < 0.5f && longG > -1f) { // Stop thinking weightlessness is zero...
				float startTime = statsTracker.previousMeasurementTime;
				if(!statsTracker.isZeroG)
					startTime = Time.time;
				
				statsTracker.isZeroG = true;
				float timePassed = Time.time - startTime;
				statsTracker.airTime += timePassed;
				statsTracker.currentSegmentAirtime += timePassed;
			} else {
				statsTracker.isZeroG = false;
			}

			if(vertG < statsTracker.minVertG)
				statsTracker.minVertG = vertG;
			if(vertG > statsTracker.maxVertG)
				statsTracker.maxVertG = vertG;

			// Keeps the signed vertG with the largest magnitude for the current segment.
			if(Mathf.Abs(vertG) > Mathf.Abs(statsTracker.currentSegmentMaxG)) {
				statsTracker.currentSegmentMaxG = vertG;
			}
			
			if(Mathf.Abs(velocity) > statsTracker.currentSegmentMaxVelocity) {
				statsTracker.currentSegmentMaxVelocity = Mathf.Abs(velocity);
			}
			
			// On a segment change, per-segment stats and the segment's data points are cleared
			// before this step's point is added to them.
			if(frontCurrTrackSegmentIndex != statsTracker.currentTrackSegmentIndex) {
				statsTracker.currentSegmentMaxG = 0f;
				statsTracker.currentSegmentAirtime = 0f;
				statsTracker.currentSegmentMaxVelocity = 0f;
				
				frontCurrTrackSegment.statsDataPoints.Clear();
			} else {
				frontCurrTrackSegment.airtime = statsTracker.currentSegmentAirtime;
				
				if(statsTracker.currentSegmentAirtime > statsTracker.maxSegmentAirtime) {
					statsTracker.maxSegmentAirtime = statsTracker.currentSegmentAirtime;
				}
			}
			
			// A direction change is counted when |latG| exceeds 0.1 and its sign differs from the
			// last stored direction.
			if(Mathf.Abs(latG) > 0.1f && Mathf.Sign(latG) != Mathf.Sign(statsTracker.previousDirectionLatG)) {
				statsTracker.previousDirectionLatG = latG;
				statsTracker.directionChanges++;
				statsTracker.previousDirectionChangeTime = Time.time;
			}

			if(Mathf.Abs(latG) > 0.1f) {
				statsTracker.isInNauseatingDirectionChange = true;
				statsTracker.latGTime += deltaTime;
			} else {
				statsTracker.isInNauseatingDirectionChange = false;
			}
			
			if(Mathf.Abs(latG) > 0.01f) {
				statsTracker.latGMeasurementsSum += Mathf.Abs(latG);
				statsTracker.latGMeasurementsCount++;
			}
			
			if(latG < statsTracker.minLatG)
				statsTracker.minLatG = latG;
			if(latG > statsTracker.maxLatG)
				statsTracker.maxLatG = latG;
			
			if(longG < statsTracker.minLongG)
				statsTracker.minLongG = longG;
			if(longG > statsTracker.maxLongG)
				statsTracker.maxLongG = longG;
			
			if(Mathf.Abs(velocity) > statsTracker.maxVelocity) {
				statsTracker.maxVelocity = Mathf.Abs(velocity);
				statsTracker.maxVelocityT = currentTrackPosition;
			}
			
			// Sums the magnitude of the world velocity vector, paired with measurementsCount for
			// an average.
			statsTracker.velocitySum += acceleration.magnitude;
			statsTracker.measurementsCount++;
			
			statsTracker.currentTrackSegmentIndex = frontCurrTrackSegmentIndex;
			statsTracker.previousMeasurementTime = Time.time;
			statsTracker.previousVelocityVector = acceleration;
			
			// Each step's sample goes into both the ride's and the front segment's data point
			// lists.
			TrackedRide.DataPoint data = new TrackedRide.DataPoint();
			data.time = Time.time - track.TrackedRide.startedRunningAtTime;
			data.t = currentTrackPosition;
			data.velocity = velocity;
			data.vertG = vertG;
			data.latG = latG;
			data.longG = longG;
			data.sumAirtime = statsTracker.airTime;
			data.hasAirtime = statsTracker.isZeroG;
			data.isNauseating = statsTracker.isInNauseatingDirectionChange;
			
			track.TrackedRide.statsDataPoints.Add(data);
			frontCurrTrackSegment.statsDataPoints.Add(data);
		}
		
		warmedUp = true;
		
		if(!freezePosition)
			repositionCars();

		if(statsTracker != null) {
			// Advances the data point timestamp at most once per 0.2 seconds.
			if(Time.time - statsTracker.previousDataPointMeasurementTime > 0.2f) {
				statsTracker.previousDataPointMeasurementTime = Time.time;
			}
		}
	}
	
	/// <summary>
	/// Mean filled amount over all cars.
	/// </summary>
	private float getFillAmountPercentage() {
		float totalAmount = 0f;
		
		for(int i = 0; i < cars.Count; i++)
			totalAmount += cars[i].getFilledAmount();
		
		return totalAmount / cars.Count;
	}
	
	/// <summary>
	/// Chains cars front to back: each car starts where the previous car's back ended. The train's
	/// rear is the last car's back moved further back by offsetBack.
	/// </summary>
	public virtual void repositionCars() {
		Car lastCar = null;
		
		float nextPos = currentTrackPosition;
		for(int i = 0; i < cars.Count; i++) {
			Car car = cars[i];
			
			car.reposition(nextPos, lane, lastCar);
			
			nextPos = (float)car.backsideTrackPosition;
			lastCar = car;
		}
		
		if(cars.Count > 0) {
			Car backsideCar = cars[cars.Count - 1];
			currentBacksideTrackPosition = (float)track.getTForDistance(backsideCar.backsideTrackPosition, -backsideCar.offsetBack, lane);
		}
	}
	
	/// <summary>
	/// Needs WAITING_FOR_PASSENGERS or ENTERING_STATION, no forward speed, every car ready, and
	/// both ends in one station.
	/// </summary>
	public virtual bool isReadyForLettingGuestsInAndOut() {
		if((state != State.WAITING_FOR_PASSENGERS && state != State.ENTERING_STATION) || velocity > 0)
			return false;
		
		for(int i = 0; i < cars.Count; i++)
			if(!cars[i].isReadyForLettingGuestsInAndOut())
				return false;
		
		return isFullyInStation();
	}
	
	/// <summary>
	/// Front and rear must both be on Station segments under the same station controller.
	/// </summary>
	public bool isFullyInStation() {
		// If there is only 1 car we don't need to check if it's fully in the station because if the train can fit in the station, it's fullt in the station
		if(cars.Count <= 1)
			return true;
		
		// Check front
		int frontCurrTrackSegmentIndex = (int)currentTrackPosition;
		TrackSegment4 frontCurrTrackSegment = null;
		if(frontCurrTrackSegmentIndex < 0 || frontCurrTrackSegmentIndex >= track.trackSegments.Count)
			return false;
		
		frontCurrTrackSegment = track.trackSegments[frontCurrTrackSegmentIndex];
		
		// Check back
		int backCurrTrackSegmentIndex = (int)currentBacksideTrackPosition;
		TrackSegment4 backCurrTrackSegment = null;
		if(backCurrTrackSegmentIndex < 0 || backCurrTrackSegmentIndex >= track.trackSegments.Count)
			return false;
		backCurrTrackSegment = track.trackSegments[backCurrTrackSegmentIndex];
		
		if(!(frontCurrTrackSegment is Station) || !(backCurrTrackSegment is Station))
			return false;
		
		return (frontCurrTrackSegment as Station).stationController == (backCurrTrackSegment as Station).stationController;
	}
	
	/// <summary>
	/// In a race, first place and the place equal to trains.Count - 1 get a thought. Guests leave
	/// only if there is an exit. The train switches to ENTERING and the method returns true in
	/// every case.
	/// </summary>
	public virtual bool letGuestsOut(StationController stationController) {
		if(track.TrackedRide.isRace) {
			if(place == 1) {
				foreach(Guest guest in GetComponentsInChildren<Guest>())
					guest.think(new Thought(I18N.GetString("First place!"), Thought.Emotion.HAPPY));
			} else if(place == track.trains.Count - 1) {
				foreach(Guest guest in GetComponentsInChildren<Guest>())
					guest.think(new Thought(I18N.GetString("Aww, last place..."), Thought.Emotion.SAD));
			}
		}
		
		if(stationController.getExit() != null) {
			stationController.getExit().attractionGate.open();
			
			for(int i = 0; i < cars.Count; i++) {
				cars[i].removePassengers(stationController);
			}
		}
		
		passengerState = PassengerState.ENTERING;
		
		return true;
	}
	
	public virtual bool needsToWaitForMoreGuests() {
		return getFillAmountPercentage() < track.TrackedRide.getFillAmountWaitPercentage();
	}
	
	/// <summary>
	/// Every car is queried, even after one reports open restraints.
	/// </summary>
	public virtual bool restraintsClosed() {
		bool allClosed = true;
		
		for(int i = 0; i < cars.Count; i++) {
			if(!cars[i].restraintsClosed()) {
				allClosed = false;
			}
		}
		
		return allClosed;
	}
	
	/// <summary>
	/// Every car is queried, even after one reports closed restraints.
	/// </summary>
	public virtual bool restraintsOpened() {
		bool allOpen = true;
		
		for(int i = 0; i < cars.Count; i++) {
			if(!cars[i].restraintsOpened()) {
				allOpen = false;
			}
		}
		
		return allOpen;
	}
	
	/// <summary>
	/// True as soon as any car is still moving its restraints.
	/// </summary>
	public virtual bool restraintsOpeningOrClosing() {
		for(int i = 0; i < cars.Count; i++) {
			if(cars[i].restraintsOpeningOrClosing()) {
				return true;
			}
		}
		
		return false;
	}
	
	protected virtual void changeState(State newState) {
		state = newState;
		
		setRunningSound();
	}
	
	/// <summary>
	/// Called when one of the front cars moves to a new track section.
	/// </summary>
	/// <param name="oldSegment">The segment in which the car used to reside in</param>
	/// <param name="newSegment">The segment in which the car now resides</param>
	protected virtual void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment) {
		// Only segments flagged to change target velocity affect the train, and only on rides that
		// allow it.
		if(track.TrackedRide.canChangeTargetVelocityPerSegment && newSegment.isChangeTrainTargetVelocity)
			targetVelocity = newSegment.specialValueTrainTargetVelocity;
	}

	/// <summary>
	/// Only WAITING_FOR_PASSENGERS and LEAVING_STATION post sounds; other states leave sound
	/// unchanged.
	/// </summary>
	protected virtual void setRunningSound() {
		if(isPreview)
			return;
		
		switch(state) { // Not sure if the braking sound is really necessary as the train's speed changes towards the stations anyway, and the braking sound only makes it seem like it's releasing the brakes at the station.
		case State.WAITING_FOR_PASSENGERS:
			Fabric.EventManager.Instance.PostEvent(track.TrackedRide.runloopSound.name, Fabric.EventAction.StopSound, gameObject);
			Fabric.EventManager.Instance.PostEvent(track.TrackedRide.stopSound.name, gameObject);
			break;
		case State.LEAVING_STATION:
			Fabric.EventManager.Instance.PostEvent(track.TrackedRide.runloopSound.name, gameObject);
			break;
		}
	}
	
	// lane std is 0
	private Train getCollidingTrainFrontCheckOnly(int lane = 0) {
		// A race checks every train on the track; otherwise only the next train from getNextTrain
		// is checked.
		if(track.TrackedRide.isRace) {
			for(int i = 0; i < track.trains.Count; i++) {
				if(collidesWithFrontCheckOnly(track.trains[i], lane)) {
					return track.trains[i];
				}
			}	
		} else {
			Train nextTrain = track.getNextTrain(trainNumber);
			if(collidesWithFrontCheckOnly(nextTrain, lane)) {
				return nextTrain;
			}
		}
		
		return null;
	}
	

	/// <summary>
	/// Tests only this train's front point, advanced by offsetFront, against the other train's
	/// span.
	/// </summary>
	private bool collidesWithFrontCheckOnly(Train otherTrain, int lane) {
		if(otherTrain == this || otherTrain.lane != lane)
			return false;

		if(cars.Count <= 0)
			return false;

		// back, front
		float otherTrainT = otherTrain.currentTrackPosition;
		float otherTrainBackT = otherTrain.currentBacksideTrackPosition;
		// Example: with 20 segments, a front at 1.5 and back at 18.7 gives a front of 21.5, so the
		// span is continuous.
		if(otherTrainT < otherTrainBackT) { // Other train is on the boundary between track position 0 and (track length-1)
			otherTrainT += track.trackSegments.Count; // Do this so that the collisions below are correct..
		}
		
		float frontT = (float)track.getTForDistance(currentTrackPosition, cars[0].offsetFront, lane);
		
		return frontT <= otherTrainT && frontT >= otherTrainBackT;
	}

	// lane std is 0
	protected Train getCollidingTrain(int lane = 0, float safetyDistance = 0f) {
		if(track.TrackedRide.isRace) {
			for(int i = 0; i < track.trains.Count; i++) {
				if(collidesWith(track.trains[i], lane, safetyDistance)) {
					return track.trains[i];
				}
			}	
		} else {
			Train nextTrain = track.getNextTrain(trainNumber);
			if(collidesWith(nextTrain, lane, safetyDistance)) {
				return nextTrain;
			}
		}
		
		return null;
	}
	
	private bool collidesWith(Train otherTrain, int lane, float safetyDistance = 0f) {
		if(otherTrain == this || otherTrain.lane != lane)
			return false;
		
		if(cars.Count <= 0)
			return false;
		
		// back, front
		float otherTrainT = otherTrain.currentTrackPosition;
		float otherTrainBackT = otherTrain.currentBacksideTrackPosition;
		
		if(safetyDistance > 0) {
			otherTrainT = (float)track.getTForDistance(otherTrainT, safetyDistance, lane);
			otherTrainBackT = (float)track.getTForDistance(otherTrainBackT, -safetyDistance, lane);
		}

		float backOtherT = otherTrainT;
		float backOtherBackT = otherTrainBackT;
		
		float frontT = (float)track.getTForDistance(currentTrackPosition, cars[0].offsetFront, lane);
		float backT = currentBacksideTrackPosition;
		
		// Wrap-around is handled with two shifted spans: front plus count, and back minus count.
		// Each end of this train is tested against both.
		if(backOtherT < backOtherBackT) { // Other train(s) is on the boundary between track position 0 and (track length-1)
			backOtherT += track.trackSegments.Count; // Do this so that the collisions below are correct..
			backOtherBackT -= track.trackSegments.Count;
		}
		
		return (frontT <= backOtherT && frontT >= otherTrainBackT) ||
			(backT <= backOtherT && backT >= otherTrainBackT) ||
			(frontT <= otherTrainT && frontT >= backOtherBackT) ||
			(backT <= otherTrainT && backT >= backOtherBackT);
	}
	
	/// <summary>
	/// Place is the finishing order, starting at 1; only the winner updates ride stats.
	/// </summary>
	protected virtual void onFinishedRace(Station station) {
		track.TrackedRide.finishedRacers++;
		place = track.TrackedRide.finishedRacers;

		if(place == 1) {
			updateRideStats(station);
		}
	}

	/// <summary>
	/// A station without a controller sends the train out at once, with no WAITING state and no
	/// OnReachedStation event.
	/// </summary>
	protected virtual void onReachedStation(Station station) {
		updateRideStats(station);
		
		TrackedRideStationController stationController = station.stationController;
		if(stationController != null) {
			stationController.onTrainEnteredStation(this);
		} else {
			leaveStation(null);
			return;
		}
		
		changeState(State.WAITING_FOR_PASSENGERS);
		
		if(OnReachedStation != null)
			OnReachedStation(station);
	}

	/// <summary>
	/// Ratings are calculated only when tracking has started and this is the first station
	/// controller. Clearing statsTracker stops further measurement.
	/// </summary>
	private void updateRideStats(Station station) {
		// Update start time for the tracked ride if this is the first station and we're tracking
		if(track.TrackedRide.startedRunningAtTime > 0 && statsTracker != null && track.TrackedRide.getStationControllers().IndexOf(station.stationController) == 0) {
			statsTracker.calculateRatings(track.TrackedRide);
			statsTracker = null;
		}
	}

	/// <summary>
	/// The train leaves the track list immediately; cars leave physics control one by one in
	/// updateDerailing.
	/// </summary>
	public virtual void onDerail() {
		derailed = true;
		dontSerialize = true; // This is here so that we don't save the train while it's derailed.. won't be repositioned correctly on load, amongst other things.
		
		track.removeTrain(this);
		
		if(OnDerailed != null)
			OnDerailed();
	}
	
	// The more weight is on the train, the better tracktion it needs from the rails, so the weight just cancels out
	void calculateRollingResistanceCoefficient() {
		float totalWeight = 0f;
		
		for(int i = 0; i < cars.Count; i++)
			totalWeight += 55f + 65f * cars[i].getFilledAmount(); // Weight of empty vs full average adult
		
		rollingResistanceCoefficient = 1f / totalWeight;

		// Less rolling resistance in rain
		if(track.TrackedRide is Coaster) {
			if(GameController.Instance.park.weatherController.IsRaining) {
				rollingResistanceCoefficient -= rollingResistanceCoefficient * 0.1f;
			}
		}
	}
	
	/// <summary>
	/// Lap and place reset for the next race. Stats start only for train 0 or in races, and only at
	/// the first station controller; only train 0 starts a new tracking run.
	/// </summary>
	public virtual void leaveStation(StationController stationController) {
		lap = 0;
		place = 0;
		
		calculateRollingResistanceCoefficient();
		
		changeState(State.LEAVING_STATION);
		
		if(!isPreview) {
			Fabric.EventManager.Instance.SetParameter(track.TrackedRide.runloopSound.name, fabricVelocityParameter, 0, gameObject);
			Fabric.EventManager.Instance.PostEvent(track.TrackedRide.brakeReleaseSound.name, Fabric.EventAction.PlaySound, gameObject);
		}
		
		// Don't track if we're a buildable preview ride, not driving/running yet
		if(trainNumber == 0 || track.TrackedRide.isRace) {
			if(track.TrackedRide.getStationControllers().IndexOf(stationController) == 0) {
				statsTracker = new TrackedRideStats();
				statsTracker.startTracking(track.TrackedRide);
				
				if(trainNumber == 0)
					track.TrackedRide.startNewTrackingRun();
			}
		}
		
		if(track.TrackedRide.canChangeTargetVelocityPerSegment)
			targetVelocity = track.TrackedRide.targetVelocity;
	}

	/// <summary>
	/// Walks cars back to front. A car passing the end of an unconnected segment, or with no
	/// segment, becomes a free rigidbody carrying its track velocity and is removed from the list.
	/// </summary>
	private void updateDerailing() {
		Car lastCar = null;
		
		for(int i = cars.Count - 1; i >= 0; i--) {
			Car car = cars[i];
			if(car.derailed)
				continue;
			
			// Find the segment of this car
			int frontCurrTrackSegmentIndex = (int)car.currentTrackPosition;
			TrackSegment4 frontCurrTrackSegment = null;
			if(frontCurrTrackSegmentIndex < track.trackSegments.Count)
				frontCurrTrackSegment = track.trackSegments[frontCurrTrackSegmentIndex];
			
			// This car is about to move away from the current track. Apply physics until it reaches the end of it.
			float newPos = car.currentTrackPosition + velocity * (60f / 60f) * Time.deltaTime;
			if(frontCurrTrackSegment == null || (!frontCurrTrackSegment.isConnectedToNextSegment && newPos >= frontCurrTrackSegmentIndex + 1)) {
				Rigidbody rigidbody = car.GetComponent<Rigidbody>();
				rigidbody.isKinematic = false;
				if(frontCurrTrackSegment != null) {
					rigidbody.velocity = frontCurrTrackSegment.getTangentPoint(1) * velocity * (1f / 3f);
				}
				
				// lastCar is the car behind this one. The spring's maxDistance is their current
				// distance, so the two stay linked.
				if(lastCar != null) {
					SpringJoint spring = car.gameObject.AddComponent<SpringJoint>();
					spring.connectedBody = lastCar.GetComponent<Rigidbody>();

					spring.anchor = -car.lengthAxis * Vector3.forward;
					spring.autoConfigureConnectedAnchor = false;
					spring.connectedAnchor = Vector3.zero;

					spring.maxDistance = Vector3.Distance(car.transform.TransformPoint(spring.anchor), lastCar.transform.position);

					spring.enableCollision = true;
					spring.spring = 80;
				}

				car.onDerail();
				cars.RemoveAt(i);
			}
			
			lastCar = car;
		}
		
		// The front position follows the first remaining car; once no cars are left the train is
		// killed.
		if(cars.Count > 0) {
			currentTrackPosition = (float)cars[0].currentTrackPosition;
		} else {
			Kill();
		}
	}
	
	/// <summary>
	/// Kills and clears existing cars, then builds trainLength new ones through the ride's
	/// instantiator, passing each index and the length.
	/// </summary>
	protected virtual void instantiateCars(int trainLength) {
		for(int i = 0; i < cars.Count; i++) {
			Car car = cars[i];
			car.Kill();
		}
		
		cars.Clear ();

		CoasterCarInstantiator carInstantiator = track.TrackedRide.getCarInstantiator();

		for(int i = 0; i < trainLength; i++) {
			Car car = carInstantiator.instantiateCar(i, trainLength);
			
			addCar(car);
		}
	}
	
	protected virtual int getTrainLength() {
		return track.TrackedRide.trainLength;
	}
	
	public void setTrainLength(int length) {
		instantiateCars(length);
	}
	
	/// <summary>
	/// Adds velocity (can return negative velocity) to the speed of the train
	/// for powered rides like Euro- or Motorcoasters
	/// </summary>
	protected virtual float addPoweredAcceleration() {
		float trackTargetVelocity = track.TrackedRide.targetVelocity;
		if(track.TrackedRide.canChangeTargetVelocityPerSegment)
			trackTargetVelocity = targetVelocity;
		
		if(velocity < trackTargetVelocity) {
			return track.TrackedRide.accelerationVelocity;
		}
		return -track.TrackedRide.accelerationVelocity;
	}

	/// <summary>
	/// Returns the first free seat, searching from the front car.
	/// </summary>
	public Seat getFreeSeat() {
		for(int i = 0; i < cars.Count; i++) {
			Seat seat = cars[i].seats.getFreeSeat();
			if(seat != null)
				return seat;
		}
		return null;
	}

	protected virtual void applyBrakes() {
	}
	
	/// <summary>
	/// Resets derailing and warm-up. The back starts equal to the front until repositionCars sets
	/// it from the cars.
	/// </summary>
	public void setToPosition(float position)
	{
		derailed = false;
		warmedUp = false;
		
		currentTrackPosition = position;
		
		transform.position = track.getPoint(currentTrackPosition, lane);
		currentBacksideTrackPosition = currentTrackPosition;
		
		repositionCars();
	}
}
