/*
 * Keeps an object floating on the water surface of the land patch under it. Its height is updated
 * each frame, but only while it is visible.
 */
using UnityEngine;

public class WaterFloater : MonoBehaviour {

    private Vector3 position;
    private SerializedMonoBehaviour smb;
    private LandPatch landPatch;

    private void Awake() {
        smb = GetComponentInParent<SerializedMonoBehaviour>();
    }

    private void Start() {
        landPatch = GameController.Instance.park.getTerrain(transform.position);
        // The component removes itself when there is no patch here or the parent object is marked
        // not to be serialized.
        if(landPatch == null || (smb != null && smb.dontSerialize)) {
            Destroy(this);
            return;
        }

        // Starts disabled; OnBecameVisible turns it on again, which needs a renderer on this
        // object.
        OnBecameInvisible();
    }

    void Update() {
        updateOffset();
    }
    
    private void updateOffset() {
        position = transform.position;
        // Height is the patch's water level plus the wave offset at this spot, plus a tiny lift.
        position.y = landPatch.WaterHeight + Utility.getWaveOffset(position) + 0.0001f;
        transform.position = position;
    }

    private void OnBecameVisible() {
        if(landPatch == null) {
            return;
        }

        enabled = true;
        updateOffset();
    }

    private void OnBecameInvisible() {
        enabled = false;
    }
}
