/*
 * Holds the track frame (left, normal, tangent, direction), the track shape, the inverted flag and
 * the track that tracked-ride supports build from.
 */
using UnityEngine;
using System.Collections.Generic;

public class SupportTrackedRide : SupportPillar {
	public Material material;
	
	[System.NonSerialized]
	public Vector3 left;
	[System.NonSerialized]
	public Vector3 normal;
	[System.NonSerialized]
	public Vector3 tangent;
	[System.NonSerialized]
	public Vector3 direction;
	[System.NonSerialized]
	public SupportPillar.TrackShape trackShape;
	[System.NonSerialized]
	public int inverted;
	[System.NonSerialized]
	public Track4 track;

	protected List<Mesh> generatedMeshes = new List<Mesh>();

	/// <summary>
	/// Meshes generated by a previous build are destroyed before a new instance object replaces the
	/// old one.
	/// </summary>
	protected override void createInstanceObject() {
		foreach (Mesh m in generatedMeshes) {
			Destroy (m);
		}
		generatedMeshes.Clear ();
		base.createInstanceObject ();
	}
}
