/*
 * Pops the next waypoint from the end of a position list and stores it under the output key. The
 * list is read once in initialize, and fails when missing or empty.
 */
using System.Collections.Generic;
using BehaviourTree;
using UnityEngine;


public class PopPositionFromWaypointPath : Node {

	private List<Vector3> path;
	private string inPath;
	private string outPosition;

	public PopPositionFromWaypointPath (string inPath, string outPosition) {
		this.inPath = inPath;
		this.outPosition = outPosition;
	}

	override public void initialize (DataContext dataContext) {
		path = dataContext.get<List<Vector3>> (inPath);
	}

	protected override Result run(float deltaTime, DataContext dataContext) {
		if (path != null && path.Count > 0) {
			Vector3 position = path [path.Count - 1];
			// Removing the last element shrinks the shared list, so each run yields the next
			// waypoint.
			path.RemoveAt(path.Count - 1);
			dataContext.set(outPosition, position);
			return Result.SUCCESS;
		}

		return Result.FAILED;
	}
}
