using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Runs queued pathfinding jobs spread over several frames so many searches at once don't stall the game.
/// </summary>
public class PathfindingScheduler : MonoBehaviour
{
    private const double maxMillisecondsPerFrame = 2.0;

    private static PathfindingScheduler __instance;

    private Queue<PathfindingSchedulerJob> jobs = new Queue<PathfindingSchedulerJob>();
    private Stopwatch stopwatch = new Stopwatch();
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
        stopwatch.Reset();
        stopwatch.Start();

        // Always run at least one job per frame.
        while (jobs.Count > 0)
        {
            double startedAt = stopwatch.Elapsed.TotalMilliseconds;
            jobs.Dequeue().run();

            double jobMilliseconds = stopwatch.Elapsed.TotalMilliseconds - startedAt;
            finishedJobsCount++;
            averageJobMilliseconds += (jobMilliseconds - averageJobMilliseconds) / Mathf.Min(finishedJobsCount, 100);

            if (stopwatch.Elapsed.TotalMilliseconds > maxMillisecondsPerFrame)
                break;
        }

        stopwatch.Stop();
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Pathfinding jobs queued: " + jobs.Count);
        GUILayout.Label("Pathfinding jobs finished: " + finishedJobsCount);
        GUILayout.Label("Average pathfinding time: " + averageJobMilliseconds.ToString("0.00") + "ms");
    }
}
