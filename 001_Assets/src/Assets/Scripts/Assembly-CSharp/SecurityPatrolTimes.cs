/*
 * Holds one park-time stamp per x/z tile: ping writes the current time at a position and
 * getTimeSinceLastPatrol subtracts it from the current time; positions are floored, so x 3.9 is
 * tile 3.
 */
using UnityEngine;

/// <summary>
/// When security last walked by each tile of the park; vandals avoid recently patrolled places.
/// </summary>
public class SecurityPatrolTimes
{
    private readonly int[,] lastPatrolTimes;

    public SecurityPatrolTimes(int xSize, int ySize, int zSize)
    {
        lastPatrolTimes = new int[xSize, zSize];
        // Half of int.MinValue makes unpatrolled tiles report a huge time while ParkTime minus it
        // stays in int range.
        for (int x = 0; x < xSize; x++)
            for (int z = 0; z < zSize; z++)
                lastPatrolTimes[x, z] = int.MinValue / 2;
    }

    public void ping(Vector3 position)
    {
        int x = Mathf.FloorToInt(position.x), z = Mathf.FloorToInt(position.z);
        if (isInside(x, z))
            lastPatrolTimes[x, z] = ParkInfo.ParkTime;
    }

    public int getTimeSinceLastPatrol(Vector3 position)
    {
        int x = Mathf.FloorToInt(position.x), z = Mathf.FloorToInt(position.z);
        return isInside(x, z) ? ParkInfo.ParkTime - lastPatrolTimes[x, z] : int.MaxValue;
    }

    private bool isInside(int x, int z)
    {
        return x >= 0 && z >= 0 && x < lastPatrolTimes.GetLength(0) && z < lastPatrolTimes.GetLength(1);
    }
}
