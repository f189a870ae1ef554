/// <summary>
/// Lets Pathfinding ask the searching agent which rides it accepts and how to weigh steps.
/// </summary>
public interface IPathfindingAgent
{
    bool canUseForPathfinding(Attraction attraction);

    float pathfindingCostsMultiplier(Block fromBlock, Block toBlock);

    bool isEmployee();
}
