/*
 * Runs a log flume boat that plays an idle sound while entering a station and the ride's running
 * loop after leaving it, and drives its speed toward the ride's target velocity.
 */
using UnityEngine;
using Fabric;

public class LogFlumeTrain : Train {
	public FabricEvent bumpSmallSound;
	public FabricEvent bumpLargeSound;
	public FabricEvent idleSound;

	override protected void setRunningSound() {
		switch(state) {
		case State.ENTERING_STATION:
			EventManager.Instance.PostEvent(idleSound.name, gameObject);
			EventManager.Instance.PostEvent(track.TrackedRide.runloopSound.name, EventAction.StopSound, gameObject);
			break;
		case State.LEAVING_STATION:
			EventManager.Instance.PostEvent(idleSound.name, EventAction.StopSound, gameObject);
			EventManager.Instance.PostEvent(track.TrackedRide.runloopSound.name, gameObject);
			break;
		default:
			base.setRunningSound();
			break;
		}
	}

	override protected float addPoweredAcceleration() {
		float target = track.TrackedRide.targetVelocity;
		// Below target it returns the target velocity itself as acceleration; above it, speed
		// decays by 40% of the current velocity.
		if (velocity<target) {
			return target;
		}
		return -velocity*0.4f;
	}
}
