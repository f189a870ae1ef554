/*
 * Straight segment that caps train speed at maxSpeed and plays the ride's brake release sound as
 * cars leave. The cap travels to and from the editor through BrakeSettingsUI.
 */
using UnityEngine;

public class Brake : Straight4 {
	public BrakeSettingsUI segmentSettingsUIGO;

	[Serialized]
	protected float maxSpeed = 10f / 3.6f;	// Measured in m/s

	/// <summary>
	/// Takes the lower of this brake's limit and the straight segment's own limit. The default of
	/// 10 km/h is about 2.78 m/s.
	/// </summary>
	public override float getMaxSpeed (Train train, int trackSegmentIndex) {
		return Mathf.Min(this.getSpeedLimit(), base.getMaxSpeed(train, trackSegmentIndex));
	}

	protected virtual float getSpeedLimit () {
		return this.maxSpeed;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI) {
		base.applySettingsFromUI(settingsUI);

		if (settingsUI is BrakeSettingsUI) {
			BrakeSettingsUI brakeSettingsUI = (BrakeSettingsUI)settingsUI;
			this.maxSpeed = brakeSettingsUI.maxSpeed;
		}
	}

	public override SegmentSettingsUI loadSettingsToUI () {
		BrakeSettingsUI settings = (BrakeSettingsUI)UnityEngine.MonoBehaviour.Instantiate(this.segmentSettingsUIGO);
		settings.maxSpeed = this.maxSpeed;
		return settings;
	}

	public override void onCarLeaves(Train train, int carNumber) {
		base.onCarLeaves(train, carNumber);

		// Only the leading car (index 0) of a non-preview train triggers the sound, so it plays
		// once per train.
		if (carNumber == 0 && !train.isPreview) {
			Fabric.EventManager.Instance.PostEvent(this.track.TrackedRide.brakeReleaseSound.name, Fabric.EventAction.PlaySound, this.gameObject);
		}
	}

}
