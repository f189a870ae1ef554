/*
 * Debug behaviour that spins this object around the up axis every frame and, once the on-screen
 * start button is pressed, also turns the child's yaw toward 45 degrees.
 */
using UnityEngine;

public class Test : MonoBehaviour {

    public Transform child;

    bool rot;

    private void Update() {
        transform.Rotate(Vector3.up, 80.0f * Time.deltaTime);

        if(rot) {
            float target = 45f;
            Vector3 a = child.eulerAngles;
            float speed = 80f;
            float dar = Mathf.DeltaAngle(a.y, target);
            // A negative shortest difference doubles the speed to 160 degrees per second; for
            // example, current yaw 90 gives -45.
            if(dar < 0f) {
                speed += 80f;
            }
            a.y = Mathf.MoveTowardsAngle(a.y, target, speed * Time.deltaTime);
            child.eulerAngles = a;
        }
    }

    private void OnGUI() {
        if(GUILayout.Button("start")) {
            rot = true;
        }
    }
}
