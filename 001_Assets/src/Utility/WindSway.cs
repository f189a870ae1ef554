/*
 * Tilts an object with a small sine-based wind sway plus a damped, spring-like response to
 * shockwaves. Both are applied as a rotation on top of the rotation captured in Awake.
 */
using UnityEngine;

public class WindSway : MonoBehaviour {

	public Vector3 shockwaveVelocity { get; set; }

	Vector3 wind;

	Quaternion startRotation;
    Vector3 shockwaveAcc = Vector3.zero;

    void Awake()
    {
        startRotation = transform.rotation;
    }
    void Update()
    {
        // Uses unscaled time capped at 0.1 s, so the sway ignores time scale and a long frame
        // cannot kick the spring.
        float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);

        //Shockwave effect
        Vector3 shockwaveAccVector = ShockwaveController.Instance.getAccelerationVector(transform.position);
        if (shockwaveAccVector != Vector3.zero)
        {
            shockwaveVelocity += shockwaveAccVector;
            shockwaveAcc = shockwaveVelocity;
        }

        Vector3 v = Vector3.zero - shockwaveVelocity;
        shockwaveVelocity *= 0.99f;

        shockwaveAcc *= 0.95f;

        v = Vector3.zero - shockwaveVelocity;

        float magnitude = v.magnitude;

        //Movement towards the desired velocity, without overshoot
        if (magnitude > 0.05f)
        {
            // Pulls the offset back toward zero, easing off near the 0.05 dead zone. A magnitude
            // of 0.1 gives half strength.
            shockwaveAcc += v.normalized * (Mathf.Min(1f, 1f / magnitude)) * (1 - 0.05f / magnitude) * 20f * dt;
            shockwaveAcc = Vector3.ClampMagnitude(shockwaveAcc, 3f);
        }

        shockwaveVelocity += shockwaveAcc * dt;

		//Wind effect (pseudonoise)
		wind.x = Mathf.Sin (transform.position.x / 2.0f + (Time.time / 3.0f)) * 0.03f;
		wind.z = Mathf.Sin (transform.position.z / 2.0f + (Time.time / 3.0f) * Mathf.PI / 2.0f) * 0.03f;
		transform.rotation = Quaternion.FromToRotation (Vector3.up, shockwaveVelocity + wind + Vector3.up) * startRotation;

    }
}
