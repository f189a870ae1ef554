/*
 * On start, applies the assigned material and nudges it 0.001 up.
 */
using UnityEngine;
using Parkitect.UI;

public class PathGhostHelper: MonoBehaviour {
	public Material material;

	void Start () {
		Utility.turnIntoMaterial(transform, material);
		transform.Translate(0f, 0.001f, 0f);
	}
}
