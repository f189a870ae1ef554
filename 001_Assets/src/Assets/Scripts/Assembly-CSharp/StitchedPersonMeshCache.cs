/*
 * Process-wide cache of stitched person meshes. Each entry is keyed by the instance IDs of the
 * head, torso and legs prototypes. The cache is created on first access and kept across scene
 * loads. add returns an empty entry that the caller fills in.
 */
using System.Collections.Generic;
using UnityEngine;

class StitchedPersonMeshCache : MonoBehaviour {
    private Dictionary<string, CachedPersonMeshEntry> meshCache = new Dictionary<string, CachedPersonMeshEntry>();
    private static StitchedPersonMeshCache __instance;

    public class CachedPersonMeshEntry {
        public Mesh sharedMesh;
        public Transform[] bones;
        public Material sharedMaterial;
    }

    public static StitchedPersonMeshCache Instance {
        get {
            // Created on first access on a new GameObject. DontDestroyOnLoad keeps it, and its
            // meshes, alive through scene changes.
            if (__instance == null) {
                GameObject go = new GameObject("StitchedPersonMeshCache");
                __instance = go.AddComponent<StitchedPersonMeshCache>();
                DontDestroyOnLoad(__instance);
            }
            return __instance;
        }
    }

    public bool contains(GameObject headGO, GameObject torsoGO, GameObject legsGO) {
        string hash = getHash(headGO, torsoGO, legsGO);
        return meshCache.ContainsKey(hash);
    }

    public CachedPersonMeshEntry get(GameObject headGO, GameObject torsoGO, GameObject legsGO) {
        string hash = getHash(headGO, torsoGO, legsGO);
        // The indexer throws KeyNotFoundException for an unknown trio, so check contains first, as
        // PersonStitcher does.
        return meshCache[hash];
    }

    public CachedPersonMeshEntry add(Mesh mesh, GameObject headGO, GameObject torsoGO, GameObject legsGO) {
        CachedPersonMeshEntry entry = new CachedPersonMeshEntry();
        // Dictionary.Add throws if the trio is already cached, so this must be called only after
        // contains returned false.
        meshCache.Add(getHash(headGO, torsoGO, legsGO), entry);
        return entry;
    }

    public string getHash(GameObject headGO, GameObject torsoGO, GameObject legsGO) {
        // A missing part leaves its slot empty: head ID 1234, no torso and legs ID -88 give
        // "1234//-88". Instance IDs are only stable within one run.
        return (headGO != null ? headGO.GetInstanceID().ToString() : string.Empty) + "/" +
               (torsoGO != null ? torsoGO.GetInstanceID().ToString() : string.Empty) + "/" +
               (legsGO != null ? legsGO.GetInstanceID().ToString() : string.Empty);
    }
}
