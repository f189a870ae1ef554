/*
 * Stacks wooden pillar segments in a grid column, from height y down to the lowest point of the
 * terrain patch. crossedSides picks straight or angled prefabs and a facing. The top is rounded
 * down to half units, so a half-height piece can cap the column above the full segments. Every
 * segment gets a Support-layer box. hideUnhide turns off any segment that overlaps a build volume.
 */
using UnityEngine;

public class SupportWooden : Support {
	private const int SUPPORT_FULL = 0;
	private const int SUPPORT_HALF = 1;
	private const int SUPPORT_QUARTER = 2;

	protected GameObject instance;
	public GameObject[] supportGOs;
	public GameObject[] supportVariationGOs;
	public GameObject[] supportAngledGOs;
	[System.NonSerialized]
	public int crossedSides;
	[System.NonSerialized]
	public int x;
	[System.NonSerialized]
	public float y;
	[System.NonSerialized]
	public int z;
	[System.NonSerialized]
	public bool setRotationFromCrossedSides = true;
	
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
		GameObject[] go = supportGOs;
		Vector3 forward = Vector3.forward;
		// Values 3, 6, 12 and 9 select the angled prefabs, each with its own facing. Values 5 and
		// 10 keep the straight prefabs but rotate them, and any other value keeps the straight
		// prefabs facing forward.
		if (crossedSides == 3) {
			go = supportAngledGOs;
			forward = Vector3.back;
		} else if (crossedSides == 6) {
			go = supportAngledGOs;
			forward = Vector3.right;
		} else if (crossedSides == 12) {
			go = supportAngledGOs;
			forward = Vector3.forward;
		} else if (crossedSides == 9) {
			go = supportAngledGOs;
			forward = Vector3.left;
		} else if (crossedSides == 5) {
			forward = Vector3.right;
		} else if (crossedSides == 10) {
			forward = Vector3.forward;
		}
		Vector3 center = new Vector3 (x+0.5f, y, z+0.5f);
		LandPatch terrain = GameController.Instance.park.getTerrain (center);
		if (terrain == null) {
			return;
		}
		int lowestHeight = terrain.getLowestHeight ();
		// Rounds y down to a multiple of 0.5. Example: y = 3.3 rounds to 3.5, which is above y, so
		// it becomes 3.0; y = 3.7 gives 3.5. A start below the lowest height plus 0.5 destroys the
		// support.
		float startHeightF = Mathf.RoundToInt (y * 2)/2f;
		if (startHeightF > y) {
			startHeightF -= 0.5f;
		}
		if (startHeightF < lowestHeight + 0.5f) {
			Destroy (gameObject);
			return;
		}
		// A start on a half step gets a half segment covering the top half unit. Its box is half a
		// unit tall and centered a quarter unit above its base.
		int startHeight = Mathf.FloorToInt (startHeightF);
		if (startHeightF - startHeight >= 0.5f) {
			GameObject half = Instantiate (go[SUPPORT_HALF]);
			center.y = startHeightF-0.5f;
			half.transform.position = center;
			half.transform.parent = instance.transform;
			half.isStatic = true;
			if (setRotationFromCrossedSides) {
				half.transform.forward = forward;
			} else {
				half.transform.localRotation = Quaternion.identity;
			}

			BoundingBox halfBB = half.AddComponent<BoundingBox> ();
			halfBB.layers = BoundingVolume.Layers.Support;
			halfBB.setBounds (new Bounds (Vector3.up /2f / 2, new Vector3(1,0.5f,1)));
			halfBB.setManuallyPositioned ();
			halfBB.setPosition (center, half.transform.rotation);
			boundingVolumes.Add (halfBB);
		}
		// Full segments fill every level from one below the rounded-down start to the lowest
		// height. Example: a start of 3.5 with a lowest height of 0 puts the half at 3.0 and full
		// segments at 2, 1 and 0.
		int startIndex = startHeight-1;
		for (int i = startIndex; i >= lowestHeight; i--) {
			GameObject[] goArray = go;
			// Straight pillars swap in the variation prefab on every level divisible by three.
			if (i % 3 == 0 && go == supportGOs) {
				goArray = supportVariationGOs;
			}
			GameObject segment = Instantiate (goArray[SUPPORT_FULL]);
			center.y = i;
			segment.transform.position = center;
			segment.transform.parent = instance.transform;
			segment.isStatic = true;
			if (setRotationFromCrossedSides) {
				segment.transform.forward = forward;
			} else {
				segment.transform.localRotation = Quaternion.identity;
			}

			BoundingBox bb = segment.AddComponent<BoundingBox> ();
			bb.layers = BoundingVolume.Layers.Support;
			bb.setBounds (new Bounds (Vector3.up / 2, Vector3.one));
			bb.setManuallyPositioned ();
			bb.setPosition (center, segment.transform.rotation);
			boundingVolumes.Add (bb);
		}
		
	}
	
	private void instantiateBases(GameObject supportGO) {
		instantiateBase(supportGO, new Vector3 (-0.5f, 0, 0.5f), 0);
		instantiateBase(supportGO, new Vector3 (0.5f, 0, 0.5f), 90);
		instantiateBase(supportGO, new Vector3 (0.5f, 0, -0.5f), 180);
		instantiateBase(supportGO, new Vector3 (-0.5f, 0, -0.5f), 270);
	}
	
	/// <summary>
	/// Takes its height from the terrain sampled at the corner offset, but keeps the pillar's own x
	/// and z. The yaw is applied in the pillar's local space.
	/// </summary>
	private void instantiateBase(GameObject supportGO, Vector3 centerOffset, float rotation) {
		GameObject baseGO = Instantiate (supportBaseGO);
		baseGO.transform.parent = supportGO.transform;

		Vector3 pos = supportGO.transform.position;
		Vector3 center = pos + centerOffset;
		LandPatch patch = GameController.Instance.park.getTerrain (center);
		pos.y = patch.getPoint (center).y;
		baseGO.transform.position = pos;
		baseGO.transform.localRotation = Quaternion.Euler (0, rotation, 0);
	}
	
	/// <summary>
	/// The parameter is ignored; every segment is rechecked against build volumes each call.
	/// </summary>
	protected override void hideUnhide(bool possiblyCollidesWithNewObject = false) {
		foreach (BoundingVolume bv in boundingVolumes) {
			if (Collisions.Instance.check (bv, BoundingVolume.Layers.Buildvolume)) {
				bv.gameObject.SetActive (false);
			} else {
				bv.gameObject.SetActive (true);
			}
		}
	}
}
