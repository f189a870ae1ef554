/*
 * Holds a train on this segment and then launches it. The first car of the first train to enter is
 * caught and slowed to a stop at the brake point, while a catch car model travels back to meet it.
 * The brakes model is then lowered, and the train is pushed toward a configurable target speed.
 * Update moves the catch car during PREPARING, getOverrideSpeed moves the state on to
 * LOWERING_BRAKES, and the animateDistance coroutine finishes the switch to LAUNCHING. onCarLeaves
 * resets the state, the catch car and the brakes for the next train.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HydraulicLaunchSystem : Straight4 {

    [NonSerialized]
    public GameObject brakes;

    const float loweredBrakesDistance = -0.04f;

    enum State {
        PREPARING,
        LOWERING_BRAKES,
        LAUNCHING
    }

    [Serialized]
    State state;
    [Serialized]
    float catchCarPosition;
    [Serialized]
    Train caughtTrain;

    [Serialized]
    float enterVelocity;

    float brakePositionT;

    [SerializeField]
    GameObject catchCar;

    [SerializeField]
    LaunchSpeedSettingsUI segmentSettingsUIGO;

    [Serialized]
    float targetVelocity = 5.0f / 3.6f;

    float catchCarSpeed = 8.0f / 3.6f;

    public override void Initialize() {
        base.Initialize();
        catchCar.transform.forward = getTangentPoint(0);
        // This is the t value at distance 0.95 along the first curve. It serves both as the
        // stopping point for the train and as the resting place of the catch car.
        brakePositionT = getTForDistance(0.95f, 0);
        // Nothing here restarts the lowering coroutine, so a saved LOWERING_BRAKES state would
        // never advance; jumping to LAUNCHING keeps the held train from staying stuck.
        if (state == State.LOWERING_BRAKES) {
            state = State.LAUNCHING;
        }
    }

    void Update() {
        if (state == State.PREPARING) {
            // move the catch car towards the brakes
            float newCatchCarDistance = Mathf.Max(0, getDistanceForT(catchCarPosition, 0) -
                catchCarSpeed * (1.0f / 3.0f) * Time.deltaTime);
            // The catch car walks back at catchCarSpeed / 3, which is about 0.74 units per second,
            // and the outer Max parks it at brakePositionT instead of letting it pass.
            catchCarPosition = Mathf.Max(brakePositionT, getTForDistance(newCatchCarDistance, 0));
        }
        catchCar.transform.position = getPoint(catchCarPosition, 0) + Vector3.up * track.TrackedRide.meshGenerator.trackOffsetY();
    }

    public override bool overrideSpeed(Train train, int trackSegmentIndex) {
        if (train == caughtTrain) {
            return true;
        }
        return base.overrideSpeed(train, trackSegmentIndex);
    }

    public override float getOverrideSpeed(Train train, int trackSegmentIndex) {
        if (train == caughtTrain) {

            float brakingPosition;
            // Position within this segment: the train's track position minus the segment index.
            brakingPosition = train.currentTrackPosition - trackSegmentIndex;
            int frontEnterIndex = 0;
            if (state == State.PREPARING) {
                // hold train in place until the catch car reaches the brakes
                if (enterVelocity <= 0) {
                    // For zero or negative entry velocity, the slowdown is measured from t = 1
                    // down to the brakes instead of from t = 0.
                    frontEnterIndex = 1;
                }
                float interpolation = Mathf.InverseLerp(frontEnterIndex, brakePositionT, brakingPosition);
                // Speed falls linearly as the train nears the brakes, and the 0.5 floor keeps a
                // slow train moving. For example, at interpolation 0.5 with enterVelocity 0.4, the
                // train gets 0.25 rather than 0.2.
                float stoppingVelocity = (1 - interpolation) * 0.5f * Mathf.Sign(enterVelocity);
                float enterVelocityFactor = (1 - interpolation) * enterVelocity;
                if (Mathf.Abs(stoppingVelocity) > Mathf.Abs(enterVelocityFactor)) {
                    enterVelocityFactor = stoppingVelocity;
                }
                if (interpolation > 0.9f && Mathf.Abs(enterVelocityFactor) < 0.1f) {
                    enterVelocityFactor = 0;
                    // The train waits at zero speed, and the brakes only drop once the catch car
                    // has reached them.
                    if (catchCarPosition <= brakePositionT) {
                        state = State.LOWERING_BRAKES;
                        StopAllCoroutines();
                        StartCoroutine(animateDistance(loweredBrakesDistance));
                    }
                }
                return enterVelocityFactor;
            } else if (state == State.LAUNCHING) {
                catchCarPosition = Mathf.Max(brakingPosition, brakePositionT);
                float x = Mathf.Sqrt(Mathf.InverseLerp(brakePositionT, 0.8f, brakingPosition));
                // Speed ramps up from the brakes until t = 0.8, where it reaches targetVelocity.
                // Halfway along, x = √0.5 ≈ 0.71, so the factor is 0.25 + 0.35 ≈ 0.60.
                float m = Mathf.Clamp01(0.5f * x * x + 0.5f * x) * targetVelocity;
                // A floor of 0.2 × 5 / 3.6 ≈ 0.28 moves the train off the brakes, where the ramp
                // itself starts at zero.
                return Mathf.Max(0.2f * 5.0f / 3.6f, m);
            }
        }
        return base.getOverrideSpeed(train, trackSegmentIndex);
    }

    public override void onCarEnters(Train train, int carNumber) {
        base.onCarEnters(train, carNumber);
        if (carNumber == 0) {
            if (caughtTrain == null) {
                caughtTrain = train;
                enterVelocity = train.velocity;
            }
        }
    }

    public override void onCarLeaves(Train train, int carNumber) {
        base.onCarLeaves(train, carNumber);
        if (carNumber == 0) {
            if (train == caughtTrain) {
                state = State.PREPARING;
                catchCarPosition = 1;
                StopAllCoroutines();
                StartCoroutine(animateDistance(0));
            }
            caughtTrain = null;
        }
    }

    public override float getBrakedPositionT(Train train) {
        return brakePositionT;
    }

    public override void applySettingsFromUI(SegmentSettingsUI settingsUI) {
        if (settingsUI is LaunchSpeedSettingsUI) {
            LaunchSpeedSettingsUI launchSpeedSettingsUI = (LaunchSpeedSettingsUI)settingsUI;
            targetVelocity = launchSpeedSettingsUI.targetSpeed;
        }
    }

    public override SegmentSettingsUI loadSettingsToUI() {
        LaunchSpeedSettingsUI settings = GameObject.Instantiate(segmentSettingsUIGO);
        settings.setMinSpeed(getMinLaunchSpeed());
        settings.setMaxSpeed(getMaxLaunchSpeed());
        settings.targetSpeed = Mathf.Clamp(targetVelocity, getMinLaunchSpeed(), getMaxLaunchSpeed());
        return settings;
    }

    float getMinLaunchSpeed() {
        return 5.0f / 3.6f;
    }

    float getMaxLaunchSpeed() {
        // The upper limit grows with segment length: a length of 10 gives 60 / 3.6 ≈ 16.7.
        return getLength(0) * 6 * 1.0f / 3.6f;
    }

    public override bool canBeBanked() {
        return false;
    }

    public override bool canBuild(TrackSegment4 previousSegment) {
        if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f) {
            return false;
        }
        if (Mathf.Abs(Mathf.DeltaAngle(previousSegment.totalRotation, 0)) > 1) {
            return false;
        }
        return true;
    }

    protected override int getMinimumSize() {
        return 6;
    }

    public override int getMaximumSize() {
        return 40;
    }

    public override float getPriceMultiplier() {
        return base.getPriceMultiplier() * 2.5f;
    }

    public override bool isBlockSegment() {
        return true;
    }

    IEnumerator animateDistance(float distance) {
        Vector3 brakePosition = brakes.transform.localPosition;
        float t = 0;
        while (t < 1) {
            t = Mathf.Clamp01(t + Time.deltaTime);
            // Each frame blends from the current y rather than the starting one, and at t = 1 the
            // brakes land exactly on distance.
            brakePosition.y = Mathfx.Hermite(brakePosition.y, distance, t);
            brakes.transform.localPosition = brakePosition;
            yield return null;
        }
        // Only a lowering run switches the state, and it does so after a one-second pause; a
        // raising run simply ends here.
        if (state == State.LOWERING_BRAKES) {
            yield return new WaitForSeconds(1);
            state = State.LAUNCHING;
        }
    }

}
