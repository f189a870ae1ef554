using UnityEngine;

// Shown on segments that rotate the cars (spinning coasters): turns its arrow by the segment's car rotation angle.
public class TrackSegmentRotationIndicator : MonoBehaviour {
	public Transform arrow;

	private TrackSegment4 trackSegment;
	private int shownAngle;

	public void setTrackSegment(TrackSegment4 trackSegment) {
		this.trackSegment = trackSegment;
		this.showAngle();
	}

	private void Update() {
		if (this.trackSegment != null && this.trackSegment.specialValueCarRotationAngle != this.shownAngle) {
			this.showAngle();
		}
	}

	private void showAngle() {
		this.shownAngle = this.trackSegment.specialValueCarRotationAngle;
		if (this.arrow != null) {
			this.arrow.localRotation = Quaternion.Euler(0f, this.shownAngle, 0f);
		}
	}
}
