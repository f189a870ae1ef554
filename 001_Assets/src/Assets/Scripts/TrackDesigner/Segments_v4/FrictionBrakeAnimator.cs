/*
 * Moves two brake pad objects along their local x axis in response to a track segment's car
 * events. The pads go to x = 0 when a train's first car enters and back to ±0.013 when its last
 * car leaves. The closed flag stops repeated events from restarting a move, and each new move
 * first stops any running one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrictionBrakeAnimator : MonoBehaviour {
	private GameObject leftBrake, rightBrake;
	private bool closed = true;

	private const float closeDistance = 0.013f;

	/// <summary>
	/// Shifts the pads apart by closeDistance each, so they start in the closed state, then
	/// subscribes to the segment's car events. A second call subscribes again.
	/// </summary>
	public void setBrakeGameObjects (TrackSegment4 trackSegment, GameObject leftBrake, GameObject rightBrake) {
		this.leftBrake = leftBrake;
		this.rightBrake = rightBrake;

		leftBrake.transform.Translate(-closeDistance, 0f, 0f);
		rightBrake.transform.Translate(closeDistance, 0f, 0f);

		trackSegment.OnCarEnters += this.onCarEnters;
		trackSegment.OnCarLeaves += this.onCarLeaves;
	}

	public void onCarEnters (Train train, int carNumber) {
		if (carNumber == 0) {
			if (this.closed) {
				this.StopAllCoroutines();
				this.StartCoroutine(this.animateDistance(0f));
			}
			this.closed = false;
		}
	}

	public void onCarLeaves (Train train, int carNumber) {
		// The last car has index Count - 1, so the pads move back only after the whole train has
		// passed.
		if (carNumber == train.cars.Count - 1) {
			if (!this.closed) {
				this.StopAllCoroutines();
				this.StartCoroutine(this.animateDistance(closeDistance));
			}
			this.closed = true;
		}
	}

	private IEnumerator animateDistance (float distance) {
		if (this.leftBrake == null || this.rightBrake == null) {
			yield break;
		}
		Vector3 leftBrakePosition = this.leftBrake.transform.localPosition;
		Vector3 rightBrakePosition = this.rightBrake.transform.localPosition;

		float t = 0f;
		// t grows by five per second, so a move lasts about 0.2 seconds. Each frame lerps from the
		// already moved position, which eases out, and t = 1 lands exactly on the target.
		while (t < 1f) {
			t = Mathf.Clamp01(t + Time.deltaTime * 5f);
			leftBrakePosition.x = Mathf.Lerp(leftBrakePosition.x, -distance, t);
			rightBrakePosition.x = Mathf.Lerp(rightBrakePosition.x, distance, t);
			this.leftBrake.transform.localPosition = leftBrakePosition;
			this.rightBrake.transform.localPosition = rightBrakePosition;
			yield return null;
		}
	}
}
