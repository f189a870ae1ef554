using System.Collections.Generic;

/// <summary>
/// A pathfinding search that is run by the PathfindingScheduler when there's time for it.
/// </summary>
public class PathfindingSchedulerJob
{
    public delegate void OnCompletedHandler(List<Pathfinding.PathNode> path);

    public Pathfinding pathfinding { get; private set; }

    private OnCompletedHandler onCompleted;

    public PathfindingSchedulerJob(Pathfinding pathfinding, OnCompletedHandler onCompleted)
    {
        this.pathfinding = pathfinding;
        this.onCompleted = onCompleted;
    }

    public void run()
    {
        pathfinding.run();
        if (onCompleted != null)
            onCompleted(pathfinding.path);
    }
}
