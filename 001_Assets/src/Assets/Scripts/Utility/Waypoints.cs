/*
 * Holds a component's waypoints as positions local to its transform, each with connection indices
 * and flags, and finds the waypoint nearest to a world position.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Fabric;
using ProtoBuf;

[Serializable]
public class Waypoint {
	public List<int> connectedTo = new List<int> ();
	public bool isOuter;
	public bool isRabbitHoleGoal;
	public Vector3 localPosition;

	public Vector3 getWorldPosition(Transform pivot) {
		return pivot.TransformPoint (localPosition);
	}
}

[Serializable]
[DisallowMultipleComponent]
public class Waypoints : MonoBehaviour {
	public List<Waypoint> waypoints = new List<Waypoint>();

	public Waypoint getClosestWaypointTo(Vector3 position) {
		// A value of -1 means no candidate has been found yet, so an empty list returns null.
		// Squared distances avoid square roots, and on a tie the earlier waypoint is kept.
		float distanceSquared = -1;
		Waypoint closestWaypoint = null;
		foreach (Waypoint waypoint in waypoints) {
			Vector3 wayPointPos = waypoint.getWorldPosition(transform);
			float newDistanceSquared = (wayPointPos - position).sqrMagnitude;
			if (distanceSquared < 0 || newDistanceSquared < distanceSquared) {
				distanceSquared = newDistanceSquared;
				closestWaypoint = waypoint;
			}
		}

		return closestWaypoint;
	}
}
