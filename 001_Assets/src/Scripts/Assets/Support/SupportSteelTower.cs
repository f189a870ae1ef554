/*
 * Fills a grid column with stacked one-unit tower segments. They run from just under height y down
 * to the lowest point of the terrain patch. Segment prefabs cycle through supportGOs by level, and
 * each segment gets a unit Buildvolume box resting on its base. If the top would fall below the
 * terrain, the support destroys itself.
 */
using UnityEngine;

public class SupportSteelTower : Support {
	protected GameObject instance;
	public GameObject[] supportGOs;
	[System.NonSerialized]
	public int x;
	[System.NonSerialized]
	public float y;
	[System.NonSerialized]
	public int z;
	
	protected override void createInstanceObject() {
		//Destroy all segments
		if (instance != null) {
			Destroy (instance);
		}
		instance = new GameObject ("Instance");
		instance.transform.parent = transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
	}
	
	protected override void build() {
		base.build ();
		// Column center is the middle of grid tile x, z.
		Vector3 center = new Vector3 (x+0.5f, y, z+0.5f);
		LandPatch terrain = GameController.Instance.park.getTerrain (center);
		if (terrain == null) {
			return;
		}
		int lowestHeight = terrain.getLowestHeight ();
		// Example: y = 5.4 and a lowest height of 2 give segments at levels 4, 3 and 2, using
		// supportGOs[4 % length] first.
		int startHeight = Mathf.RoundToInt (y) - 1;
		if (startHeight < lowestHeight) {
			Destroy (gameObject);
			return;
		}
		for (int i = startHeight; i >= lowestHeight; i--) {
			GameObject go = Instantiate (supportGOs[i%supportGOs.Length]);
			center.y = i;
			go.transform.position = center;
			go.transform.parent = instance.transform;
			go.isStatic = true;
			go.transform.localRotation = Quaternion.identity;

			BoundingBox bb = go.AddComponent<BoundingBox> ();
			bb.layers = BoundingVolume.Layers.Buildvolume;
			bb.setBounds (new Bounds (Vector3.up / 2, Vector3.one));
			
			bb.setManuallyPositioned ();
			bb.setPosition (center, go.transform.rotation);
			boundingVolumes.Add (bb);
		}
		
	}
	
	/// <summary>
	/// Overridden empty, so tower segments are never hidden or shown by collision checks.
	/// </summary>
	protected override void hideUnhide(bool possiblyCollidesWithNewObject) {
	}
}
