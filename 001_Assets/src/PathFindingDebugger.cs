/*
 * Draws a debug window that runs a pathfinding search between two clicked blocks and shows the
 * result. A left click sets the start and a right click the end; once both are set, each further
 * click starts a new search with a TestPathfindingAgent, either at once or as a coroutine. The
 * latest path is drawn every frame as yellow lines. While the window is enabled, it holds a game
 * input lock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathFindingDebugger : DebugWindow
{
    private bool drawSearchedNodes = true;
    private bool useTransportRides = true;
    private bool instantResult = true;
    private Vector3 start;
    private Vector3 end;
    private float requiredTime;
    private bool stepThrough;
    private bool drawCosts;
    public List<Pathfinding.PathNode> path;
    public SortedList<float, Pathfinding.PathNode> openNodes;
    public List<Pathfinding.PathNode> closedNodes;
    private Coroutine runningSearch;
    private TestPathfindingAgent agent = new TestPathfindingAgent();

    /// <summary>
    /// Paired with the pop in OnDisable, so each switch on and off by enableTool leaves the lock
    /// count balanced.
    /// </summary>
    private void OnEnable()
    {
        GameController.Instance.pushGameInputLock();
    }

    private void OnDisable()
    {
        GameController.Instance.popGameInputLock();
    }

    protected override void drawUI()
    {
        GUILayout.Label("LM - Start", new GUILayoutOption[0]);
        GUILayout.Label("RM - End", new GUILayoutOption[0]);
        this.instantResult = GUILayout.Toggle(this.instantResult, "Instant result", new GUILayoutOption[0]);
        this.drawCosts = GUILayout.Toggle(this.drawCosts, "Draw costs", new GUILayoutOption[0]);
        this.drawSearchedNodes = GUILayout.Toggle(this.drawSearchedNodes, "Draw searched nodes", new GUILayoutOption[0]);
        this.useTransportRides = GUILayout.Toggle(this.useTransportRides, "Use transport rides", new GUILayoutOption[0]);
        this.agent.employee = GUILayout.Toggle(this.agent.employee, "Employee", new GUILayoutOption[0]);
        if (!this.instantResult)
            return;
        GUILayout.Space(20f);
        // Seconds times 1000: a 0.004 s run shows 4ms.
        GUILayout.Label("Required time: " + this.requiredTime * 1000f + "ms", new GUILayoutOption[0]);
    }

    private void Update()
    {
        if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !UIUtility.isMouseOverUIElement())
        {
            Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse();
            // A hit on something other than a Block is replaced by the block at the hit position;
            // if there is none, hitSomething becomes false.
            if (objectBelowMouse.hitSomething && !(objectBelowMouse.hitObject is Block))
            {
                objectBelowMouse.hitObject = GameController.Instance.park.blockData.getBlock(objectBelowMouse.hitPosition);
                objectBelowMouse.hitSomething = objectBelowMouse.hitObject != null;
            }
            if (objectBelowMouse.hitSomething && objectBelowMouse.hitObject is Block)
            {
                if (Input.GetMouseButtonDown(0))
                    this.start = objectBelowMouse.hitPosition;
                else
                    this.end = objectBelowMouse.hitPosition;
                // A zero vector means not set yet, so no search runs until both ends have been
                // clicked.
                if (this.start != Vector3.zero && this.end != Vector3.zero)
                {
                    // Stops the previous coroutine search so that only one search runs at a time.
                    if (this.runningSearch != null)
                        this.StopCoroutine(this.runningSearch);
                    float realtimeSinceStartup = Time.realtimeSinceStartup;
                    Pathfinding pathfinding = new Pathfinding(this.start, this.end, this.agent);
                    pathfinding.pathFindingDebugger = this;
                    pathfinding.canUseTransportRides = this.useTransportRides;
                    if (this.instantResult)
                        pathfinding.run();
                    else
                        this.runningSearch = this.StartCoroutine(pathfinding.runDebug(this.stepThrough));
                    // In instant mode this span covers the whole search, and the label shows the
                    // time only in that mode.
                    this.requiredTime = Time.realtimeSinceStartup - realtimeSinceStartup;
                    this.path = pathfinding.path;
                }
            }
        }
        if (this.path == null)
            return;
        foreach (Pathfinding.PathNode pathNode in this.path)
        {
            // Each path node draws a segment to its parent; a node without a parent draws nothing.
            if (pathNode.parentNode != null)
            {
                // Centers the point in the cell with +0.5 on x and z, and lifts it 0.1 above the
                // floor.
                Vector3 start = new Vector3(pathNode.x + 0.5f, pathNode.y + 0.1f, pathNode.z + 0.5f);
                Vector3 end = new Vector3(pathNode.parentNode.x + 0.5f, pathNode.parentNode.y + 0.1f, pathNode.parentNode.z + 0.5f);
                Debug.DrawLine(start, end, Color.yellow);
            }
        }
    }

    public override string getName()
    {
        return "Pathfinding Debugger";
    }
}
