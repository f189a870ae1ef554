/*
 * Drives a seated guest while riding an attraction. Initialize registers the guest with the ride
 * and precomputes per-second happiness and nausea rates from the ride's ratings spread over its
 * duration. Tick applies those rates while the ride isn't broken, and happiness turns negative
 * once the ride outlasts the guest's patience. For visible guests on non-scenic rides, tick also
 * starts short cheering bursts (raised arms, shouting, sometimes a scream) when the measured speed
 * is high. OnAnimatorIK smoothly steers where the head looks. Leaving the behaviour stands the
 * guest up, reparents them under the guests parent and clears the poses.
 */
using System;
using UnityEngine;
using Fabric;
using Random = UnityEngine.Random;

public class OnAttractionBehaviour : PersonBehaviour
{
    /// <summary>
    /// Upper bound on acceptable ride time for rides that are not flat rides, compared against
    /// elapsed ParkTime.
    /// </summary>
    private const float maxAcceptableTimeOnAttraction = 480f;

    /// <summary>
    /// The attraction that the person is on.
    /// </summary>
    [NonSerialized, SerializedReference]
    public Attraction attraction;
    /// <summary>
    /// The time, in ParkTime, the person entered this attraction.
    /// </summary>
    [Serialized]
    private int enteredAttractionTime;      //should always use ParkTime here, so don't need to Only serialize if IsSensorSimulation

    /// <summary>
    /// Remaining seconds of the current cheer; zero or less means no cheer is running.
    /// </summary>
    private float cheeringCountdown;
    /// <summary>
    /// Seconds until another cheer may start; it counts down only while no cheer runs and is
    /// refilled with 2 to 10 after each cheer.
    /// </summary>
    private float cheeringCooldown;

    /// <summary>
    /// Position at the end of the previous tick, used to measure ride speed.
    /// </summary>
    private Vector3 lastPos;
    private Vector3 currentLookAt;

    private float deltaHappiness, deltaNausea;

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // Without a ride or a seat, the person is teleported out and base setup is skipped.
        if (attraction == null)
        {
            //something wrong here. so...
            Debug.LogWarning("No Attraction assigned!");
            person.teleportToValidPosition();
            return;
        }
        if (person.SittingOn == null)
        {
            Debug.LogWarning("Person is on Attraction, but has no Seat!");
            person.teleportToValidPosition();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // Setting these hear instead of just defining the values makes them serializable.
        if (!isDeserialized)
        {
            enteredAttractionTime = ParkInfo.ParkTime;
        }

        attraction.addGuestOnRide((Guest)person);

        float duration = attraction.duration;
        // Rides reporting no duration are treated as lasting 90 seconds, so the rates below stay
        // finite.
        if (duration <= 0)
            duration = 90f;

        // Example: excitement 6 with an intensity match of 0.5 gives 6 * 0.75 / 90 = 0.05
        // happiness per second on a 90-second ride.
        deltaHappiness = attraction.getExcitementRating()*
                         Mathf.Lerp(0.5f, 1f, attraction.calculateIntensityBracketMatch(person))/
                         duration;
        // Nausea tolerance scales the rate from full at tolerance 0 down to 0.2 at tolerance 1.
        deltaNausea = attraction.getNauseaRating()*0.6f*Mathf.Lerp(1f, 0.2f, person.NauseaTolerance)*
                      Global.PERSON_NAUSEA_MULTIPLICATOR/
                      duration;

        lastPos = person.transform.position;
        currentLookAt = person.head.transform.position + person.transform.forward;

        ((Guest)person).onEnterAttraction(attraction);
        
        // Scenic rides will have the guests looking at everything pretty
        if (attraction.isScenicRide)
            person.startHeadLook();

        cheeringCountdown = 0f;
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        if (!attraction.isScenicRide && person.isVisible)
        {
            if (cheeringCountdown <= 0f)
            {
                cheeringCooldown -= deltaTime;

                // The frame test lets each guest try roughly once every 60 frames, staggered by
                // decisionFrameOffset.
                if (cheeringCooldown <= 0f && isExciting(deltaTime) && (Time.frameCount + person.decisionFrameOffset)%60 == 0)
                {
                    var intensityMatch = attraction.calculateIntensityBracketMatch(person);
                    if (Random.value < intensityMatch)
                    {
                        // A cheer lasts between 0.5 seconds and 10 times the intensity match, e.g.
                        // 0.5 to 8 seconds at a match of 0.8.
                        cheeringCountdown = Random.Range(0.05f, intensityMatch)*10f;

                        if (attraction.guestsCanRaiseArms)
                            person.animator.SetBool(Person.animationParamIsArmsRaised, true);

                        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SHOUTING);

                        // Fabric's EventManager posts the scream event on this object 25% of the
                        // time.
                        if (Random.value < 0.25f)
                            EventManager.Instance.PostEvent(person.voiceContainer.scream.name, gameObject);
                    }
                }
            } else
            {
                cheeringCountdown -= deltaTime;
                if (cheeringCountdown <= 0)
                {
                    person.animator.SetBool(Person.animationParamIsArmsRaised, false);
                    person.unlockMouth();
                    cheeringCooldown = Random.Range(2f, 10f);
                }
            }
        }
        
        if (!attraction.isBroken())
        {
            // Happiness Calculation

            // If the person is stuck in an attraction do a negative reaction!
            float acceptableRideTime = maxAcceptableTimeOnAttraction;

            // Define reaction based on attraction duration
            if (attraction.duration > 0)
            {
                if (attraction is FlatRide)
                {
                    // Flat rides may run past 480, so a 500-second flat ride allows 600, while
                    // other rides are capped at 480.
                    acceptableRideTime = attraction.duration*1.2f;
                }
                else
                {
                    // Wait for the next ride if we dont get off after some time. Death can also be triggered...
                    acceptableRideTime = Mathf.Min(attraction.duration*1.2f, acceptableRideTime);
                }
            }

            float maxPatience = acceptableRideTime*person.getPatienceMultiplicator();

            // The happiness rate blends from the ride's rate to a fixed drain as elapsed time goes
            // from maxPatience to 1.2 times it; e.g. maxPatience 120 gives the full drain from 144
            // on and half of it at 132.
            float dHappiness = Mathf.Lerp(deltaHappiness,
                -0.0033333334f, // 5min -> 90min
                Mathf.InverseLerp(maxPatience, maxPatience*1.2f, ParkInfo.ParkTime - enteredAttractionTime));

            person.Happiness += dHappiness*deltaTime;
            person.Nausea += deltaNausea*deltaTime;
        }

        // Saved after the speed check so the next tick measures only that tick's movement.
        lastPos = person.transform.position;
    }

    private void OnAnimatorIK()
    {
        if (!person.isVisible)
            return;

        var forward = person.transform.forward;
        var headPos = person.head.transform.position;

        var goal = headPos + forward.normalized;
        // Look-at smoothing rate: 8.5 when fully rested, 7.5 when fully tired.
        var rotationMaxSpeed = 7.5f + (1 - person.Tiredness) * 1f; // Tiredness should make the person bob its head!

        // IK goals are in world space
        currentLookAt = Vector3.Lerp(currentLookAt, goal, Time.deltaTime*rotationMaxSpeed);
        // Limit vertical angle
        currentLookAt.y = Mathf.Clamp(currentLookAt.y, headPos.y - 0.5f, headPos.y +0.1f);

        person.animator.SetLookAtPosition(currentLookAt);
        // Full overall and body weight, with the head contributing 0.3.
        person.animator.SetLookAtWeight(1f, 1f, 0.3f);
    }

    private void OnBecameVisible()
    {
        // Resets the speed reference and the gaze to the current pose when the renderer becomes
        // visible.
        lastPos = person.transform.position;
        currentLookAt = person.head.transform.position + person.transform.forward;
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        person.standUp();

        // Moves the person out from under the ride, back to the park's guests parent.
        transform.parent = gameController.park.guestsParent.transform;

        if (attraction != null)
        {
            ((Guest)person).onExitAttraction(attraction);
        }

        // Head look is only started on scenic rides, so it is only stopped for those, or when the
        // ride is unknown.
        if ((attraction == null) || (attraction.isScenicRide))
            person.stopHeadLook();

        person.animator.SetBool(Person.animationParamIsArmsRaised, false);
        person.unlockMouth();
    }

    private bool isExciting(float deltaTime)
    {
        float vel = getCurrentVelocityInKMH(deltaTime);

        // Facing downward (forward has a downward component) lowers the speed threshold from 30 to
        // 15 km/h.
        if (Vector3.Dot(person.transform.forward, Vector3.down) > 0 && vel > 15)
        {
            return true;
        }
        return vel > 30;
    }

    private float getCurrentVelocityInKMH(float deltaTime)
    {
        // Scales the distance by 3 and converts to km/h; moving 0.5 units in 0.05 seconds gives 10
        // * 3 * 3.6 = 108 km/h.
        return (person.transform.position - lastPos).magnitude /
               deltaTime * 3 /* map 20cm to 60cm as 1m */ * 3.6f /* m/s to km/h */;
    }

    public override bool canPoseArms()
    {
        return attraction.guestsCanRaiseArms;
    }

    public override string getDescription()
    {
        return I18N.GetString("On {0}", (object)attraction.getCustomizedName());
    }
}
