/*
 * Runs a spinning-wheel ride with a tilting arm. The wheel Rotator spins up (STARTING), the arm
 * lifts to 80° while the wheel completes the configured rounds (RAISING), and the arm lowers
 * (LOWERING). The wheel then brakes (STOPPING), and guests may leave once it has stopped. Each
 * active tick also slides two doors according to wheel speed and tilts every gondola outward by an
 * angle derived from the current spin speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Enterprise : FlatRide
{
    public Transform armAxis;
    public Transform wheelAxis;
    public FabricEvent raiseArmSound;
    public FabricEvent lowerArmSound;

    private Transform door1;
    private Transform door2;
    private Vector3 door1NeutralPosition;
    private Vector3 door2NeutralPosition;

    /// <summary>
    /// Raised arm pose, 80° about local z. At liftSpeed 5°/s, raising from level takes about 16 s.
    /// </summary>
    private Quaternion armTargetRotation = Quaternion.Euler(0, 0, 80);
    private const int accelerationSpeed = 10;
    private const float maxSpeed = 90f;
    private const float liftSpeed = 5f;
    private const float radius = 3f;

    private List<Transform> gondolaTransforms = new List<Transform>();

    private enum State
    {
        STARTING,
        RAISING,
        LOWERING,
        STOPPING
    }

    [Serialized]
    private State currentState;

    [Serialized]
    private Rotator mainRotator = new Rotator();

    [Serialized]
    [DontInstantiateNewWhenDeserializing]
    private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);

    protected override void Awake()
    {
        base.Awake();

        addAttractionSetting(roundSettings);

        // Gondolas are all children whose names start with the chassis prefix. The two doors must
        // exist as named children, because their resting positions are read here.
        Utility.recursiveFindTransformsStartingWith("Car_Chassis", transform, gondolaTransforms);

        door1 = transform.FindRecursive("door1");
        door1NeutralPosition = door1.localPosition;
        door2 = transform.FindRecursive("door2");
        door2NeutralPosition = door2.localPosition;
    }

    public override void Start()
    {
        base.Start();

        mainRotator.Initialize(wheelAxis, accelerationSpeed, maxSpeed);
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

        if (currentState == State.STARTING || currentState == State.RAISING)
        {
            // Doors slide 0.16 units apart along local z, at 0.15 units/s, once the wheel passes
            // half its top speed. They slide back once it drops below half while stopping.
            if (mainRotator.getCurrentSpeed() > mainRotator.getMaxSpeed() / 2)
            {
                door1.localPosition = Vector3.MoveTowards(door1.localPosition, door1NeutralPosition + new Vector3(0, 0, 0.16f) * 1 / 1f, 0.15f * Time.deltaTime);
                door2.localPosition = Vector3.MoveTowards(door2.localPosition, door2NeutralPosition + new Vector3(0, 0, -0.16f) * 1 / 1f, 0.15f * Time.deltaTime);
            }
        }
        else if (currentState == State.STOPPING)
        {             
            if (mainRotator.getCurrentSpeed() < mainRotator.getMaxSpeed() / 2)
            {
                door1.localPosition = Vector3.MoveTowards(door1.localPosition, door1NeutralPosition, 0.15f * Time.deltaTime);
                door2.localPosition = Vector3.MoveTowards(door2.localPosition, door2NeutralPosition, 0.15f * Time.deltaTime);
            }  
        }

        if (currentState == State.STARTING)
        {
            if (mainRotator.reachedFullSpeed())
            {
                currentState = State.RAISING;
                Fabric.EventManager.Instance.PostEvent(raiseArmSound.name, gameObject);
                triggerRunloopSound();
            }
        }
        else if (currentState == State.RAISING)
        {
            float angleError = Quaternion.Angle(armAxis.localRotation, armTargetRotation);
            if(angleError > 1f)
            {
                armAxis.localRotation = Quaternion.RotateTowards(armAxis.localRotation, armTargetRotation, liftSpeed * Time.deltaTime);
                // The rotation count is reset on every lifting step, so rounds are counted only
                // after the arm is within 1° of its raised pose.
                mainRotator.resetRotations();
            }
            else
            {
                if(mainRotator.getCompletedRotationsCount() >= roundSettings.rounds)
                {
                    currentState = State.LOWERING;
                    Fabric.EventManager.Instance.PostEvent(lowerArmSound.name, gameObject);
                }
            }
        }
        else if (currentState == State.LOWERING)
        {
            float angleError = Quaternion.Angle(armAxis.localRotation, Quaternion.identity);
            if (angleError > 1f)
            {
                armAxis.localRotation = Quaternion.RotateTowards(armAxis.localRotation, Quaternion.identity, liftSpeed * Time.deltaTime);
            }
            else
            {
                // Once within 1° of level, the arm is snapped flat, and only then does the wheel
                // start braking.
                mainRotator.stop();
                armAxis.localRotation = Quaternion.identity;
                currentState = State.STOPPING;
            }
        }

        float maxChairAngle = 90f;
        // Tilt grows with the square of the spin speed in radians per second, times radius and 9,
        // capped at 90°. At the full 90°/s this is 3 × (π/2)² × 9 ≈ 66.6°, applied as -z on each
        // gondola.
        float chairAngle = Mathf.Min(maxChairAngle, radius * Mathf.Pow(mainRotator.getCurrentSpeed() * Mathf.Deg2Rad, 2) * 9.0f);
        foreach (Transform t in gondolaTransforms)
        {
            Vector3 localEulerAngle = t.localEulerAngles;
            localEulerAngle.z = -chairAngle;
            t.localEulerAngles = localEulerAngle;
        }
    }

    public override bool shouldLetGuestsOut()
    {
        bool isStopped = currentState == State.STOPPING && mainRotator.isStopped();
        return isStopped;
    }
}
