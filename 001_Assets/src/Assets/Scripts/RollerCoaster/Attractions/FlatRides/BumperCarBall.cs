/*
 * Keeps a ball on the bumper-car floor. Each physics step adds a tiny horizontal pull toward the
 * ride's centre. After each frame, its position is clamped so the sphere stays inside the floor
 * edges and between resting height and 1 unit up.
 */
using UnityEngine;
using System;

public class BumperCarBall : MonoBehaviour {

    [NonSerialized]
    public BumperCars bumperCars;

    private SphereCollider sphereCollider;
    private Rigidbody rigidBody;

    void Awake() {
        sphereCollider = GetComponent<SphereCollider>();
        rigidBody = GetComponent<Rigidbody>();
    }

    protected void FixedUpdate() {
        Vector3 vectorTo = (bumperCars.transform.position - this.transform.position);
        // Height is dropped before normalizing, so the 0.001-per-step pull is purely horizontal.
        vectorTo.y = 0;
        vectorTo.Normalize();
        rigidBody.velocity += vectorTo * 0.001f;
    }

    protected void LateUpdate() {
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, -bumperCars.xSize / 2 + sphereCollider.radius, bumperCars.xSize / 2 - sphereCollider.radius),
                                        Mathf.Clamp(transform.localPosition.y, sphereCollider.radius, 1f),
                                        Mathf.Clamp(transform.localPosition.z, -bumperCars.zSize / 2 + sphereCollider.radius, bumperCars.zSize / 2 - sphereCollider.radius));
    }
}
