/*
 * Picks and orients a path tile from which neighboring cells are connected. Neighbors are packed
 * into a bit index: the four sides go in the low four bits and the four diagonals in the high
 * four. loadMappings, run from OnEnable, registers a prefab and a forward direction per index in
 * two parallel dictionaries. This base getTileFor keeps only the side bits, so diagonals never
 * change the result here. getTileInstance then clones the mapped prefab and turns it to the stored
 * forward direction.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class PathTileMapper : ScriptableObject
{
	/// <summary>
	/// Side bits 0x01 to 0x08 and diagonal bits 0x10 to 0x80 never overlap, so each mix of the
	/// eight neighbors gives a distinct index from 0 to 255.
	/// </summary>
	public const int BOTTOM = 0x01;
	public const int RIGHT = 0x02;
	public const int UP = 0x04;
	public const int LEFT = 0x08;
	public const int BOTTOM_LEFT = 0x10;
	public const int BOTTOM_RIGHT = 0x20;
	public const int UP_LEFT = 0x40;
	public const int UP_RIGHT = 0x80;
	public const int DIAGONALS = 0xF0;

	public GameObject tileCornerGO;
	public GameObject tileStraightGO;
	public GameObject tile4WayGO;
	public GameObject tile3WayGO;
	public GameObject tileEndGO;
	public GameObject tileSingleGO;
	public GameObject tileRamp;
	public GameObject tileShopConnectorGO;

	public GameObject supportPillarGO;
	public GameObject supportPillarRampGO;

	[System.NonSerialized]
	private Dictionary<int, GameObject> tileMap = new Dictionary<int, GameObject>();

	[System.NonSerialized]
	private Dictionary<int, Vector3> forwards = new Dictionary<int, Vector3>();

	public void OnEnable()
	{
		loadMappings();
	}

	public virtual void loadMappings()
	{
		// These sixteen entries cover every combination of the four side bits, so masked lookups
		// always find a tile; e.g. bottom and right give 0b0011, a corner facing Vector3.right.
		addTileMapping(0b1111, tile4WayGO, Vector3.forward);

		addTileMapping(0b0000, tileSingleGO, Vector3.forward); //single

		addTileMapping(0b0101, tileStraightGO, Vector3.forward); //vertical

		addTileMapping(0b1010, tileStraightGO, Vector3.right); //horizontal

		addTileMapping(0b1000, tileEndGO, Vector3.right);
		addTileMapping(0b0100, tileEndGO, Vector3.back);
		addTileMapping(0b0010, tileEndGO, Vector3.left);
		addTileMapping(0b0001, tileEndGO, Vector3.forward);

		addTileMapping(0b0111, tile3WayGO, Vector3.right);
		addTileMapping(0b1011, tile3WayGO, Vector3.back);
		addTileMapping(0b1101, tile3WayGO, Vector3.left);
		addTileMapping(0b1110, tile3WayGO, Vector3.forward);

		addTileMapping(0b1100, tileCornerGO, Vector3.left); //corner
		addTileMapping(0b0110, tileCornerGO, Vector3.forward); //corner
		addTileMapping(0b0011, tileCornerGO, Vector3.right); //corner
		addTileMapping(0b1001, tileCornerGO, Vector3.back); //corner
	}

	private void addTile(bool down, bool right, bool up, bool left, GameObject go, Vector3 forward)
	{
		var index = getTileIndex(down, right, up, left, false, false, false, false);
		addTileMapping(index, go, forward);
	}
	
	protected void addTileMapping(int index, GameObject go, Vector3 forward)
	{
		// Each index may be added only once, because Dictionary.Add throws on a repeat; an
		// override of loadMappings must use indices the base has not.
		tileMap.Add(index, go);
		forwards.Add(index, forward);
	}

	protected GameObject getTileInstance(int index)
	{
		if (!tileMap.ContainsKey(index))
		{
			Debug.LogWarning("Tile Mapper has no tile for tile index " + index);
			// An unmapped index logs a warning and falls back to the 4-way tile at index 15.
			index = getTileIndex(true, true, true, true, false, false, false, false);
		}

		var go = tileMap[index];

		GameObject instance = GameObject.Instantiate(go) as GameObject;
		instance.transform.forward = forwards[index];

		return instance;
	}

	public GameObject getTileFor(bool down, bool right, bool up, bool left)
	{
		return getTileFor(down, right, up, left, false, false, false, false);
	}

	public GameObject getTileFor(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight)
	{
		var tileIndex = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);
		return getTileFor( tileIndex);
	}

	public virtual GameObject getTileFor(int tileIndex)
	{
		// E.g. bottom, up and both bottom diagonals give 0x35, which masks to 0x05, the vertical
		// straight tile.
		var lowTile = tileIndex & (BOTTOM | RIGHT | UP | LEFT);

		return getTileInstance(lowTile);
	}

	protected int getTileIndex(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight)
	{
		int index = 0;
		if (down)
		{
			index |= BOTTOM;
		}
		if (right)
		{
			index |= RIGHT;
		}
		if (up)
		{
			index |= UP;
		}
		if (left)
		{
			index |= LEFT;
		}
		if (downLeft)
		{
			index |= BOTTOM_LEFT;
		}
		if (downRight)
		{
			index |= BOTTOM_RIGHT;
		}
		if (upLeft)
		{
			index |= UP_LEFT;
		}
		if (upRight)
		{
			index |= UP_RIGHT;
		}

		return index;
	}
}
