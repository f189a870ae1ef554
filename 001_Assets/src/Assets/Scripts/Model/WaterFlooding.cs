/*
 * Static flood fill over land patches. Starting from the patch under a point, it spreads
 * breadth-first to each neighbour whose shared edge lies below the water height on both sides.
 * flood sets every reached patch to that height. unflood finds the body at the current water level
 * and sets it to zero. Both then pass the changed patches to the park's water listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class WaterFlooding {
    protected WaterFlooding() {

    }

    public static void flood(Vector3 position) {
        LandPatchesList waterBody = getFloodedTiles(position);

        foreach(LandPatch current in waterBody.landPatches) {
            current.WaterHeight = position.y;
        }

        GameController.Instance.park.triggerWaterChangedListeners(waterBody.landPatches.ToArray());
    }

    public static void unflood(Vector3 position) {
        LandPatch terrain = GameController.Instance.park.getTerrain(position);

        // Returns early when the patch has no water, so the fill below starts from an existing
        // level.
        if(!terrain.hasWater()) {
            return;
        }

        Vector3 worldPos = position;
        worldPos.y = terrain.WaterHeight;
        LandPatchesList waterBody = getFloodedTiles(worldPos);

        foreach(LandPatch current in waterBody.landPatches) {
            current.WaterHeight = 0.0f;
        }

        GameController.Instance.park.triggerWaterChangedListeners(waterBody.landPatches.ToArray());
    }

    public static LandPatchesList getFloodedTiles(Vector3 position) {
        LandPatchesList waterBody = new LandPatchesList();

        Queue<LandPatch> patches = new Queue<LandPatch>();
        float waterHeight = position.y;

        LandPatch terrain = GameController.Instance.park.getTerrain(position);
        // If the height is not above the patch's lowest point, the queue stays empty and an empty
        // list is returned.
        if(waterHeight > terrain.getLowestHeight()) {
            patches.Enqueue(terrain);
        }

        while(patches.Count > 0) {
            LandPatch building = patches.Dequeue();
            // A patch can be queued several times before it is visited, so repeat entries are
            // skipped here.
            if(waterBody.contains(building)) continue;

            waterBody.addLandPatch(building);

            foreach(LandPatchNeighbour neighbour in building.getAdjacent()) {
                if(waterBody.contains(neighbour.landPatch)) continue;

                float heightBetweenTiles = building.getSideLowestHeight(neighbour.side);
                // The neighbour's edge is read with side + 2, so both sides of the shared border
                // must lie below the water for the fill to pass.
                float heightBetweenTilesOfOtherBuilding = neighbour.landPatch.getSideLowestHeight(neighbour.side + 2);
                if(waterHeight > heightBetweenTiles && waterHeight > heightBetweenTilesOfOtherBuilding) {
                    patches.Enqueue(neighbour.landPatch);
                }
            }
        }

        return waterBody;
    }
}
