/*
 * Holds the tiles a shape crosses in local coordinates, shifted into world coordinates by offsetX
 * and offsetZ. Every added tile goes into the hidden list and hash set. Only tiles not marked
 * hidden also go into crossedTilesInfo, with a dictionary from tile hash to list index. World
 * lookups subtract the offsets before hashing, which matches how addCrossedTile hashes local
 * coordinates.
 */
using System;
using System.Collections.Generic;

public class CrossedTiles {
	public List<CrossedTileInfo> hiddenCrossedTilesInfo = new List<CrossedTileInfo>();
	public List<CrossedTileInfo> crossedTilesInfo = new List<CrossedTileInfo>();
	private Dictionary<int, int> visibleCrossedTilesCache = new Dictionary<int, int>();
	private HashSet<int> hiddenCrossedTilesCache = new HashSet<int>();

	public int offsetX = 0;
	public int offsetZ = 0;
	public float offsetY = 0f;
	public float rotationY = 0f;

	/// <summary>
	/// Sets the tile's owner first so its world getters work. Adding two non-hidden tiles with the
	/// same local coordinates throws from Dictionary.Add.
	/// </summary>
	public void addCrossedTile (CrossedTileInfo crossedTileInfo) {
		crossedTileInfo.crossedTiles = this;

		int localTileHash = CrossedTileInfo.getTileHash(crossedTileInfo.getLocalX(), crossedTileInfo.getLocalZ());

		if (!crossedTileInfo.hidden) {
			this.crossedTilesInfo.Add(crossedTileInfo);
			this.visibleCrossedTilesCache.Add(localTileHash, this.crossedTilesInfo.Count - 1);
		}

		this.hiddenCrossedTilesInfo.Add(crossedTileInfo);
		this.hiddenCrossedTilesCache.Add(localTileHash);
	}

	public bool isCrossed (int worldX, int worldZ) {
		return this.visibleCrossedTilesCache.ContainsKey(CrossedTileInfo.getTileHash(worldX - this.offsetX, worldZ - this.offsetZ));
	}

	public bool isCrossedLocalIncludingHidden (int localX, int localZ) {
		return this.hiddenCrossedTilesCache.Contains(CrossedTileInfo.getTileHash(localX, localZ));
	}

	/// <summary>
	/// Throws KeyNotFoundException for a tile that is not visibly crossed, so check isCrossed
	/// first.
	/// </summary>
	public CrossedTileInfo getCrossedTile (int worldX, int worldZ) {
		return this.crossedTilesInfo[this.visibleCrossedTilesCache[CrossedTileInfo.getTileHash(worldX - this.offsetX, worldZ - this.offsetZ)]];
	}

	/// <summary>
	/// Returns a bit mask of the crossed neighbours, hidden tiles included: 1 for -x, 2 for -z, 4
	/// for +x and 8 for +z. Neighbours at -x and +z give 9.
	/// </summary>
	public int getCrossedSides (int worldTileX, int worldTileZ) {
		int localX = worldTileX - this.offsetX;
		int localZ = worldTileZ - this.offsetZ;

		int sides = 0;

		if (this.isCrossedLocalIncludingHidden(localX - 1, localZ)) {
			sides += 1;
		}
		if (this.isCrossedLocalIncludingHidden(localX + 1, localZ)) {
			sides += 4;
		}
		if (this.isCrossedLocalIncludingHidden(localX, localZ - 1)) {
			sides += 2;
		}
		if (this.isCrossedLocalIncludingHidden(localX, localZ + 1)) {
			sides += 8;
		}

		return sides;
	}
}
