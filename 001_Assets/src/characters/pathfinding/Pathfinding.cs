/*
 * A* search over blocks from one world position to another. start resolves both positions to
 * blocks and seeds the open set with the start node. Each step then expands the cheapest open node
 * into its walkable neighbours and, if enabled, into transport ride exits. tryOpen and addOpenNode
 * keep the sorted open set and its by-block index in sync, so each block has at most one open
 * node. Once the target is popped, buildPath follows parent links into path. Call run, or drive
 * runDebug as a coroutine; path stays null unless the target was reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* search over the park's walkable blocks from one position to another. The found path is stored from the
/// target (index 0) back to the start block (last index), so it can be followed by popping from the end.
/// </summary>
public class Pathfinding
{
    /// <summary>
    /// Riding costs 0.35 per unit of straight-line distance from the boarding entrance to the
    /// leaving exit, so riding is cheaper than walking the same distance at multiplier 1.
    /// </summary>
    private const float transportRideCostFactor = 0.35f;
    /// <summary>
    /// Added once per boarding, before the ride distance; an exit 40 units from the entrance costs
    /// 15 + 40 × 0.35 = 29 on top of reaching the entrance.
    /// </summary>
    private const float transportRideBoardingCosts = 15f;
    /// <summary>
    /// Once more than this many nodes are closed, step ends the search and path stays null.
    /// </summary>
    private const int maxSearchedNodes = 50000;

    public class PathNode
    {
        public int x, y, z;
        public PathNode parentNode;
        /// <summary>
        /// Exact cost from the start node along the parent chain.
        /// </summary>
        public float costs;
        /// <summary>
        /// costs plus the heuristic to the target; the open set is ordered by this value.
        /// </summary>
        public float estimatedTotalCosts;
        public Block block;
        /// <summary>
        /// Insertion sequence from nodeCounter, used only to break ties between equal estimates.
        /// </summary>
        internal int order;

        public PathNode(Block block, PathNode parentNode)
        {
            this.block = block;
            this.parentNode = parentNode;
            IntVector3 position = block.intPosition;
            x = position.x;
            y = position.y;
            z = position.z;
        }

        public override string ToString()
        {
            return GetType().Name + " (" + x + ", " + y + ", " + z + ") costs " + costs;
        }
    }

    /// <summary>
    /// A node that isn't reached by walking from its parent.
    /// </summary>
    public class SpecialPathNode : PathNode
    {
        public SpecialPathNode(Block block, PathNode parentNode) : base(block, parentNode) {}
    }

    /// <summary>
    /// Entering (at the entrance) or leaving (at the exit) a transport ride station.
    /// </summary>
    public class StationPathNode : SpecialPathNode
    {
        /// <summary>
        /// True for the boarding node at the entrance, false for the leaving node at another
        /// station's exit.
        /// </summary>
        public bool enter;
        public StationController stationController;

        public StationPathNode(Block block, PathNode parentNode, StationController stationController, bool enter)
            : base(block, parentNode)
        {
            this.stationController = stationController;
            this.enter = enter;
        }
    }

    /// <summary>
    /// SortedSet treats nodes that compare as 0 as duplicates and would drop them, so the insertion
    /// order breaks ties between equal estimates.
    /// </summary>
    private class NodeComparer : IComparer<PathNode>
    {
        public int Compare(PathNode a, PathNode b)
        {
            int result = a.estimatedTotalCosts.CompareTo(b.estimatedTotalCosts);
            return result != 0 ? result : a.order.CompareTo(b.order);
        }
    }

    /// <summary>
    /// Null until a search reaches the target.
    /// </summary>
    public List<PathNode> path;
    /// <summary>
    /// When set, step also offers ride exits from transport ride entrances.
    /// </summary>
    public bool canUseTransportRides;
    public PathFindingDebugger pathFindingDebugger;

    private Vector3 from;
    private Vector3 to;
    private IPathfindingAgent agent;

    private Block startBlock;
    private Block targetBlock;
    private SortedSet<PathNode> openNodes;
    /// <summary>
    /// The open nodes indexed by block, so tryOpen can find and replace a block's open node.
    /// </summary>
    private Dictionary<Block, PathNode> openNodesByBlock;
    /// <summary>
    /// Expanded blocks; they are never opened again.
    /// </summary>
    private HashSet<Block> closedBlocks;
    /// <summary>
    /// Expanded nodes in expansion order; their count drives the maxSearchedNodes cap.
    /// </summary>
    private List<PathNode> closedNodes;
    private int nodeCounter;

    public Pathfinding(Vector3 from, Vector3 to, IPathfindingAgent agent)
    {
        this.from = from;
        this.to = to;
        this.agent = agent;
    }

    public void run()
    {
        if (!start())
            return;

        while (step()) {}
    }

    /// <summary>
    /// Each loop passes the current open and closed nodes to the debugger; with stepThrough, each
    /// press of Space advances one step.
    /// </summary>
    public IEnumerator runDebug(bool stepThrough)
    {
        if (!start())
            yield break;

        while (step())
        {
            if (pathFindingDebugger != null)
            {
                // Keyed by estimated total cost, so only the first node seen for each distinct
                // estimate reaches the debugger.
                SortedList<float, PathNode> debugOpenNodes = new SortedList<float, PathNode>();
                foreach (PathNode node in openNodes)
                {
                    if (!debugOpenNodes.ContainsKey(node.estimatedTotalCosts))
                        debugOpenNodes.Add(node.estimatedTotalCosts, node);
                }
                pathFindingDebugger.openNodes = debugOpenNodes;
                pathFindingDebugger.closedNodes = closedNodes;
            }

            if (stepThrough)
            {
                while (!Input.GetKeyDown(KeyCode.Space))
                    yield return null;
            }
            // Moves past the frame in which Space went down, so a single press can't also satisfy
            // the next wait.
            yield return null;
        }

        if (pathFindingDebugger != null)
            pathFindingDebugger.path = path;
    }

    private bool start()
    {
        // Cleared first, so a run with no start block, no target block or no route leaves path
        // null.
        path = null;
        BlockData blockData = GameController.Instance.park.blockData;
        // Uses the plain block at the position when no block for a person is found there.
        startBlock = blockData.getBlockForPerson(from) ?? blockData.getBlock(from);
        targetBlock = blockData.getBlockForPerson(to) ?? blockData.getBlock(to);
        if (startBlock == null || targetBlock == null)
            return false;

        // New collections on each start, so one object can be searched again.
        openNodes = new SortedSet<PathNode>(new NodeComparer());
        openNodesByBlock = new Dictionary<Block, PathNode>();
        closedBlocks = new HashSet<Block>();
        closedNodes = new List<PathNode>();
        nodeCounter = 0;

        // The start node has no parent and cost 0; the passability check in step relies on the
        // missing parent.
        addOpenNode(new PathNode(startBlock, null), 0f);
        return true;
    }

    // Expands the cheapest open node. Returns false once the search has ended.
    private bool step()
    {
        if (openNodes.Count <= 0 || closedNodes.Count > maxSearchedNodes)
            return false;

        // Removed from both open collections before it is closed, keeping them in sync.
        PathNode node = openNodes.Min;
        openNodes.Remove(node);
        openNodesByBlock.Remove(node.block);
        closedBlocks.Add(node.block);
        closedNodes.Add(node);

        // Checked before the passability test, so a block people can't pass through can still be
        // the destination.
        if (node.block == targetBlock)
        {
            buildPath(node);
            return false;
        }

        if (node.block == null)
            return true;

        // Only the start block and the target may be blocks people can't pass through (shops, platforms...)
        if (node.parentNode != null && !node.block.canPathThrough())
            return true;

        foreach (BlockNeighbour neighbour in node.block.getConnected())
        {
            Block nextBlock = neighbour.block;
            if (nextBlock == null || closedBlocks.Contains(nextBlock))
                continue;

            // The next block decides whether this agent may step onto it from the current block.
            if (!nextBlock.canBeSteppedOn(node.block, agent))
                continue;

            // Straight-line distance between block centres times the agent's multiplier; centres 1
            // unit apart with Person's avoid multiplier of 10 cost 10.
            float stepCosts = Vector3.Distance(node.block.centerPosition, nextBlock.centerPosition) *
                              agent.pathfindingCostsMultiplier(node.block, nextBlock);
            tryOpen(new PathNode(nextBlock, node), node.costs + stepCosts);
        }

        if (canUseTransportRides)
            openTransportRideExits(node);

        return true;
    }

    private void openTransportRideExits(PathNode node)
    {
        // Only an Entrance block can board a ride.
        Entrance entrance = node.block as Entrance;
        if (entrance == null)
            return;

        StationController stationController = entrance.getStationController();
        if (stationController == null)
            return;

        Attraction attraction = stationController.getAttraction();
        // For a Person, the ride is accepted only if the fee is affordable and the attraction
        // itself has no cooldown.
        if (!(attraction is TransportRide) || !agent.canUseForPathfinding(attraction))
            return;

        // The boarding node is never opened; it only links exit nodes back to the entrance, so a
        // path through a ride holds the entrance twice, as the walked node and as this boarding
        // node.
        StationPathNode enterNode = new StationPathNode(entrance, node, stationController, true);
        enterNode.costs = node.costs + transportRideBoardingCosts;

        foreach (StationController otherStation in attraction.getStationControllers())
        {
            Exit exit = otherStation.getExit();
            // Skips the boarding station itself, stations without an exit and exits already
            // expanded.
            if (otherStation == stationController || exit == null || closedBlocks.Contains(exit))
                continue;

            float rideCosts = Vector3.Distance(entrance.centerPosition, exit.centerPosition) * transportRideCostFactor;
            tryOpen(new StationPathNode(exit, enterNode, otherStation, false), enterNode.costs + rideCosts);
        }
    }

    private void tryOpen(PathNode node, float costs)
    {
        PathNode existing;
        // An already open block keeps its node unless the new route is strictly cheaper.
        if (openNodesByBlock.TryGetValue(node.block, out existing))
        {
            if (existing.costs <= costs)
                return;

            // The old node is removed while its sort keys are still unchanged, so SortedSet can
            // find it.
            openNodes.Remove(existing);
            openNodesByBlock.Remove(node.block);
        }

        addOpenNode(node, costs);
    }

    private void addOpenNode(PathNode node, float costs)
    {
        node.costs = costs;
        node.estimatedTotalCosts = costs + estimateCosts(node.block);
        // At equal estimates, later nodes sort after earlier ones.
        node.order = nodeCounter++;
        openNodes.Add(node);
        openNodesByBlock[node.block] = node;
    }

    private float estimateCosts(Block block)
    {
        // Manhattan distance between block centres; a delta of (3, 0, 4) gives 7.
        Vector3 delta = targetBlock.centerPosition - block.centerPosition;
        return Mathf.Abs(delta.x) + Mathf.Abs(delta.y) + Mathf.Abs(delta.z);
    }

    private void buildPath(PathNode targetNode)
    {
        path = new List<PathNode>();
        for (PathNode node = targetNode; node != null; node = node.parentNode)
        {
            path.Add(node);
        }
    }
}
