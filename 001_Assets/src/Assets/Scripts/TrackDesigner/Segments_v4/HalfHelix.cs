/*
 * Builds a 180-degree turn from two quarter-circle Bezier curves, turning to the side given by the
 * sign of angle and changing height along the way. The radius grows with the ride's minimum
 * half-helix size and the segment size. The height change comes from the helix settings UI.
 */
using UnityEngine;

public class HalfHelix : TrackSegment4 {
	public HelixSettingsUI segmentSettingsUIGO;
	[System.NonSerializedAttribute]
	[Serialized]
	public float angle = 0f;
	
	[System.NonSerializedAttribute]
	[Serialized]
	protected float deltaHeight = 0;

	protected override void initiate(TrackSegment4 previousSegment) {
		// A zero deltaHeight is replaced by the negated ride default, so the helix descends.
		if (this.deltaHeight == 0) {
			this.deltaHeight = -this.track.TrackedRide.halfHelixDeltaHeightChange;
		}

		// Reduces to minHalfHelixSize + size / 2. With a minimum of 2 and size 2 the radius is 3
		// horizontal units.
		float fullSize = 1 + (this.track.TrackedRide.minHalfHelixSize - 1) + this.size / 2f;
		float lengthMult = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 direction = previousSegment.getHorizontalDirection();
		Vector3 helixSidePerp = Vector3.Cross(Vector3.up, direction).normalized * Mathf.Sign(this.angle);
		float distance = fullSize * lengthMult;

		// curve1 starts from curve0's raised end and adds deltaHeight again, so the whole helix
		// changes height by twice deltaHeight: -1 ends 2 lower. Putting half a step on the inner
		// handles spreads the climb.
		CubicBezier curve0 = this.getQuarterCircle(previousSegment.getEndpoint(), direction * distance, helixSidePerp * distance);
		curve0.p2.y += this.deltaHeight / 2f;
		curve0.p3.y += this.deltaHeight;

		CubicBezier curve1 = this.getQuarterCircle(curve0.p3, helixSidePerp * distance, -direction * distance);
		curve1.p1.y += this.deltaHeight / 2f;
		curve1.p2.y += this.deltaHeight;
		curve1.p3.y += this.deltaHeight;

		this.addCurve(curve0);
		this.addCurve(curve1);
	}

	/// <summary>
	/// Runs from start around the corner start + horizontalDirection to corner +
	/// orthogonalDirection. Each handle sits 0.5519 of the way to the corner, the usual factor for
	/// a near-circular cubic arc.
	/// </summary>
	private CubicBezier getQuarterCircle (Vector3 start, Vector3 horizontalDirection, Vector3 orthogonalDirection) {
		CubicBezier curve = new CubicBezier();

		curve.p0 = start;
		Vector3 middle = curve.p0 + horizontalDirection;
		curve.p1 = curve.p0 + (middle - curve.p0) * 0.55191502449f;
		curve.p3 = middle + orthogonalDirection;
		curve.p2 = curve.p3 - (curve.p3 - middle) * 0.55191502449f;

		return curve;
	}

	public override bool canBuild(TrackSegment4 previousSegment) {
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f) {
			return false;
		}

		return true;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.specialSegmentSettings.curveAngle;
	}

	/// <summary>
	/// Returns null on rides that cannot curve up, so no helix settings are shown there.
	/// </summary>
	public override SegmentSettingsUI loadSettingsToUI () {
		if (!this.track.TrackedRide.canCurveUp) {
			return null;
		}

		HelixSettingsUI settings = (HelixSettingsUI)UnityEngine.MonoBehaviour.Instantiate(this.segmentSettingsUIGO);
		settings.deltaHeight = this.deltaHeight;
		return settings;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI) {
		if (settingsUI is HelixSettingsUI) {
			HelixSettingsUI helixSettingsUI = (HelixSettingsUI)settingsUI;
			this.deltaHeight = helixSettingsUI.deltaHeight;
		}
	}
}
