/*
 * Holds one blueprint PNG on disk with its parsed header, a preview texture loaded on first
 * request and category tags built from the ride and deco types the header lists. The manager sets
 * path and header, the preview is read from the same file, and unloadPreviewImage frees it so the
 * next request reloads it.
 */
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using UnityEngine;

public class BlueprintFile : AbstractGameContent {
    
    private Texture2D texture;

    /// <summary>
    /// Entries are Tracked Rides/ or Flat Rides/ followed by the prefab's unlocalized name, or the
    /// single tag Deco, all appended in setHeader.
    /// </summary>
    public List<string> categoryTags = new List<string>();

    public BlueprintFile() {
        
    }

    public BlueprintHeader blueprintHeader {
        get;
        private set;
    }

    public override Texture2D getPreviewImage() {
        if (texture == null && File.Exists(path)) {
            byte[] bytes = File.ReadAllBytes(path);
            // The 2x2 size is only a placeholder, since LoadImage resizes the texture to the PNG's
            // own dimensions.
            texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.LoadImage(bytes);
        }

        return texture;
    }

    public override string getName() {
        return blueprintHeader.name;
    }

    public void unloadPreviewImage() {
        if (texture == null) {
            return;
        }
        GameObject.Destroy(texture);
        texture = null;
    }

    public void setHeader(BlueprintHeader header) {
        this.blueprintHeader = header;

        if (header.containsTrackedRides()) {
            foreach (string t in header.getTrackedRideTypes()) {
                TrackedRide trackedRide = AssetManager.Instance.getPrefab<TrackedRide>(t);
                if (trackedRide == null) {
                    // Types with no matching prefab get no tag.
                    continue;
                }
                categoryTags.Add("Tracked Rides/" + trackedRide.getUnlocalizedName());
            }
        }

        if (header.containsFlatRides()) {
            foreach (string t in header.getFlatRideTypes()) {
                FlatRide flatRide = AssetManager.Instance.getPrefab<FlatRide>(t);
                if (flatRide == null) {
                    continue;
                }
                categoryTags.Add("Flat Rides/" + flatRide.getUnlocalizedName());
            }
        }
        
        // A blueprint is tagged Deco only when it holds no tracked or flat rides at all.
        if (header.containsDeco() && !header.containsTrackedRides() && !header.containsFlatRides()) {
            categoryTags.Add("Deco");
        }
    }
}
