/*
 * Holds a serialized set of terrain tiles, stored as flat indices in rows of the park's width. The
 * matching LandPatch list is rebuilt lazily on first use. Running coordinate sums are kept next to
 * the list, so the center needs no rescan. Rectangle add and remove visit every tile in an
 * inclusive range and raise OnChanged once, only if at least one tile changed.
 */
using System.Collections.Generic;
using System;

public class TerrainCollection : SerializedRawObject {
    public delegate void OnChangedHandler(bool added, int fromX, int toX, int fromZ, int toZ);
    public event OnChangedHandler OnChanged;

    [Serialized]
    private readonly List<int> indices = new List<int>();

    private long sumX;
    private long sumZ;

    private List<LandPatch> patches;

    /// <summary>
    /// Only the first call fills the list and the sums from indices. Later calls return the cached
    /// list unchanged.
    /// </summary>
    private List<LandPatch> getOrLoadPatches() {
        if(patches == null) {
            patches = new List<LandPatch>();

            foreach(int index in indices) {
                int x, z;
                getPosition(index, out x, out z);

                patches.Add(getPatch(x, z));

                sumX += x;
                sumZ += z;
            }
        }

        return patches;
    }

    private int getIndex(int x, int z) {
        // Row-major flat index: with xSize 10, tile (3, 2) maps to 23, and getPosition turns 23
        // back into (3, 2).
        return z * GameController.Instance.park.xSize + x;
    }

    private void getPosition(int index, out int x, out int z) {
        int xSize = GameController.Instance.park.xSize;
        x = index % xSize;
        z = index / xSize;
    }

    private LandPatch getPatch(int x, int z) {
        return GameController.Instance.park.getTerrain(x, z);
    }

    private bool add(int x, int z) {
        int index = getIndex(x, z);
        // A tile that is already present counts as no change, so it adds nothing to the sums.
        if(indices.Contains(index)) {
            return false;
        }

        LandPatch patch = getPatch(x, z);
        // A null patch is not stored, and the tile is reported as unchanged.
        if(patch != null) {
            // The lazy load has to run before the index is added; otherwise it would count this
            // tile and the sums below would add it a second time.
            List<LandPatch> loadedPatches = getOrLoadPatches();
            indices.Add(index);
            loadedPatches.Add(patch);
            sumX += x;
            sumZ += z;
            return true;
        }

        return false;
    }

    private bool remove(int x, int z) {
        int index = getIndex(x, z);
        // Loading first keeps the sums consistent before one tile is subtracted.
        List<LandPatch> loadedPatches = getOrLoadPatches();
        if(indices.Remove(index)) {
            loadedPatches.Remove(getPatch(x, z));
            sumX -= x;
            sumZ -= z;
            return true;
        }

        return false;
    }

    public void add(int fromX, int toX, int fromZ, int toZ) {
        bool somethingChanged = false;

        // Both bounds are inclusive, so the range 0..1 by 0..1 visits four tiles.
        for(int x = fromX; x <= toX; x++) {
            for(int z = fromZ; z <= toZ; z++) {
                somethingChanged |= add(x, z);
            }
        }

        if(somethingChanged && OnChanged != null) {
            OnChanged(true, fromX, toX, fromZ, toZ);
        }
    }

    public void remove(int fromX, int toX, int fromZ, int toZ) {
        bool somethingChanged = false;

        for(int x = fromX; x <= toX; x++) {
            for(int z = fromZ; z <= toZ; z++) {
                somethingChanged |= remove(x, z);
            }
        }

        if(somethingChanged && OnChanged != null) {
            OnChanged(false, fromX, toX, fromZ, toZ);
        }
    }

    public UnityEngine.Vector3 center {
        get {
            int count = getOrLoadPatches().Count;
            // The average of tile corner coordinates, so an empty collection divides 0 by 0 and
            // gives NaN.
            float x = (float) sumX / count;
            float z = (float) sumZ / count;
            return GameController.Instance.park.getTerrainPointAt(new UnityEngine.Vector3(x, 0, z));
        }
    }

    public int tileCount {
        get {
            return indices.Count;
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<LandPatch> getLandPatches() {
        return getOrLoadPatches().AsReadOnly();
    }
}
