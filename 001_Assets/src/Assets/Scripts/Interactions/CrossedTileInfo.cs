/*
 * Records one crossed tile in coordinates local to its owning CrossedTiles, with the lowest and
 * highest height samples seen on it. Rail samples and general samples are kept apart. The world
 * getters add the owner's offsets, so crossedTiles must be set first, which
 * CrossedTiles.addCrossedTile does.
 */
using UnityEngine;

public class CrossedTileInfo {
	private int x;
	private int z;

	public bool hidden = false;

	public CrossedTiles crossedTiles = null;

	/// <summary>
	/// Minimums start at float.MaxValue and maximums at -float.MaxValue, so the first sample sets
	/// both ends of a range.
	/// </summary>
	private float minYOnRails = float.MaxValue;
	private float maxYOnRails = -float.MaxValue;
	private float minY = float.MaxValue;
	private float maxY = -float.MaxValue;

	public CrossedTileInfo (int x, int z) {
		this.x = x;
		this.z = z;
	}

	public void sampleYOnRails (float ySample) {
		this.minYOnRails = Mathf.Min(this.minYOnRails, ySample);
		this.maxYOnRails = Mathf.Max(this.maxYOnRails, ySample);
	}

	public void sampleY (float ySample) {
		this.minY = Mathf.Min(this.minY, ySample);
		this.maxY = Mathf.Max(this.maxY, ySample);
	}

	/// <summary>
	/// Copies coordinates, height ranges and the hidden flag but not crossedTiles, so the target
	/// keeps its own owner.
	/// </summary>
	public void copyTo (CrossedTileInfo copyTo) {
		copyTo.x = this.x;
		copyTo.z = this.z;
		copyTo.minYOnRails = this.minYOnRails;
		copyTo.maxYOnRails = this.maxYOnRails;
		copyTo.minY = this.minY;
		copyTo.maxY = this.maxY;
		copyTo.hidden = this.hidden;
	}

	/// <summary>
	/// Row-major index over the park width: with xSize 10, tile (3, 2) hashes to 23. Distinct tiles
	/// get distinct hashes only while tileX stays within 0 to xSize - 1.
	/// </summary>
	public static int getTileHash (int tileX, int tileZ) {
		return GameController.Instance.park.xSize * tileZ + tileX;
	}

	public int getWorldX () {
		return this.x + this.crossedTiles.offsetX;
	}

	public int getWorldZ () {
		return this.z + this.crossedTiles.offsetZ;
	}

	public int getLocalX () {
		return x;
	}

	public int getLocalZ () {
		return z;
	}

	public float getMaxY () {
		return this.maxY + this.crossedTiles.offsetY;
	}

	public float getMinY () {
		return this.minY + this.crossedTiles.offsetY;
	}

	public float getMinYOnRails () {
		return this.minYOnRails + this.crossedTiles.offsetY;
	}

	public float getMaxYOnRails () {
		return this.maxYOnRails + this.crossedTiles.offsetY;
	}
}
