using UnityEngine;

// The station segment of a tracked ride: a straight piece where trains stop to load and unload. Stations start a
// block and trains are spawned in them; each one puts a platform block on its tile for entrances and exits to join.
public class Station : Straight4 {
	[SerializedReference]
	public TrackedRideStationController stationController;

	public StationPlatform stationPlatformBlock { get; private set; }

	public override void Initialize() {
		base.Initialize();

		if (this.track == null || this.track.TrackedRide == null) {
			return;
		}

		if (this.stationPlatformBlock != null) {
			this.stationPlatformBlock.Kill();
		}

		Vector3 direction = this.getTangentPoint(0.5f);
		direction.y = 0f;
		this.stationPlatformBlock = Instantiate(this.track.TrackedRide.meshGenerator.stationPlatformGO);
		this.stationPlatformBlock.transform.parent = this.transform;
		this.stationPlatformBlock.transform.position = this.getPoint(0.5f).RoundToTile();
		this.stationPlatformBlock.transform.forward = direction;
		this.stationPlatformBlock.isPreview = this.isPreview;
		this.stationPlatformBlock.dontRegisterBlock = this.isPreview;
		this.stationPlatformBlock.attraction = this.track.TrackedRide;
		this.stationPlatformBlock.trackSegment = this;
		this.stationPlatformBlock.Initialize();
	}

	// a station added to or removed from the track changes which stations form one station block
	public override void onAddedToTrack() {
		base.onAddedToTrack();
		this.track.assignStationControllers();
	}

	public override void onRemovedFromTrack() {
		base.onRemovedFromTrack();
		this.track.assignStationControllers();
	}

	// stations move unpowered trains in and out at the speed of the lift hills
	public override float getAcceleration() {
		if (this.track.TrackedRide.isPowered) {
			return 0f;
		}
		return this.track.TrackedRide.liftSpeed;
	}

	// trains queueing in a station move up behind each other (in continuous circuit mode they keep their distance by
	// themselves); only the last segment of a station holds a train while the block ahead is taken
	public override float getMaxSpeed(Train train, int trackSegmentIndex) {
		if (this.track.TrackedRide.operationMode != TrackedRide.OperationMode.BLOCK_SECTIONED_MODE
			|| this.track.trackSegments[this.track.getNextSegmentIndex(trackSegmentIndex)] is Station) {
			return float.PositiveInfinity;
		}
		return base.getMaxSpeed(train, trackSegmentIndex);
	}

	public override bool isBlockSegment() {
		return true;
	}

	public override bool isSpawnSegment() {
		return true;
	}

	protected override void onKill() {
		base.onKill();

		if (this.stationPlatformBlock != null) {
			this.stationPlatformBlock.Kill();
		}
	}
}
