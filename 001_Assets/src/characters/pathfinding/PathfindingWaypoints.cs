/*
 * A* over a ride's waypoint list using indices: costs, parents and closed arrays are indexed like
 * waypoints.waypoints. Each loop picks the open index with the lowest cost plus straight-line
 * distance to the target, closes it and relaxes its connections. When the target is picked, the
 * parent chain is walked into world positions through the waypoints' transform.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* search over a ride's waypoint graph. The found world positions are stored from the target (index 0) back to
/// the start waypoint (last index), so it can be followed by popping from the end.
/// </summary>
public class PathfindingWaypoints
{
    public List<Vector3> path;

    private Waypoints waypoints;
    private Waypoint from;
    private Waypoint to;

    public PathfindingWaypoints(Waypoints waypoints, Waypoint from, Waypoint to)
    {
        this.waypoints = waypoints;
        this.from = from;
        this.to = to;
    }

    public void run()
    {
        path = null;
        List<Waypoint> nodes = waypoints.waypoints;
        int start = nodes.IndexOf(from);
        int target = nodes.IndexOf(to);
        // If either waypoint isn't in the list, path stays null.
        if (start < 0 || target < 0)
            return;

        int count = nodes.Count;
        float[] costs = new float[count];
        int[] parents = new int[count];
        bool[] closed = new bool[count];
        for (int i = 0; i < count; i++)
        {
            // MaxValue marks unreached waypoints, so any real route cost is lower.
            costs[i] = float.MaxValue;
            parents[i] = -1;
        }
        costs[start] = 0;

        List<int> open = new List<int> { start };
        while (open.Count > 0)
        {
            // A linear scan of the open list; on equal estimates the earlier entry wins.
            int best = 0;
            for (int i = 1; i < open.Count; i++)
            {
                if (estimate(open[i], target) < estimate(open[best], target))
                    best = i;
            }
            int current = open[best];
            open.RemoveAt(best);

            if (current == target)
            {
                path = new List<Vector3>();
                // The start's parent stays -1, which ends the walk.
                for (int i = target; i >= 0; i = parents[i])
                    path.Add(nodes[i].getWorldPosition(waypoints.transform));
                return;
            }
            closed[current] = true;

            foreach (int next in nodes[current].connectedTo)
            {
                // Connection indices outside the list are ignored.
                if (next < 0 || next >= count || closed[next])
                    continue;

                float nextCosts = costs[current] + Vector3.Distance(nodes[current].localPosition, nodes[next].localPosition);
                // Only a strictly cheaper route replaces a waypoint's cost and parent.
                if (nextCosts >= costs[next])
                    continue;

                costs[next] = nextCosts;
                parents[next] = current;
                if (!open.Contains(next))
                    open.Add(next);
            }
        }

        float estimate(int node, int targetNode)
        {
            return costs[node] + Vector3.Distance(nodes[node].localPosition, nodes[targetNode].localPosition);
        }
    }
}
