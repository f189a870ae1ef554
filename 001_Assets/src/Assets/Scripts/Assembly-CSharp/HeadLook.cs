/*
 * Drives a person's head animation so it glances at nearby interesting objects. Every 5 to 15
 * seconds, LateUpdate may drop the current target and asks findNewLookAtTarget for one. Each frame
 * it smooths a body-relative rotation toward that target, or toward straight ahead, and writes it
 * to the animator. Coroutines fade the head layer weight in and out, visibility callbacks pause
 * the component off screen, and Kill fades out before removing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HeadLook : MonoBehaviour {
    private Person person;
    private Vector3 currentLookAt;
    private Quaternion currentRotation;
    private int headLayerIndex;
    private bool isTracking;
    private bool isKilled;

    private const float fovAngleLimit = 75.0f;
    private const float lookRadius = 5.0f;

    private List<VisuallyInterestingObject> nearbyObjects = new List<VisuallyInterestingObject>();
    private VisuallyInterestingObject lookAtLockedOn;
    private float remainingLockTimeCountdown;

    private void Awake() {
        person = gameObject.GetComponentInParent<Person>();
        headLayerIndex = person.animator.GetLayerIndex("Head Layer");
        currentLookAt = person.head.transform.position + person.transform.forward;
        Vector3 direction = currentLookAt - person.head.transform.position;
        currentRotation = Quaternion.LookRotation(direction, Vector3.Cross(person.transform.forward, Vector3.down));
        person.animator.SetFloat(Person.animationParamHeadVertical, 0.0f);
        person.animator.SetFloat(Person.animationParamHeadHorizontal, 0.0f);
        if (!person.isVisible) {
            OnBecameInvisible();
        }
    }

    public void Kill() {
        StartCoroutine(stopAndKill());
    }

    private void findNewLookAtTarget() {
        VisuallyInterestingObjectsManager.Instance.getNearbyObjects(nearbyObjects, person.transform.position, lookRadius, 5);
        if (nearbyObjects.Count <= 0) {
            return;
        }
        for (int i = 0; i < nearbyObjects.Count; i++) {
            Vector3 direction = nearbyObjects[i].transform.position - person.head.transform.position;
            if (Vector3.Angle(person.transform.forward, direction) > fovAngleLimit) {
                continue;
            }
            // A candidate only replaces a current lock of equal or higher value. The random test
            // then accepts it with a chance equal to its value, e.g. 0.3 passes about 30% of the
            // time. The first accepted object wins; if none passes, the lock is unchanged.
            if (lookAtLockedOn != null && lookAtLockedOn.value > nearbyObjects[i].value) {
                continue;
            }
            if (Random.value > nearbyObjects[i].value) {
                continue;
            }
            lookAtLockedOn = nearbyObjects[i];
            break;
        }
    }

    private void LateUpdate() {
        remainingLockTimeCountdown -= Time.deltaTime;
        if (remainingLockTimeCountdown < 0.0f) {
            // One in five expiries clears the lock, so a lower-value object can be picked;
            // otherwise only equal or better ones can replace it.
            if (Random.value < 0.2f) {
                lookAtLockedOn = null;
            }
            findNewLookAtTarget();
            remainingLockTimeCountdown = Random.Range(5.0f, 15.0f);
        }

        Vector3 lookAt = person.head.transform.position + person.transform.forward;
        if (lookAtLockedOn != null) {
            Vector3 direction = lookAtLockedOn.transform.position - person.head.transform.position;
            float angle = Vector3.Angle(person.transform.forward, direction);
            // Comparing the squared length with 5 squared (25) avoids a square root. Returning
            // skips the rotation update for this frame.
            if (angle > fovAngleLimit || direction.sqrMagnitude > lookRadius * lookRadius) {
                lookAtLockedOn = null;
                // will be updated on next call of LateUpdate
                return;
            }
            lookAt = lookAtLockedOn.transform.position;
            Person lookedAtPerson = lookAtLockedOn.GetComponent<Person>();
            if (lookedAtPerson != null) {
                lookAt = lookedAtPerson.head.transform.position;
            }
            // isTracking is set before the coroutine's first yield, so later frames do not start a
            // second fade-in.
            if (!isTracking) {
                StartCoroutine(startTracking());
            }
        }
        else if (isTracking) {
            StartCoroutine(stopTracking());
        }

        Vector3 newCurrentDir = lookAt - person.head.transform.position;
        Quaternion newRotation = Quaternion.LookRotation(newCurrentDir, person.transform.up);
        // Multiplying by the inverse body rotation makes the head rotation relative to the body
        // rather than to the world.
        newRotation = Quaternion.Inverse(person.transform.rotation) * newRotation;

        // tiredness makes look movement slower
        const float baseRotationSpeed = 2.5f;
        const float tiredRotationSpeed = 1.0f;
        // Tiredness 0 gives a speed of 3.5 and tiredness 1 gives 2.5. The Lerp step is deltaTime
        // times that, about 0.058 at 60 frames per second with speed 3.5.
        float rotationSpeed = baseRotationSpeed + (1 - person.Tiredness) * tiredRotationSpeed;

        currentRotation = Quaternion.Lerp(currentRotation, newRotation, Time.deltaTime * rotationSpeed);
        // DeltaAngle(angle, 0) turns an euler angle in 0 to 360 into a signed offset: 350 gives
        // 10, and 10 gives -10.
        person.animator.SetFloat(Person.animationParamHeadVertical, Mathf.DeltaAngle(currentRotation.eulerAngles.y, 0));
        person.animator.SetFloat(Person.animationParamHeadHorizontal, Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0));
    }

    private void OnBecameVisible() {
        if (!isKilled) {
            enabled = true;
        }
    }

    private void OnBecameInvisible() {
        enabled = false;
    }

    private IEnumerator startTracking() {
        isTracking = true;
        float t = 0.0f;
        while (t < 1.0f) {
            // t grows by twice deltaTime, so the fade lasts about half a second. The final
            // SetLayerWeight pins the exact end value.
            t += Time.deltaTime * 2.0f;
            person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(0, 1, t));
            yield return null;
        }
        person.animator.SetLayerWeight(headLayerIndex, 1);
    }

    private IEnumerator stopTracking() {
        isTracking = false;
        float t = 0.0f;
        while (t < 1.0f) {
            t += Time.deltaTime * 2.0f;
            person.animator.SetLayerWeight(headLayerIndex, Mathfx.Hermite(1, 0, t));
            yield return null;
        }
        person.animator.SetLayerWeight(headLayerIndex, 0);
    }

    private IEnumerator stopAndKill() {
        // "re-kill" is not handled
        isKilled = true;
        enabled = false;

        // Coroutines keep running after enabled is set to false, so the fade-out completes before
        // the component is destroyed.
        yield return StartCoroutine(stopTracking());

        Destroy(this);
    }
}
