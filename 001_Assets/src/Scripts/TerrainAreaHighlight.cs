/*
 * Draws highlighted land patches by grouping them into square chunks of chunkSize units. Each
 * chunk is a TerrainAreaHighlightChunk, created from a prefab on first use and keyed by
 * getChunkID. Callers clear, add the patches to highlight again, then render, and each chunk
 * rebuilds its mesh only if its set of patches changed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlight : MonoBehaviour
{
    private Dictionary<int, TerrainAreaHighlightChunk> chunks = new Dictionary<int, TerrainAreaHighlightChunk>();
    public TerrainAreaHighlightChunk terrainAreaHighlightChunkGO;
    private Material material;
    protected int chunkSize = 80;

    public void setMaterial(Material material)
    {
        this.material = material;
        foreach (TerrainAreaHighlightChunk chunk in this.chunks.Values)
        {
            chunk.meshRenderer.sharedMaterial = material;
        }
    }

    public virtual void clear()
    {
        foreach (TerrainAreaHighlightChunk chunk in this.chunks.Values)
        {
            chunk.clear();
        }
    }

    public void render()
    {
        foreach (TerrainAreaHighlightChunk chunk in this.chunks.Values)
        {
            chunk.render();
        }
    }

    public void addLandPatch(LandPatch landPatch)
    {
        if(landPatch == null)
            return;

        TerrainAreaHighlightChunk chunk = null;
        int id = this.getChunkID(landPatch);
        if (!this.chunks.TryGetValue(id, out chunk))
        {
            // A new chunk gets the current material and sits at its cell's corner; integer
            // division floors, so x = 170 gives 160.
            chunk = Object.Instantiate(terrainAreaHighlightChunkGO);
            chunk.meshRenderer.sharedMaterial = material;
            chunk.transform.parent = this.transform;
            chunk.transform.position = new Vector3(landPatch.x / chunkSize * chunkSize, 0, landPatch.z / chunkSize * chunkSize);
            this.chunks.Add(id, chunk);
        }
        chunk.addLandPatch(landPatch);
    }

    public void removeLandPatch(LandPatch landPatch)
    {
        // A patch whose chunk was never created is ignored.
        if(landPatch == null)
            return;
        
        TerrainAreaHighlightChunk chunk = null;
        int id = this.getChunkID(landPatch);
        if (this.chunks.TryGetValue(id, out chunk))
        {
            chunk.removeLandPatch(landPatch);
        }
    }

    private int getChunkID(LandPatch landPatch)
    {
        int x = landPatch.x / chunkSize;
        int y = landPatch.z / chunkSize;
        int columns = GameController.Instance.park.xSize / chunkSize;
        int rows = (GameController.Instance.park.zSize + chunkSize - 1) / chunkSize;
        // Row-major ID with rows = ceil(zSize / chunkSize). For example, a zSize of 200 gives 3
        // rows, so a patch at x 170, z 90 lands in cell (2, 1) with ID 7.
        return x * rows + y;
    }
}
