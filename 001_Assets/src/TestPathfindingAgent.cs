/// <summary>
/// Pathfinding agent for the debugger that allows every attraction, applies no extra cost and
/// reports employee status from a toggle.
/// </summary>
internal class TestPathfindingAgent : IPathfindingAgent
{
    public bool employee;

    public bool canUseForPathfinding(Attraction attraction)
    {
        return true;
    }

    public float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        return 1f;
    }

    public bool isEmployee()
    {
        return this.employee;
    }
}
