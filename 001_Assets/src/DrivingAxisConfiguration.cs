using System;
using UnityEngine;

// A wheel axle of a car that turns with the car's speed: the axis transform, the direction it turns around and the
// wheel radius (0 = doesn't turn).
[Serializable]
public class DrivingAxisConfiguration
{
	public Transform axis;

	/// <summary>
	/// Defaults to the local x axis.
	/// </summary>
	public Vector3 rotatesAround = Vector3.right;

	public float wheelRadius;
}
