/*
 * Drives a go-kart on a two-lane circuit. Each physics step it slows for bends ahead and for the
 * nearest kart ahead in its own lane. On reaching a new segment it may switch lanes, then eases
 * sideways over the following steps. Driving parameters are rolled from the rider's skill when
 * leaving a station, and a random speed cap is re-rolled every few seconds.
 */
using UnityEngine;

public class GoKartsTrain : Train {
	/// <summary>
	/// Clearance checked in the other lane before switching; also the factor skill is scaled by at
	/// full tiredness.
	/// </summary>
	private const float laneChangeSafetyDistance = 0.75f;

	private float changeVelocityCountdown=0;
	private float changeLaneCountdown=0;
	private bool changingLane=false;
	private float changeLaneProgress=0;
	private bool canChangeLane=false;

	/// <summary>
	/// Defaults hold until setDrivingSkills rolls them; maxVelocity is re-rolled by changeVelocity.
	/// </summary>
	private float lookAheadDist = 5;
	private float curveBrake = 180;
	private float acceleration = 1;
	private float keepDistance = 0.5f;
	private float maxVelocity = 1;

	public override void Initialize() {
		base.Initialize();
		// Deserialized karts get their skills rolled here; other karts get them in leaveStation.
		if (isDeserialized) {
			setDrivingSkills();
		}
		NumberPlate numberPlate = GetComponentInChildren<NumberPlate>();
		if (numberPlate!=null) {
			numberPlate.setNumber(trainNumber+1);
		}
	}

	public override void leaveStation(StationController stationController) {
		base.leaveStation(stationController);
		setDrivingSkills();
	}

	private void setDrivingSkills() {
		Person person = GetComponentInChildren<Person>();
		// A kart with no rider drives with a uniform random skill in 0..1.
		float skill = Random.value;
		if (person != null) {
			// The intensity match is scaled by tiredness, so a fully tired rider keeps 0.75 of it.
			skill = track.TrackedRide.calculateIntensityBracketMatch(person) * Mathf.Lerp(1,laneChangeSafetyDistance,person.Tiredness);
			// Two specific guest names override the skill with fixed high values.
			if (person.hasName("Sebastian","Vettel")) {
				skill = 1;
			}
			else if (person.hasName("Lewis","Hamilton")) {
				skill = 0.95f;
			}
		}
		// Lower skill widens each range toward worse driving; at skill 1 they collapse to
		// lookahead 3, curve brake 200, acceleration 1 and gap 0.5.
		lookAheadDist = Random.Range(3,3+7*(1-skill));
		curveBrake = Random.Range(200-60*(1-skill),200);
		acceleration = Random.Range(1-0.7f*(1-skill),1);
		keepDistance = Random.Range(0.5f,0.5f+0.7f*(1-skill));
		updateChangeLaneCountdown();
		changeVelocity();
	}

	public override void FixedUpdate() {
		base.FixedUpdate();

		// Heading versus the track tangent a short way ahead; that distance is velocity divided by
		// lookAheadDist, so a larger value looks less far ahead.
		var angle = Vector3.Angle(cars[0].transform.forward, track.getTangentPoint(track.getTForDistance(currentTrackPosition, (velocity/lookAheadDist), lane)));
		// E.g. a 45 degree angle with curveBrake 180 gives factor 0.75; the factor never drops
		// below 0.1.
		targetVelocity = track.TrackedRide.targetVelocity * Mathf.Max(0.1f,1 - ((angle)/curveBrake)) * maxVelocity;

		canChangeLane = angle < 10;

		Train closestTrain = null;
		float closestTrainDist = float.MaxValue;
		for (int i = 0; i < track.trains.Count; i++) {
			Train otherTrain = track.trains[i];
			if (otherTrain==this || otherTrain.lane!=lane)continue;
			float otherTrainTrackPosition = otherTrain.currentTrackPosition;
			float myTrackPosition = currentTrackPosition;
			// Positions are in segment units, and a kart behind us is unwrapped one lap forward:
			// mine 9.5, its 1.0 on 10 segments gives 11.0, distance 1.5.
			if (otherTrainTrackPosition<myTrackPosition) {
				otherTrainTrackPosition+=track.trackSegments.Count;
			}
			float dist = otherTrainTrackPosition-myTrackPosition;
			if (dist<closestTrainDist) {
				closestTrainDist = dist;
				closestTrain = otherTrain;
			}
		}

		if (closestTrain != null) {
			float vehicleFrontTrackPosition = track.getTForDistance(currentTrackPosition,cars[0].offsetFront+keepDistance,lane);
			if (vehicleFrontTrackPosition<currentTrackPosition) {
				vehicleFrontTrackPosition+=track.trackSegments.Count;
			}
			float otherBacksideTrackPosition = closestTrain.currentBacksideTrackPosition;
			if (otherBacksideTrackPosition<currentTrackPosition) {
				otherBacksideTrackPosition+=track.trackSegments.Count;
			}
			
			// Once our front plus the keep gap reaches the other kart's rear, our speed is capped
			// at its speed.
			if (vehicleFrontTrackPosition > otherBacksideTrackPosition) {
				targetVelocity = Mathf.Min(targetVelocity,closestTrain.velocity);
			}
		}

		if (changingLane) {
			// At the ride's target speed, progress grows by 2 per second, so a change takes about
			// half a second.
			changeLaneProgress = Mathf.Clamp01(changeLaneProgress + Time.deltaTime*velocity/track.TrackedRide.targetVelocity*2);
			// lane already holds the new lane, so this swaps 1 and 2 to get the lane being left.
			int previousLane = (lane%2)+1;
			float dist = track.TrackedRide.laneOffsets[lane-1]-track.TrackedRide.laneOffsets[previousLane-1];
			Vector3 normal = track.getNormalPoint(currentTrackPosition);
			Vector3 tangent = track.getTangentPoint(currentTrackPosition);
			Vector3 lateralDir = Vector3.Cross(normal,tangent).normalized;
			// Pulls the kart back toward the old lane by an offset eased from the full lane gap
			// down to zero.
			transform.position -= lateralDir*Mathfx.Hermite(dist,0,changeLaneProgress);
			if (changeLaneProgress>=1) {
				changingLane = false;
				updateChangeLaneCountdown();
			}
		}

		if (changeVelocityCountdown<0) {
			changeVelocity();
		}

		changeLaneCountdown-=Time.deltaTime;
		changeVelocityCountdown-=Time.deltaTime;
	}

	private void changeVelocity() {
		changeVelocityCountdown = UnityEngine.Random.Range(5f,15f);
		maxVelocity = UnityEngine.Random.Range(0.7f,1);
	}

	private void updateChangeLaneCountdown() {
		changeLaneCountdown = UnityEngine.Random.Range(5f,15f);
	}
	
	override protected void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment) {
		base.onReachedNewTrackSegment(oldSegment,newSegment);
		// Once any racer has finished, arriving at a station never starts a lane change.
		if (newSegment is Station && track.TrackedRide.finishedRacers>0)return;
		int otherLane = (lane%2)+1;
		// A switch needs a straight segment, a near-straight view ahead, no change in progress, an
		// expired cooldown, a one-in-three roll and no kart within the safety distance in the
		// other lane.
		if (canChangeLane && 
		    !changingLane && 
		    changeLaneCountdown < 0 && 
		    UnityEngine.Random.Range(0,3)==0 &&
		    newSegment is Straight4 &&
		    getCollidingTrain(otherLane,laneChangeSafetyDistance)==null) {
			lane = otherLane;
			changeLaneProgress = 0;
			changingLane = true;
		}
	}

	override protected float addPoweredAcceleration() {
		// Accelerates at the ride's rate scaled by this driver's acceleration, otherwise brakes at
		// twice that base rate.
		if (velocity<targetVelocity) {
			return track.TrackedRide.accelerationVelocity*acceleration;
		}
		return -track.TrackedRide.accelerationVelocity*2;
	}
}
