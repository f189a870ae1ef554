/*
 * Keeps land patches in insertion order, with a tile-hash to list-position index so that
 * membership tests and coordinate lookups skip scanning the list.
 */
using System.Collections.Generic;

public class LandPatchesList {
    public List<LandPatch> landPatches = new List<LandPatch>();
    private Dictionary<int, int> landPatchesCache = new Dictionary<int, int>();

    public void addLandPatch(LandPatch landPatch) {
        // A patch whose coordinates already have an entry is ignored, so the list holds no
        // duplicates.
        int hash = CrossedTileInfo.getTileHash(landPatch.x, landPatch.z);
        if(!landPatchesCache.ContainsKey(hash)) {
            landPatches.Add(landPatch);
            landPatchesCache.Add(hash, landPatches.Count - 1);
        }
    }

    public bool contains(LandPatch landPatch) {
        return contains(landPatch.x, landPatch.z);
    }

    public bool contains(int x, int z) {
        return landPatchesCache.ContainsKey(CrossedTileInfo.getTileHash(x, z));
    }

    public LandPatch getLandPatch(int x, int z) {
        // Throws KeyNotFoundException for a tile that was never added, so call contains first.
        return landPatches[landPatchesCache[CrossedTileInfo.getTileHash(x, z)]];
    }
}
