// A block on the way into an attraction (its queue tiles and its entrance): guests on it queue for that station.
public interface PathToAttraction
{
    int distanceToEntrance { get; }

    StationController getStationController();
}
