 /*
  * Serializable box given only by its two corner points, with no logic of its own.
  */
 using UnityEngine;

[System.Serializable]
public class BuildVolumeBox {

	public Vector3 lowerLeft;
	public Vector3 upperRight;

	public BuildVolumeBox() {

	}

}
