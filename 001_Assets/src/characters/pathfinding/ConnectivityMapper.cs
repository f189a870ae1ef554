/*
 * Gives every block two area ids, one for guests and one for staff, and answers reachability by
 * comparing them. Remapping is lazy: triggerRemapping only marks the map stale, and the next
 * Update or reachability query rebuilds it, while triggerInstantRemapping rebuilds at once. The
 * instance is created on first access on a new GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the park's blocks into areas that can walk to each other, separately for guests and for staff
/// (signs and one-way blocks treat them differently), so "can X reach Y" is answered without a path search.
/// </summary>
public class ConnectivityMapper : MonoBehaviour
{
    /// <summary>
    /// Agent used only for the flood fill: it never uses attractions, every step costs the same,
    /// and only the employee flag differs.
    /// </summary>
    private class Agent : IPathfindingAgent
    {
        private bool employee;

        public Agent(bool employee)
        {
            this.employee = employee;
        }

        public bool canUseForPathfinding(Attraction attraction)
        {
            return false;
        }

        public float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
        {
            return 1f;
        }

        public bool isEmployee()
        {
            return employee;
        }
    }

    private static ConnectivityMapper __instance;

    private readonly Agent guestAgent = new Agent(false);
    private readonly Agent staffAgent = new Agent(true);
    private bool remappingRequired = true;

    public static ConnectivityMapper Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject instanceObject = new GameObject("ConnectivityMapper");
                __instance = instanceObject.AddComponent<ConnectivityMapper>();
            }
            return __instance;
        }
    }

    public void triggerRemapping()
    {
        remappingRequired = true;
    }

    public void triggerInstantRemapping()
    {
        remap();
    }

    private void Update()
    {
        if (remappingRequired)
            remap();
    }

    public bool canReach(Person person, Vector3 from, Vector3 to)
    {
        // Positions are turned into blocks first; a position with no block gives false.
        return person.isEmployee() ? canReachEmployees(from, to) : canReach(getBlock(from), getBlock(to), false);
    }

    public bool canReachEmployees(Vector3 from, Vector3 to)
    {
        return canReach(getBlock(from), getBlock(to), true);
    }

    public bool canReachEmployees(Block from, Block to)
    {
        return canReach(from, to, true);
    }

    private bool canReach(Block from, Block to, bool employees)
    {
        if (from == null || to == null)
            return false;

        if (remappingRequired)
            remap();

        // map never hands out 0, so a block still at 0 was never mapped and reaches nothing.
        if (employees)
            return from.connectivityIDStaff != 0 && from.connectivityIDStaff == to.connectivityIDStaff;
        return from.connectivityIDGuests != 0 && from.connectivityIDGuests == to.connectivityIDGuests;
    }

    private Block getBlock(Vector3 position)
    {
        BlockData blockData = GameController.Instance.park.blockData;
        // Prefers the block a person would stand in at that position, then falls back to the block
        // at the position.
        return blockData.getBlockForPerson(position) ?? blockData.getBlock(position);
    }

    private void remap()
    {
        // Cleared first, so with no park the old ids stay until remapping is triggered again.
        remappingRequired = false;
        if (GameController.Instance == null || GameController.Instance.park == null)
            return;

        IList<Block> blocks = GameController.Instance.park.blockData.getAllBlocks();
        // Each fill assigns an id to every block, so the lookups below always find each one.
        Dictionary<Block, ushort> guestIDs = map(blocks, guestAgent);
        Dictionary<Block, ushort> staffIDs = map(blocks, staffAgent);
        foreach (Block block in blocks)
        {
            block.connectivityIDGuests = guestIDs[block];
            block.connectivityIDStaff = staffIDs[block];
        }
    }

    // Flood fills from blocks people can walk through; blocks they can only walk into (shops...) join
    // the first area that reaches them, and never connect areas with each other.
    private Dictionary<Block, ushort> map(IList<Block> blocks, IPathfindingAgent agent)
    {
        Dictionary<Block, ushort> ids = new Dictionary<Block, ushort>(blocks.Count);
        Queue<Block> open = new Queue<Block>();
        ushort nextID = 1;

        foreach (Block seed in blocks)
        {
            // Blocks already labelled and blocks that can't be passed through never start an area.
            if (ids.ContainsKey(seed) || !seed.canPathThrough())
                continue;

            ushort id = nextID;
            // Wraps from 65535 back to 1, so 0 is never handed out.
            nextID = nextID == ushort.MaxValue ? (ushort) 1 : (ushort) (nextID + 1);
            ids[seed] = id;
            open.Enqueue(seed);

            while (open.Count > 0)
            {
                Block block = open.Dequeue();
                foreach (BlockNeighbour neighbour in block.getConnected())
                {
                    Block next = neighbour.block;
                    // Whether next can be entered depends on the block coming from and on the
                    // agent, which is why guests and staff get separate maps.
                    if (next == null || ids.ContainsKey(next) || !next.canBeSteppedOn(block, agent))
                        continue;

                    ids[next] = id;
                    // Only passable blocks are expanded further; any other block keeps the id it
                    // was given first.
                    if (next.canPathThrough())
                        open.Enqueue(next);
                }
            }
        }

        // Blocks no fill reached each get an id of their own, so two isolated shops never count as
        // connected.
        foreach (Block block in blocks)
        {
            if (!ids.ContainsKey(block))
            {
                ids[block] = nextID;
                nextID = nextID == ushort.MaxValue ? (ushort) 1 : (ushort) (nextID + 1);
            }
        }

        return ids;
    }
}
