/*
 * Lets the player lift a person, carry them under the mouse and drop them with a left click.
 * Creating the tool runs Awake, which releases the camera lock and registers the tool with
 * GameController. pickUpPerson switches the person to PickedUpBehaviour, records where they stood
 * and subscribes to their death so the tool is removed with them. Each Update raycasts from the
 * cursor and places the person just above the hit point. A click dispatches the person there. Any
 * other way the tool ends goes through cleanUp, which returns a still-held person to where they
 * were taken from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PersonPickUpTool : MonoBehaviour, IMouseTool {
    public GameObject clawGO;
    public Person pickedUpPerson { get; private set; }
    private Vector3 pickedUpFrom;
    private GameObject clawInstance;

    private List<VerletParticle> ropeParticles = new List<VerletParticle>();
    private Vector3 ropeDampening = new Vector3(0.88f, 0.92f, 0.88f);
    private const int ropeParticlesCount = 10;
    private const float ropeLength = 0.6f;
    private const float ropeLinkDistance = 0.060f;

    private class VerletParticle {
        public Vector3 position;
        public Vector3 previousPosition;
        public Vector3 acceleration;
        public bool isFixed;
    }

    public static PersonPickUpTool Instance {
        get {
            // Every read instantiates a new copy of the prefab, and that copy's Awake registers it
            // as the active mouse tool, so keep the returned reference rather than reading this
            // property again.
            return (PersonPickUpTool) Instantiate(ScriptableSingleton<AssetManager>.Instance.personPickUpToolGO);
        }
    }

    public void onMouseToolEnable() {
        if (canEscapeMouseTool()) {
            EscapeHierarchy.Instance.push(removeMouseTool);
        }
    }

    public void onMouseToolDisable() {
        // The escape handler is taken off before Kill so a later escape press does not call
        // removeMouseTool on a tool that is being destroyed.
        EscapeHierarchy.Instance.remove(removeMouseTool);
        Kill();
    }

    public void onMouseToolRemove() {
    }

    public virtual bool canEscapeMouseTool() {
        return true;
    }

    public GameController.GameFeature getDisallowedFeatures() {
        // While this tool is active, the Picking feature is disabled in GameController.
        return GameController.GameFeature.Picking;
    }

    private void removeMouseTool() {
        GameController.Instance.removeMouseTool(this);
    }

    private void Awake() {
        // Releases any camera follow target so the camera does not move while a person is carried.
        GameController.Instance.cameraController.lockOnto(null);
        GameController.Instance.enableMouseTool(this);
    }

    private void Update() {
        if (pickedUpPerson == null) {
            return;
        }

        Vector3 targetPosition = Vector3.zero;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit info = new RaycastHit();
        // Layer bit 9 is always tested; bits 12 and 4 are added only when the park is not in
        // underground mode.
        int layerMask = 512;
        if (!GameController.Instance.park.isInUndergroundMode()) {
            layerMask |= 4096;
            layerMask |= 16;
        }
        if (Physics.Raycast(ray, out info, float.PositiveInfinity, layerMask)) {
            // If the ray hits nothing, targetPosition stays at Vector3.zero, so the person is
            // placed at (0, 0.2, 0).
            targetPosition = info.point;
        }
        // The position is updated before the UI check, so the person keeps following the cursor
        // while it is over UI, but clicks there do not drop them.
        pickedUpPerson.setPosition(targetPosition + Vector3.up * 0.2f);

        if (UIUtility.isMouseOverUIElement()) {
            return;
        }

        if (Input.GetMouseButtonDown(0)) {
            // Drops at the current position, which already includes the 0.2 lift. dropAt clears
            // pickedUpPerson, so the cleanUp run by OnDestroy does not send the person back to
            // their start.
            dropAt(pickedUpPerson.transform.position);
            Destroy(gameObject);
        }
    }

    private void verlet() {
        float deltaTime = 1.0f / 30.0f;

        //calculate new particle velocities and positions
        for (int i = 0; i < ropeParticles.Count; i++) {
            VerletParticle particle = ropeParticles[i];
            Vector3 newSpeed = particle.position - particle.previousPosition;
            particle.previousPosition = particle.position;
            particle.position += Vector3.Scale(newSpeed, ropeDampening) + particle.acceleration * deltaTime * deltaTime;
        }

        //relax the constraints
        for (int i = 0; i < 20; i++) {
            for (int j = 0; j < ropeParticles.Count - 1; j++) {
                VerletParticle first = ropeParticles[j];
                VerletParticle second = ropeParticles[j + 1];
                float firstweight = first.isFixed ? 0 : 1;
                float secondweight = second.isFixed ? 0 : 1;

                float totalweight = firstweight + secondweight;
                if (totalweight == 0) {
                    continue;
                }

                Vector3 delta = first.position - second.position;
                float deltaLength = delta.magnitude;
                float diff = deltaLength - ropeLinkDistance;
                Vector3 newDiff = delta.normalized * diff;

                first.position -= newDiff * firstweight / totalweight;
                second.position += newDiff * secondweight / totalweight;
            }
        }
    }

    private void OnDestroy() {
        GameController.Instance.removeMouseTool(this);
        cleanUp();
    }

    private void Kill() {
        // Destroy only takes effect at the end of the frame, so cleanUp runs first while the held
        // person is still set.
        Destroy(gameObject);
        cleanUp();
    }

    private void cleanUp() {
        // A person still held when the tool ends is returned to the spot they were picked up from,
        // which cancels the carry.
        if (pickedUpPerson != null) {
            dropAt(pickedUpFrom);
        }
        if (clawInstance != null) {
            Destroy(clawInstance);
        }
    }

    public void pickUpPerson(Person person) {
        if (pickedUpPerson != null) {
            // Picking a second person while holding one puts the first back where it came from
            // before the fields are overwritten.
            dropAt(pickedUpFrom);
        }

        pickedUpPerson = person;
        // Sets the person upright while they hang from the cursor.
        pickedUpPerson.transform.up = Vector3.up;
        pickedUpFrom = person.transform.position;

        pickedUpPerson.instantlyChangeBehaviour<PickedUpBehaviour>();
        // If the held person is killed, the tool removes itself. dropAt unsubscribes again, so
        // each pickup adds exactly one handler.
        pickedUpPerson.OnKilled += removeMouseTool;
    }

    private void dropAt(Vector3 position) {
        // Clearing velocity keeps the person from carrying movement into TerrainTraversalBehaviour
        // after the drop.
        pickedUpPerson.velocity = Vector3.zero;
        pickedUpPerson.setPosition(position);
        pickedUpPerson.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
        pickedUpPerson.OnKilled -= removeMouseTool;

        pickedUpPerson = null;
    }
}
