/*
 * Builds one tile of a flat ride's platform. A neighbour bitmask chooses its path tile mesh, with
 * the ride exit's mirrored material applied when one is set. Fences are added on the sides with no
 * connected neighbour, unless the ride disables fences or a wall on that side at the same height
 * removes handrails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FlatRidePlatform : AttractionPlatform
{
    /// <summary>
    /// Stays null until the first non-blueprint spawnFences call.
    /// </summary>
    private List<GameObject> fences;
    public GameObject tile { get; protected set; }
    private Material mirrorMaterial;

    protected override void Reset()
    {
        base.Reset();
        platformHeight = 0f;
    }

    /// <summary>
    /// Non-preview tiles are queued for runtime batching after their tile and fences exist.
    /// </summary>
    protected override void spawnDecorators()
    {
        base.spawnDecorators();

        spawnCorrectTile();
        spawnFences();

        if (!isPreview)
        {
            RuntimeBatcher.Instance.addToBatchQueue(gameObject);
        }
    }

    /// <summary>
    /// Existing fences are destroyed first, so repeated calls such as from setDisableFences replace
    /// rather than add. Blueprints get none. Bits 0x1, 0x2, 0x4 and 0x8 map to sides 0 to 3, and a
    /// clear bit means no neighbour there, so a fence is placed.
    /// </summary>
    public void spawnFences()
    {
        if (fences != null)
        {
            foreach (var fenceGO in fences)
            {
                Destroy(fenceGO);
            }
            fences.Clear();
        }

        if (isBlueprint)
        {
            return;
        }

        if (fences == null)
        {
            fences = new List<GameObject>();
        }

        var tileMapping = getTileMappingBitmask();
        if ((tileMapping & 0x1) <= 0) spawnFenceAt(0, -1, 0);
        if ((tileMapping & 0x2) <= 0) spawnFenceAt(1, 0, 1);
        if ((tileMapping & 0x4) <= 0) spawnFenceAt(0, 1, 2);
        if ((tileMapping & 0x8) <= 0) spawnFenceAt(-1, 0, 3);
    }

    /// <summary>
    /// The cast to FlatRide is used unguarded, so the owning attraction must be a flat ride.
    /// </summary>
    protected virtual void spawnFenceAt(int dx, int dz, int side)
    {
        var ride = attraction as FlatRide;
        if (ride.disableFences) {
            return;
        }

        var rideFenceStyle = ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(ride.fenceStyle);
        if (rideFenceStyle == null || rideFenceStyle.fenceGO == null)
        {
            return;
        }

        var walls = gameController.park.walls.getWallsForSide(intPosition.x, intPosition.z, side);
        foreach (var wall in walls)
        {
            if (wall.removeAdjacentHandrails &&
                Mathf.RoundToInt(wall.transform.position.y) == intPosition.y)
            {
                return;
            }
        }

        var fenceGO = Instantiate(rideFenceStyle.fenceGO);
        setTopSidePosition(fenceGO, 0.4875f, side);
        fences.Add(fenceGO);
    }

    /// <summary>
    /// The previous tile is destroyed first, and a mirror material stored earlier is reapplied to
    /// the new one.
    /// </summary>
    protected virtual void spawnCorrectTile()
    {
        if (tile != null)
        {
            Destroy(tile);
        }

        var tileMapping = getTileMappingBitmask();
        tile = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileFor(tileMapping);
		if (mirrorMaterial != null) {
			tile.GetComponent<Renderer>().sharedMaterial = mirrorMaterial;
		}

        tile.transform.parent = transform;
        tile.transform.localPosition = new Vector3(0, 0.004f, 0);
    }

    /// <summary>
    /// Stored so that tiles respawned later also use it.
    /// </summary>
    public void setMirrorMaterial(Material material)
    {
        mirrorMaterial = material;
        if (tile != null)
        {
            tile.GetComponent<Renderer>().sharedMaterial = mirrorMaterial;
        }
    }

    protected override bool alwaysSpawnPlatform()
    {
        return true;
    }
}
