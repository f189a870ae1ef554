using Parkitect.UI;
using UnityEngine;

// Put by the track builder on the test train that runs while a coaster is being edited: draws its cars in the ghost
// material and, if wanted, shows the train's current speed in a label floating above it.
public class GhostTrainControl : MonoBehaviour {
	public Material ghostMaterial;

	private Train train;
	private CoasterStatLabel statLabel;

	private void Start() {
		train = GetComponent<Train>();
		foreach (Car car in train.cars) {
			Utility.turnIntoMaterial(car.transform, ghostMaterial);
		}
	}

	public void showStats(bool show) {
		if (show && statLabel == null) {
			statLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.coasterStatLabelGO);
		} else if (!show && statLabel != null) {
			Destroy(statLabel.gameObject);
			statLabel = null;
		}
	}

	private void Update() {
		if (statLabel == null || train == null || train.cars.Count == 0) {
			return;
		}
		statLabel.transform.position = train.cars[0].transform.position + Vector3.up * 0.5f;
		statLabel.text.text = TextUtility.formatVelocity(train.velocity, 1);
	}

	private void OnDestroy() {
		showStats(false);
	}
}
