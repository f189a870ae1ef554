/*
 * Spins a carousel through a Rotator on mainAxis and animates the horses from the platform's
 * current yaw. onStartRide resets the state to STARTING. tick moves to RUNNING at full speed and
 * to STOPPING near the last round. Guests may leave once the rotator has stopped in STOPPING.
 * Horses are repositioned once in Start and on every active tick.
 */
using UnityEngine;

public class Carousel : FlatRide
{
    public Transform mainAxis;
    public Transform[] evenHorses;
    public Transform[] oddHorses;

    private const int accelerationSpeed = 3;
    private const float maxSpeed = 15f;
    private const float horseSwaysPerRotation = 4f;
    private const float horseSwaysDegrees = 5f;
    private const float horseUpDownTranslation = 0.03f;
    /// <summary>
    /// Base horse height, read from the first even horse in Start and applied to every horse.
    /// </summary>
    private float defaultHorseLocalPositionY;

    private enum State
    {
        STARTING,
        RUNNING,
        STOPPING
    }

    /// <summary>
    /// Serialized, so a saved ride resumes in the same phase.
    /// </summary>
    [Serialized]
    private State currentState = State.STARTING;

    [Serialized]
    private Rotator mainRotator = new Rotator();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

    protected override void Awake()
    {
        base.Awake();

        addAttractionSetting(roundSettings);
    }

    public override void Start()
    {
        base.Start();

        // Must be read before repositionHorses overwrites horse heights, and needs at least one
        // even horse.
        defaultHorseLocalPositionY = evenHorses[0].localPosition.y;

        mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
        repositionHorses();
    }

    public override void onStartRide()
    {
        base.onStartRide();

        currentState = State.STARTING;
        mainRotator.start();
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
            return;

        mainRotator.tick(Time.deltaTime);

        if (currentState == State.STARTING)
        {
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RUNNING;
                triggerRunloopSound();
            }
        }
        else if (currentState == State.RUNNING)
        {
            // Braking starts a quarter turn early. With 3 rounds, it begins once the count reaches
            // 2.75.
            if (mainRotator.getRotationsCount() >= roundSettings.rounds - 0.25f)
            {
                currentState = State.STOPPING;
                mainRotator.stop();
                triggerDecelerateSound();
            }
        }

        repositionHorses();
    }

    private void repositionHorses()
    {
        float currentMainAxisRotation = mainAxis.localEulerAngles.y;

        // Horses make four sways per turn, ±5°. Height follows the cosine of the same phase, from
        // the base up to 0.06 above it. At yaw 0 the even horses are at the top; at 22.5° they
        // lean +5°.
        float evenHorsesRotationZ = Mathf.Sin(currentMainAxisRotation * horseSwaysPerRotation * Mathf.Deg2Rad) * horseSwaysDegrees;
        float evenHorsesYPosition = defaultHorseLocalPositionY + horseUpDownTranslation + Mathf.Sin(currentMainAxisRotation * horseSwaysPerRotation * Mathf.Deg2Rad + Mathf.PI / 2) * horseUpDownTranslation;

        foreach (Transform horse in evenHorses)
        {
            Vector3 localEulerAngles = horse.localEulerAngles;
            localEulerAngles.z = evenHorsesRotationZ;
            horse.localEulerAngles = localEulerAngles;

            Vector3 localPosition = horse.localPosition;
            localPosition.y = evenHorsesYPosition;
            horse.localPosition = localPosition;
        }

        // Odd horses use the negated angle and a different phase, so they move opposite to the
        // even ones. At yaw 0 they sit at base height; at 22.5° they lean -5°.
        float oddHorsesRotationZ = Mathf.Sin(-currentMainAxisRotation * horseSwaysPerRotation * Mathf.Deg2Rad) * horseSwaysDegrees;
        float oddHorsesYPosition = defaultHorseLocalPositionY + horseUpDownTranslation + Mathf.Sin(-currentMainAxisRotation * horseSwaysPerRotation * Mathf.Deg2Rad + Mathf.PI * 3 / 2) * horseUpDownTranslation;

        foreach (Transform horse in oddHorses)
        {
            Vector3 localEulerAngles = horse.localEulerAngles;
            localEulerAngles.z = oddHorsesRotationZ;
            horse.localEulerAngles = localEulerAngles;

            Vector3 localPosition = horse.localPosition;
            localPosition.y = oddHorsesYPosition;
            horse.localPosition = localPosition;
        }
    }

    public override bool shouldLetGuestsOut()
    {
        bool isStopped = currentState == State.STOPPING && mainRotator.isStopped();
        return isStopped;
    }
}
