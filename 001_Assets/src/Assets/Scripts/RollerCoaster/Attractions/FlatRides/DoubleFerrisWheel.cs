/*
 * Runs a two-wheel Ferris ride that loads one gondola at a time. While loading, each ride start
 * moves on to the next gondola, and tick eases the current wheel one gondola step over 5 s. Guests
 * can leave once that step completes. After every gondola of a wheel has had its turn, the main
 * axis swings the wheels for the configured rounds, then the wheel at the platform is stopped and
 * loading resumes. Boarding and unloading touch only the two seats of the current gondola.
 */
using UnityEngine;

public class DoubleFerrisWheel : FlatRide
{
    public Transform mainAxis;
    public Transform[] gondolas;
    public Transform[] wheels;

    private const int seatsPerGondola = 2;
    private const int accelerationSpeed = 2;
    private const float maxSpeed = 15f;
    private const float lerpTimeBetweenGondolas = 5f;

    /// <summary>
    /// Gondolas are divided evenly between wheels. Seats are indexed as (wheel × gondolasPerWheel +
    /// gondola) × 2 + seat.
    /// </summary>
    private int gondolasPerWheel;
    private Rotator[] wheelRotators;

    private enum State
    {
        SPEED_UP,
        SLOW_DOWN,
        STOPPING_WHEEL
    }

    [Serialized]
    private State currentState = State.SLOW_DOWN;

    [Serialized]
    private Rotator mainRotator = new Rotator();
    [Serialized]
    private Rotator wheel0Rotator = new Rotator();
    [Serialized]
    private Rotator wheel1Rotator = new Rotator();
    /// <summary>
    /// Index of the wheel whose gondolas are loaded and unloaded next: 0 or 1.
    /// </summary>
    [Serialized]
    private int nextUnloadedWheel;
    /// <summary>
    /// True while gondolas are loaded one by one; false while the main axis runs.
    /// </summary>
    [Serialized]
    private bool loading = true;
    [Serialized]
    private float loadingProgress;
    [Serialized]
    private int nextGondola;

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);

    protected override void Awake()
    {
        base.Awake();

        addAttractionSetting(roundSettings);
    }

    public override void Start()
    {
        base.Start();

        mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed, Vector3.forward);
        // The main axis starts turned 180° per wheel index, matching the wheel being loaded.
        mainRotator.setInitialRotation(Quaternion.Euler(0, 0, 180 * nextUnloadedWheel));
        mainRotator.setDirection(-1);

        // Integer division gives the wheels an acceleration of 1, against 2 for the main axis.
        wheel0Rotator.Initialize(wheels[0], accelerationSpeed / 2, maxSpeed, Vector3.forward);
        wheel0Rotator.setDirection(-1);
        wheel0Rotator.setMinRotationSpeedPercent(0.8f);
        wheel1Rotator.Initialize(wheels[1], accelerationSpeed / 2, maxSpeed, Vector3.forward);
        wheel1Rotator.setInitialRotation(Quaternion.Euler(0, 0, 180));
        wheel1Rotator.setDirection(-1);
        wheel1Rotator.setMinRotationSpeedPercent(0.8f);
        wheelRotators = new Rotator[] { wheel0Rotator, wheel1Rotator };

        gondolasPerWheel = gondolas.Length / wheels.Length;
    }

    public override void onStartRide()
    {
        base.onStartRide();

        triggerRunloopSound();
        currentState = State.SPEED_UP;

        // Each start advances one gondola, and only the start after a wheel's last gondola begins
        // the real ride. With 8 gondolas per wheel, starts 1–7 only step the wheel. The 8th wraps
        // to 0, spins this wheel, switches to the other wheel and starts the main axis.
        nextGondola++;
        if (nextGondola >= gondolasPerWheel)
        {
            wheelRotators[nextUnloadedWheel].start();
            nextGondola = 0;

            nextUnloadedWheel = (nextUnloadedWheel + 1) % wheels.Length;
            // The other wheel may still be spinning from its earlier ride, so it is started only
            // if it has stopped.
            if (wheelRotators[nextUnloadedWheel].isStopped())
            {
                wheelRotators[nextUnloadedWheel].start();
            }

            loading = false;
            mainRotator.resetInitialRotation(Quaternion.Euler(0, 0, 180 * nextUnloadedWheel));
            mainRotator.start();
        }
    }

    public override void tick(StationController stationController)
    {
        // Gondola levelling and wheel spin run before the station check, so they continue while
        // the station is not active.
        updateGondolas();

        foreach (Rotator rotator in wheelRotators)
        {
            rotator.tick(Time.deltaTime);
        }

        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        if (loading)
        {
            // Steps from the previous gondola's angle to the current one, plus 180° on the second
            // wheel. Example: 8 gondolas, wheel 1, nextGondola 3 goes from 270° to 315°; the
            // angles are negated to match the wheels' direction.
            float fromAngle = 360f / gondolasPerWheel * (nextGondola - 1) + 180 * (nextUnloadedWheel);
            float toAngle = 360f / gondolasPerWheel * (nextGondola) + 180 * (nextUnloadedWheel);
            Quaternion from = Quaternion.Euler(0, 0, -fromAngle);
            Quaternion to = Quaternion.Euler(0, 0, -toAngle);

            loadingProgress += Time.deltaTime / lerpTimeBetweenGondolas;
            wheels[nextUnloadedWheel].localRotation = Quaternion.Lerp(from, to, Mathfx.Hermite(0f, 1f, loadingProgress));
        }
        else
        {
            mainRotator.tick(Time.deltaTime);
            if (currentState == State.SPEED_UP)
            {
                // The main rotation brakes early. With 2 rounds, braking starts at 1.35 rotations.
                if (mainRotator.getRotationsCount() >= roundSettings.rounds - 0.5f - 0.15f)
                {
                    currentState = State.SLOW_DOWN;
                    triggerDecelerateSound();
                    mainRotator.stop();
                }
            }
            else if (currentState == State.SLOW_DOWN)
            {
                // The wheel at the platform is told to stop only after the main axis has stopped.
                if (mainRotator.isStopped())
                {
                    currentState = State.STOPPING_WHEEL;
                    wheelRotators[nextUnloadedWheel].stop();
                }
            }
        }
    }

    public override bool shouldLetGuestsOut()
    {
        if (loading)
        {
            // A finished step resets progress, so the next ride start eases the following gondola
            // from zero.
            bool shouldAllowPeopleToLeave = loadingProgress >= 1;
            if (shouldAllowPeopleToLeave)
            {
                loadingProgress = 0;
            }
            return shouldAllowPeopleToLeave;
        }

        // Returning true here also switches back to loading, so the following ride starts step
        // gondola by gondola again.
        bool isCurrentWheelStopped = currentState == State.STOPPING_WHEEL && wheelRotators[nextUnloadedWheel].isStopped();
        if (isCurrentWheelStopped)
        {
            loading = true;
        }

        return isCurrentWheelStopped;
    }

    public override bool isCycleFinished()
    {
        // A cycle is finished when loading is back at the first gondola of wheel 0.
        return nextUnloadedWheel == 0 && nextGondola == 0;
    }

    private void updateGondolas()
    {
        foreach (Transform gondola in gondolas)
        {
            // Setting forward rebuilds each gondola's rotation with world up, so the gondolas hang
            // level however the wheels turn.
            gondola.forward = transform.forward;
        }
    }

    public override bool canLetMoreGuestsIn()
    {
        for (int i = 0; i < seatsPerGondola; i++)
        {
            // Example: with 8 gondolas per wheel, wheel 1 and gondola 3 map to seats 22 and 23.
            if (!seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i].isOccupied)
            {
                return true;
            }
        }

        return false;
    }

    public override void letGuestIn(StationController stationController, Guest guest)
    {
        Seat nextSeat = null;
        for (int i = 0; i < seatsPerGondola; i++)
        {
            if (!seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i].isOccupied)
            {
                nextSeat = seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i];
                break;
            }
        }

        makePersonWalkToSeat(guest, stationController, nextSeat);
    }

    public override bool letGuestsOut(StationController stationController)
    {
        for (int i = 0; i < seatsPerGondola; i++)
        {
            // Only the gondola at the platform is emptied, and the call always reports done.
            Person person = seats[(nextUnloadedWheel * gondolasPerWheel + nextGondola) * seatsPerGondola + i].occupiedByPerson;
            if (person != null)
            {
                makePersonWalkToExit(person, stationController);
            }
        }

        return true;
    }
}
