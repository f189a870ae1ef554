using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs queued pathfinding jobs spread over several frames so many searches at once don't stall the game.
/// </summary>
public class PathfindingScheduler : MonoBehaviour
{
    private const double maxMillisecondsPerFrame = 2.0;

    private static PathfindingScheduler __instance;

    private Queue<PathfindingSchedulerJob> jobs = new Queue<PathfindingSchedulerJob>();
    private int finishedJobsCount;
    private double averageJobMilliseconds;

    public static PathfindingScheduler Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject instanceObject = new GameObject("PathfindingScheduler");
                __instance = instanceObject.AddComponent<PathfindingScheduler>();
            }
            return __instance;
        }
    }

    public void add(PathfindingSchedulerJob job)
    {
        jobs.Enqueue(job);
    }

    public int getCurrentJobCount()
    {
        return jobs.Count;
    }

    private void Update()
    {
        float frameStartTime = Time.realtimeSinceStartup; // the frame budget in the game's clock, as DestructManager keeps it

        // Always run at least one job per frame.
        while (jobs.Count > 0)
        {
            double startedAt = (Time.realtimeSinceStartup - frameStartTime) * 1000.0;
            jobs.Dequeue().run();

            double jobMilliseconds = (Time.realtimeSinceStartup - frameStartTime) * 1000.0 - startedAt;
            finishedJobsCount++;
            averageJobMilliseconds += (jobMilliseconds - averageJobMilliseconds) / Mathf.Min(finishedJobsCount, 100);

            if ((Time.realtimeSinceStartup - frameStartTime) * 1000.0 > maxMillisecondsPerFrame)
                break;
        }
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Pathfinding jobs queued: " + jobs.Count);
        GUILayout.Label("Pathfinding jobs finished: " + finishedJobsCount);
        GUILayout.Label("Average pathfinding time: " + averageJobMilliseconds.ToString("0.00") + "ms");
    }
}
