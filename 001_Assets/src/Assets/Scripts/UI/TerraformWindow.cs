/*
 * Hides the buy-land tab button while in the scenario editor.
 */
using UnityEngine;

public class TerrafomWindow : MonoBehaviour {
	public GameObject buyLandTabButton;

	private void Awake() {
		if (GameController.Instance.isInScenarioEditor) {
			this.buyLandTabButton.SetActive(false);
		}
	}
}
