/*
 * Records one test run of a tracked ride and turns it into excitement, intensity and nausea
 * ratings. startTracking resets the clock and timing fields and sums the track length. While the
 * train drives, the public measurement fields are filled in from outside. calculateRatings then
 * derives averages, weighs them with the ride's multipliers and curves, and hands the finished
 * object to the ride through updateStats.
 */
using UnityEngine;

// One measured run of a tracked ride: the first train out of the first station fills in the raw values while it
// drives (see Train), calculateRatings turns them into the excitement/intensity/nausea ratings of the ride.
// Track units are 3 meters, velocities are in m/s.
public class TrackedRideStats : SerializedRawObject {
	private const float unitsToMeters = 3f;
	/// <summary>
	/// In seconds. Example: a change at 11.2 s after one at 10.0 s is 1.2 s apart, under 1.5, so it
	/// counts as nauseating.
	/// </summary>
	private const float nauseatingDirectionChangeInterval = 1.5f;

	[Serialized] public float ratingExcitement;
	[Serialized] public float ratingIntensity;
	[Serialized] public float ratingNausea;

	[Serialized] public float maxVelocity;
	[Serialized] public float maxVelocityT;
	[Serialized] public float averageVelocity;
	[Serialized] public float minVertG;
	[Serialized] public float maxVertG;
	[Serialized] public float minLatG;
	[Serialized] public float maxLatG;
	[Serialized] public float minLongG;
	[Serialized] public float maxLongG;
	[Serialized] public int drops;
	[Serialized] public float biggestDrop;
	[Serialized] public float biggestDropStartT;
	[Serialized] public float totalDropHeight;
	[Serialized] public int inversions;
	[Serialized] public int headChoppers;
	[Serialized] public float airTime;
	[Serialized] public float maxSegmentAirtime;
	[Serialized] public int nauseatingDirectionChanges;
	[Serialized] public float rideLengthDistance;
	[Serialized] public float rideLengthDistanceUnderground;
	[Serialized] public float rideLengthTime;

	// state of the measurement while the train drives
	public bool isInverted;
	public bool isDropping;
	public bool isInHeadChopper;
	public bool isZeroG;
	public bool isInNauseatingDirectionChange;
	public float currentDropStartT;
	public float currentDropStartHeight;
	public int currentTrackSegmentIndex = -1;
	public float currentSegmentAirtime;
	public float currentSegmentMaxG;
	public float currentSegmentMaxVelocity;
	public float previousDirectionLatG;
	/// <summary>
	/// Negative infinity, so the first direction change can never fall inside the interval.
	/// </summary>
	public float previousDirectionChangeTime = float.NegativeInfinity;
	public float latGTime;
	public float latGMeasurementsSum;
	public int latGMeasurementsCount;
	public float velocitySum;
	public int measurementsCount;
	public float previousMeasurementTime;
	public float previousDataPointMeasurementTime;
	public Vector3 previousVelocityVector;

	private int __directionChanges;
	private float startTime;

	// A change of the lateral direction soon after the previous one throws the riders from side to side
	public int directionChanges {
		get { return __directionChanges; }
		set {
			// Only an increase can count. This setter does not move previousDirectionChangeTime
			// itself.
			if (value > __directionChanges && Time.time - previousDirectionChangeTime < nauseatingDirectionChangeInterval) {
				nauseatingDirectionChanges++;
			}
			__directionChanges = value;
		}
	}

	public void startTracking(TrackedRide trackedRide) {
		// startTime is what rideLengthTime is measured from in calculateRatings.
		startTime = Time.time;
		trackedRide.startedRunningAtTime = startTime; // the run the ratings are measured on
		previousMeasurementTime = startTime;
		previousDataPointMeasurementTime = startTime;
		// Vertical G starts at 1, the force felt when standing still, so the extremes record
		// departures from rest.
		minVertG = maxVertG = 1f;

		// Both totals are reset before summing, so tracking again with the same object does not
		// add to an earlier total.
		rideLengthDistance = 0f;
		rideLengthDistanceUnderground = 0f;
		foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments) {
			rideLengthDistance += trackSegment.getLength() * unitsToMeters;
			rideLengthDistanceUnderground += trackSegment.undergroundLength * unitsToMeters;
		}
	}

	public void calculateRatings(TrackedRide trackedRide) {
		rideLengthTime = Time.time - startTime;
		// Both averages are guarded against zero counts and fall back to 0.
		averageVelocity = measurementsCount > 0 ? velocitySum / measurementsCount : 0f;
		// Rides with statsTrackLatG off get 0 for all three lateral values, so lateral G adds
		// nothing to excitement or nausea.
		float averageLatG = trackedRide.statsTrackLatG && latGMeasurementsCount > 0 ? latGMeasurementsSum / latGMeasurementsCount : 0f;
		float peakLatG = trackedRide.statsTrackLatG ? Mathf.Max(Mathf.Abs(minLatG), Mathf.Abs(maxLatG)) : 0f;
		float latGTimePart = trackedRide.statsTrackLatG && rideLengthTime > 0 ? latGTime / rideLengthTime : 0f;
		float averageDropHeight = drops > 0 ? totalDropHeight / drops : 0f;

		// Each measurement is divided by a fixed scale, weighted by the ride's multiplier, and the
		// sum is quartered. Example: maxVertG 3 gives (3 − 1) / 4 = 0.5 times its multiplier, then
		// 0.25 of the whole sum is added to baseIntensity, floored at 0.
		ratingIntensity = Mathf.Max(0f, trackedRide.baseIntensity + 0.25f * (
			trackedRide.positiveVertGMultiplierIntensity * Mathf.Max(0f, maxVertG - 1f) / 4f +
			trackedRide.negativeVertGMultiplierIntensity * Mathf.Max(0f, -minVertG) / 2f +
			trackedRide.peakLatGMultiplierIntensity * peakLatG / 2f +
			trackedRide.decelerationMultiplierIntensity * Mathf.Max(0f, -minLongG) / 3f +
			trackedRide.highestDropMultiplierIntensity * biggestDrop / 100f +
			trackedRide.inversionsMultiplierIntensity * inversions / 10f +
			trackedRide.velocityMultiplierIntensity * maxVelocity / 40f));

		// Drops count for more the higher they are on average
		float weightedDrops = drops * Mathf.Lerp(1f, Mathf.Clamp01(averageDropHeight / 30f) * 2f, trackedRide.dropImportanceAverageHeight);
		// Example: 12 direction changes over 90 s give 12 / 1.5 = 8 per minute.
		float directionChangesPerMinute = rideLengthTime > 0 ? directionChanges / (rideLengthTime / 60f) : 0f;
		// The direction-change and peak vertical G curves are added unweighted; a curve that is
		// not set contributes 0.
		float excitement = trackedRide.baseExcitement +
			evaluate(trackedRide.rideLengthTimeContributionExcitement, rideLengthTime) * trackedRide.excitementImportanceRideLengthTime +
			evaluate(trackedRide.directionChangesPerMinuteContributionExcitement, directionChangesPerMinute) +
			evaluate(trackedRide.dropsContributionExcitement, weightedDrops) * trackedRide.dropsImportanceExcitement +
			evaluate(trackedRide.inversionsContributionExcitement, inversions) * trackedRide.inversionsImportanceExcitement +
			evaluate(trackedRide.airtimeContributionExcitement, airTime) * trackedRide.airtimeImportanceExcitement +
			evaluate(trackedRide.velocityContributionExcitement, maxVelocity) * trackedRide.velocityImportanceExcitement +
			evaluate(trackedRide.maxPositiveVertGContributionExcitement, maxVertG) +
			evaluate(trackedRide.accelerationContributionExcitement, maxLongG) * trackedRide.accelerationImportanceExcitement +
			evaluate(trackedRide.averageLatGContributionExcitement, averageLatG) * trackedRide.averageLatGImportanceExcitement;

		// Dull rides bore, rides that are too intense scare the excitement away
		float intensityFactor = ratingIntensity > 1f ? Mathf.Clamp01(2f - ratingIntensity) : Mathf.Lerp(0.5f, 1f, ratingIntensity);
		// excitementImportanceIntensity blends between ignoring the factor (0) and applying it
		// fully (1).
		ratingExcitement = Mathf.Max(0f, excitement * Mathf.Lerp(1f, intensityFactor, trackedRide.excitementImportanceIntensity));

		// Like intensity, each term is scaled down by a fixed divisor and weighted by the ride's
		// multiplier, and the result is floored at 0.
		ratingNausea = Mathf.Max(0f, trackedRide.baseNausea +
			trackedRide.gForcesMultiplierNausea * (Mathf.Max(0f, maxVertG - 1f) / 4f + Mathf.Max(0f, -minVertG) / 2f + averageLatG) / 3f +
			trackedRide.latGTimeMultiplierNausea * (latGTimePart + nauseatingDirectionChanges / 20f) / 2f +
			trackedRide.inversionsMultiplierNausea * inversions / 10f +
			trackedRide.dropsMultiplierNausea * drops / 20f);

		// The ratings are written into this object before the ride receives it.
		trackedRide.updateStats(this);
	}

	private static float evaluate(AnimationCurve curve, float value) {
		// A curve that is not set contributes 0 instead of throwing.
		return curve != null ? curve.Evaluate(value) : 0f;
	}
}
