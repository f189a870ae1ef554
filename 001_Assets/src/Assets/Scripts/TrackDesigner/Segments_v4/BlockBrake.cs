/*
 * Brake that marks a block section and can act as a spawn segment. Its speed cap applies only when
 * the UI's trim-brake option is on.
 */
using UnityEngine;

public class BlockBrake : Brake {
	[Serialized]
	protected bool hasSpeedLimit = false;

	/// <summary>
	/// Infinity makes Brake.getMaxSpeed fall back to the straight segment's own limit when the trim
	/// option is off.
	/// </summary>
	protected override float getSpeedLimit () {
		if (!this.hasSpeedLimit) {
			return Mathf.Infinity;
		}
		return base.getSpeedLimit();
	}

	/// <summary>
	/// Gives no acceleration on powered rides; otherwise it pushes at the ride's lift speed.
	/// </summary>
	public override float getAcceleration () {
		if (this.track.TrackedRide.isPowered) {
			return 0f;
		}

		return this.track.TrackedRide.liftSpeed;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI) {
		base.applySettingsFromUI(settingsUI);

		if (settingsUI is BlockBrakeSettingsUI) {
			BlockBrakeSettingsUI blockSettingsUI = (BlockBrakeSettingsUI)settingsUI;
			this.maxSpeed = blockSettingsUI.maxSpeed;
			this.hasSpeedLimit = blockSettingsUI.actAsTrimBrake;
		}
	}

	/// <summary>
	/// Returns null when there is no settings prefab. The prefab must be a BlockBrakeSettingsUI, or
	/// the cast throws.
	/// </summary>
	public override SegmentSettingsUI loadSettingsToUI () {
		if (this.segmentSettingsUIGO == null) {
			return null;
		}
		BlockBrakeSettingsUI settings = (BlockBrakeSettingsUI)UnityEngine.MonoBehaviour.Instantiate(this.segmentSettingsUIGO);
		settings.maxSpeed = this.maxSpeed;
		settings.actAsTrimBrake = this.hasSpeedLimit;

		return settings;
	}

	public override bool isBlockSegment () {
		return true;
	}

	public override bool enforcesBlockSectionedMode () {
		return true;
	}

	public override bool isSpawnSegment () {
		return true;
	}
}
