// Lanes of a track segment as getPoint(t, lane) takes them: 0 is the center line, lanes 1.. are TrackedRide.laneOffsets.
public static class RailId {
	public const int Center = 0;
}
