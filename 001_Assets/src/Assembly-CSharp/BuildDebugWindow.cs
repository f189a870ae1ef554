/*
 * Debug window that deletes the object under the mouse when the right button is released,
 * raycasting only against layers 9, 14 and 16.
 */
using UnityEngine;

public abstract class BuildDebugWindow : DebugWindow {

    private int removableMask;

	protected BuildDebugWindow() {
		
	}

	protected override void Awake() {
		base.Awake();

		// The mask is 2^9 + 2^14 + 2^16 = 512 + 16384 + 65536 = 82432.
		removableMask = 0 | (1 << 9) | (1 << 14) | (1 << 16);
	}

    private void Update () {
        if (Input.GetMouseButtonUp(1)) {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, removableMask)) {
                GameObject colliderGO = hit.collider.gameObject;
                Block b = colliderGO.GetComponent<Block>();
                if (b != null) {
                    // A Block that refuses destruction stops the removal; anything else is killed
                    // through its SerializedMonoBehaviour when it has one, otherwise destroyed
                    // directly.
                    if (!b.canBeDestroyed()) {
                        return;
                    }
                }
                SerializedMonoBehaviour smb = colliderGO.GetComponent<SerializedMonoBehaviour>();
                if (smb != null) {
                    smb.Kill();
                } else {
                    GameObject.Destroy(colliderGO);
                }
            }
        }
    }
}
