/*
 * Places a world-space angle slider at the segment end, lying flat, and keeps its angle negated in
 * rotationAngle.
 */
using Parkitect.UI;
using UnityEngine;

public class ChangeCarRotationSettingsUI : SegmentSettingsUI {
	[System.NonSerialized]
	public int rotationAngle;
	
	[UnityEngine.SerializeField]
	private UIBankingAngleSlider angleSlider = null; 
	
	public virtual void Start() {
		angleSlider.angleLimit = 180;

		transform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
		UIWorldSpaceController.Instance.onAddWorldSpaceUI();
		
		transform.position = trackSegment.getEndpoint();
		transform.rotation = Quaternion.LookRotation(Vector3.down, -trackSegment.getHorizontalDirection());

		angleSlider.OnDeltaAngleChanged += onDeltaAngleChanged;
		// Negated to match the sign flip in onDeltaAngleChanged, so reopening shows the stored
		// angle.
		angleSlider.angle = -rotationAngle;
	}

	private void onDeltaAngleChanged (int deltaAngle) {
		rotationAngle = -deltaAngle;
	}
}
