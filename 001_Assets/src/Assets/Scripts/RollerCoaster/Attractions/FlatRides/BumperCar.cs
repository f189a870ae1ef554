/*
 * Drives one car on a bumper-car floor. Each physics step it steers toward a random point inside
 * its parent ride's area, speeds up to a capped forward speed and writes that speed straight into
 * its Rigidbody. If it barely moves for a random 1.5–3 s, it reverses for a short random time and
 * then picks a new point. Collisions cap its internal speed and post one of two bump sounds, and
 * LateUpdate clamps the result back onto the floor. The owning ride must assign bumperCars, and it
 * starts and stops the driving by enabling or disabling this component.
 */
using UnityEngine;
using System;

public class BumperCar : MonoBehaviour {

    /// <summary>
    /// Assigned by the owning ride right after Instantiate. newTarget, FixedUpdate and LateUpdate
    /// read its xSize, zSize and transform.
    /// </summary>
    [NonSerialized]
    public BumperCars bumperCars;

    [SerializeField]
    private FabricEvent bumpSmallSound;
    [SerializeField]
    private FabricEvent bumpLargeSound;

    [SerializeField]
    private ParticleSystem sparksGO;
    /// <summary>
    /// Speed limits per second. Because velocity grows by the limit times deltaTime, forward speed
    /// climbs from 0 to its cap in one second of driving.
    /// </summary>
    private const float maxForwardVelocity = 0.92592597f;
    private const float maxBackwardVelocity = 0.7407408f;
    
    
    private Rigidbody rigidBody;
    private float velocityCooldown;
    private float sparkCooldown;

    private Vector3 targetPosition;
    private float targetTime;

    private Vector3 prevPos;
    /// <summary>
    /// Seconds of reversing left. Any value at or below zero means the car drives forward.
    /// </summary>
    private float backTime = -1;

    private float velocity;
    private float stuckTime;
    /// <summary>
    /// Random seconds of standstill allowed before reversing, fixed once per car in Awake.
    /// </summary>
    private float backupStart;

    /// <summary>
    /// Set in onStartRide when the rider matches one particular name. It multiplies the car's mass
    /// and its steering torque.
    /// </summary>
    private bool statham;

    private Transform sparker;
    private new Renderer renderer;

    void Awake() {
        rigidBody = GetComponent<Rigidbody>();
        rigidBody.maxAngularVelocity = 3f;
        backupStart = UnityEngine.Random.Range(1.5f, 3.0f);
        sparker = transform.Find("sparker");
        renderer = GetComponent<Renderer>();
    }

    void OnEnable() {
        velocity = 0;
        backTime = -1;
        stuckTime = 0;
        sparkCooldown = UnityEngine.Random.Range(0f, 20f);
        // Instantiate runs Awake and OnEnable before the ride assigns bumperCars, so the first
        // call skips choosing a target. Later re-enables pick a fresh one.
        if(bumperCars != null)
            newTarget();
    }

    public void onStartRide() {
        Person personInside = GetComponentInChildren<Person>();
        statham = false;
        if(personInside != null && personInside.hasName("Jason", "Statham")) {
            statham = true;
        }
        // A matching rider gets 100 times the usual mass, so other cars barely push this one.
        if(statham) {
            rigidBody.mass = 300f;
        }
        else {
            rigidBody.mass = 3f;
        }
    }

    void FixedUpdate() {
        velocityCooldown -= Time.deltaTime;
        targetTime -= Time.deltaTime;
        if(backTime > 0) {
            // Reversing: velocity drops by the backward limit each second, and spin is cut to a
            // tenth each step, so the car backs out nearly straight.
            velocity -= maxBackwardVelocity * Time.deltaTime;
            rigidBody.angularVelocity /= 10;
            backTime -= Time.deltaTime;
            if (backTime <= 0) {
                newTarget();
            }
        }
        else {
            velocity += maxForwardVelocity * Time.deltaTime;
            // The target is stored in the parent's local space. Turning the offset into a world
            // direction lets it be compared with the world-space forward vector.
            Vector3 dir = (targetPosition - this.transform.localPosition);
            Vector3 relativeDir = bumperCars.transform.TransformDirection(dir);
            float angleToTargetDir = ((Mathf.Atan2(relativeDir.z, relativeDir.x)) * Mathf.Rad2Deg);
            // DeltaAngle gives the signed shortest gap in (-180, 180]. The torque is that gap per
            // 45° minus the current yaw rate, clamped to ±0.8. Example: 90° off while not spinning
            // gives 2, clamped to 0.8; 20° off while spinning at 0.5 gives about -0.06.
            float angleDiff = Mathf.DeltaAngle(angleToTargetDir, (Mathf.Atan2(this.transform.forward.z, this.transform.forward.x) * Mathf.Rad2Deg));
            float torque = Mathf.Clamp(angleDiff / 45f - rigidBody.angularVelocity.y, -0.8f, 0.8f);
            if(statham) torque *= 100;
            rigidBody.AddTorque(this.transform.up * torque);
            // The car counts as stuck when it is trying to drive forward yet moved under 0.01
            // units since the last step. Once that lasts past backupStart, it reverses for 0.25–1
            // s, starting from a standstill.
            if (velocity > 0 && (prevPos - transform.localPosition).magnitude < 0.01f) {
                stuckTime += Time.deltaTime;
                if (stuckTime > backupStart) {
                    backTime = UnityEngine.Random.Range(0.25f, 1.0f);
                    velocity = 0;
                }
            }
            else {
                sparkCooldown -= Time.deltaTime;

                // Sparks appear only when all of these hold: speed above half the forward limit,
                // the car on screen, a "sparker" child present and the cooldown expired. Each
                // burst is parented to that child, destroyed after 5 s and followed by a 2–15 s
                // wait.
                if(velocity > (maxForwardVelocity / 2) && renderer.isVisible && sparker != null && sparkCooldown < 0) {
                    ParticleSystem sparkInstance = Instantiate(sparksGO);
                    sparkInstance.transform.parent = sparker;
                    sparkInstance.transform.localPosition = Vector3.zero;
                    sparkInstance.transform.localRotation = Quaternion.identity;
                    sparkCooldown = UnityEngine.Random.Range(2f, 15f);
                    GameObject.Destroy(sparkInstance.gameObject, 5);
                }
                stuckTime = 0;
                // A new target is chosen on getting within 0.75 units of the old one, or when its
                // 5–10 s timer runs out.
                if (dir.magnitude < 0.75f || targetTime < 0)
                    newTarget();
            }
        }

        // The clamped speed overwrites the body's velocity along its facing every step, so
        // collisions affect driving speed only through OnCollisionStay.
        velocity = Mathf.Clamp(velocity, -maxBackwardVelocity, maxForwardVelocity);
        rigidBody.velocity = transform.forward * velocity;
        prevPos = transform.localPosition;
    }

    /// <summary>
    /// While touching something, caps the internal speed at 1.2 times the speed physics actually
    /// left the body with, so a blocked car does not keep building speed. Example: an actual speed
    /// of 0.2 gives a cap of 0.24.
    /// </summary>
    void OnCollisionStay() {
        float maxVelocity = rigidBody.velocity.magnitude * 1.2f;
        velocity = Mathf.Clamp(velocity, -1 * maxVelocity, maxVelocity);
    }

    void OnCollisionEnter(Collision collision) {
        // A relative impact speed above 1.3 posts the large bump sound and one above 0.7 posts the
        // small one. Softer touches post nothing.
        var speedChange = collision.relativeVelocity.magnitude;
        if (speedChange > 1.3f)
        {
            Fabric.EventManager.Instance.PostEvent(bumpLargeSound.name, gameObject);
        }
        else if (speedChange > 0.7f)
        {
            Fabric.EventManager.Instance.PostEvent(bumpSmallSound.name, gameObject);
        }
    }

    private void newTarget() {
        // Targets stay 0.5 units inside each floor edge. Choosing one also resets the stuck
        // counter and allows 5–10 s to reach it.
        targetPosition = new Vector3(UnityEngine.Random.Range(-bumperCars.xSize / 2 + 0.5f, bumperCars.xSize / 2 - 0.5f), 0,
                                         UnityEngine.Random.Range(-bumperCars.zSize / 2 + 0.5f, bumperCars.zSize / 2 - 0.5f));
        targetTime = UnityEngine.Random.Range(5f, 10f);
        stuckTime = 0;
    }

    protected void LateUpdate() {
        // Keeps only yaw and pins height to 0, then clamps the car to 0.1 units inside the floor,
        // undoing any tilt or push-out from collisions.
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -bumperCars.xSize / 2 + 0.1f, bumperCars.xSize / 2 - 0.1f),
                                        0, Mathf.Clamp(transform.localPosition.z, -bumperCars.zSize / 2 + 0.1f, bumperCars.zSize / 2 - 0.1f));
    }
}
