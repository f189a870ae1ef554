/*
 * Draws a TerrainCollection as a tinted highlight. It owns a material copy and a highlight object,
 * both created on the first setCollection call, and fills the highlight from the collection's
 * patches. Afterwards it follows the collection's OnChanged events, adding or removing each patch
 * in the changed rectangle before rendering again. Switching collections moves the event
 * subscription, so only the current collection drives updates.
 */
using UnityEngine;

public class TerrainCollectionVisualization : MonoBehaviour {
    public Material terrainTileMaterial;

    private TerrainAreaHighlight terrainAreaHighlight;
    private Material terrainMaterialInstance;

    private TerrainCollection collection;
    private Color __color = Color.white;
    public Color color {
        get {
            return __color;
        }
        set {
            // This setter keeps the caller's alpha and renders at once. It depends on
            // setCollection having created the material and highlight.
            __color = value;
            updateColorUI();
            terrainAreaHighlight.render();
        }
    }

    public void setCollection(TerrainCollection collection, Color color) {
        // Alpha is forced to 0.2 before the comparison below, so re-setting the same collection
        // only reacts to a change in RGB.
        color.a = 0.2f;

        // Same collection: only the tint is refreshed; tiles are not rebuilt and nothing is
        // rendered.
        if(this.collection == collection) {
            if(__color != color) {
                __color = color;
                updateColorUI();
            }
            return;
        }

        __color = color;
        if(this.collection != null) {
            // Unsubscribing from the previous collection stops its edits from reaching this
            // highlight.
            this.collection.OnChanged -= onChanged;
        }

        this.collection = collection;
        if(collection != null) {
            collection.OnChanged += onChanged;
        }

        if(terrainMaterialInstance == null) {
            terrainMaterialInstance = Instantiate(terrainTileMaterial);
        }

        if(terrainAreaHighlight == null) {
            terrainAreaHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
            terrainAreaHighlight.setMaterial(terrainMaterialInstance);
            terrainAreaHighlight.transform.parent = transform;
        }

        updateColorUI();

        // The highlight is cleared and refilled on every collection switch, so passing null leaves
        // it empty.
        removePatches();
        if(collection != null) {
            addPatches();
        }

        terrainAreaHighlight.render();
    }

    private void addPatches() {
        System.Collections.ObjectModel.ReadOnlyCollection<LandPatch> patches = collection.getLandPatches();
        foreach(LandPatch current in patches) {
            terrainAreaHighlight.addLandPatch(current);
        }
    }

    private void removePatches() {
        terrainAreaHighlight.clear();
    }

    private void onChanged(bool added , int fromX, int toX, int fromZ, int toZ) {
        for(int x = fromX; x <= toX; x++) {
            for(int z = fromZ; z <= toZ; z++) {
                // Tiles in the event range without a patch are skipped.
                LandPatch patch = GameController.Instance.park.getTerrain(x, z);
                if(patch == null) {
                    continue;
                }

                if(added) {
                    terrainAreaHighlight.addLandPatch(patch);
                } else {
                    terrainAreaHighlight.removeLandPatch(patch);
                }
            }
        }

        terrainAreaHighlight.render();
    }

    private void OnDestroy() {
        if(GameController.Instance.isQuittingGame)
            return;

        // Passing null unsubscribes from the current collection before the owned objects are
        // destroyed.
        setCollection(null, Color.black);

        if(terrainMaterialInstance != null) {
            Destroy(terrainMaterialInstance);
        }

        if(terrainAreaHighlight != null) {
            Destroy(terrainAreaHighlight.gameObject);
        }
    }

    private void updateColorUI() {
        Color color = __color;
        terrainMaterialInstance.color = color;
    }
}
