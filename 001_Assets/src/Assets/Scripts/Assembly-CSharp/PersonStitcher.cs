/*
 * Gives a person's rootGO a single skinned mesh built from chosen head, torso and legs prototypes.
 * It caches the result by that trio so later people with the same parts skip the build. On a cache
 * miss it collects every SkinnedMeshRenderer in the prototypes and maps each of their bones to the
 * same-named transform under rootGO. It then rewrites the bone weights to index that combined bone
 * list, merges all meshes into one, computes bind poses and stores the mesh, bones and material in
 * StitchedPersonMeshCache. On a hit it only looks up rootGO's own bones by the cached names. Both
 * paths end by rebinding the Animator.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PersonStitcher {
    public static void stitch(GameObject rootGO, BodyPartsContainer bodyPartsContainer, int head, int torso, int legs) {
        //stitch a new mesh
        GameObject headPrototype = null;
        // A body part is left out when the container holds none of that kind; the null prototype
        // then shows as an empty slot in the cache key.
        if (bodyPartsContainer.getHeadsCount(true) > 0) {
            headPrototype = bodyPartsContainer.getHead(head, true);
        }
        GameObject torsoPrototype = null;
        if (bodyPartsContainer.getTorsosCount(true) > 0) {
            torsoPrototype = bodyPartsContainer.getTorso(torso, true);
        }
        GameObject legsPrototype = null;
        if (bodyPartsContainer.getLegsCount(true) > 0) {
            legsPrototype = bodyPartsContainer.getLegs(legs, true);
        }

        if (!StitchedPersonMeshCache.Instance.contains(headPrototype, torsoPrototype, legsPrototype)) {
            List<SkinnedMeshRenderer> renderers = new List<SkinnedMeshRenderer>();
            if (headPrototype != null) {
                renderers.AddRange(headPrototype.GetComponentsInChildren<SkinnedMeshRenderer>(true));
            }
            if (torsoPrototype != null) {
                renderers.AddRange(torsoPrototype.GetComponentsInChildren<SkinnedMeshRenderer>(true));
            }
            if (legsPrototype != null) {
                renderers.AddRange(legsPrototype.GetComponentsInChildren<SkinnedMeshRenderer>(true));
            }

            List<Transform> bones = new List<Transform>();
            Dictionary<string, int> boneMap = new Dictionary<string, int>();
            List<BoneWeight> boneWeights = new List<BoneWeight>();
            List<CombineInstance> combineInstances = new List<CombineInstance>();

            int totalSubMeshCount = 0;

            //build bones
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in renderers) {
                totalSubMeshCount += skinnedMeshRenderer.sharedMesh.subMeshCount;
            }
            for (int i = 0; i < renderers.Count; i++) {
                SkinnedMeshRenderer skinnedMeshRenderer = renderers[i];
                Transform[] renderBones = skinnedMeshRenderer.bones;
                foreach (Transform bone in renderBones) {
                    // Bones are matched by name, so rootGO's hierarchy must contain every bone
                    // name used by the prototypes. Bones that are not found are logged and
                    // skipped.
                    Transform targetBone = rootGO.transform.FindRecursive(bone.name);
                    if (targetBone == null) {
                        Debug.LogError("Bone doesn't exist on root! " + bone.name);
                        continue;
                    }
                    // The prototype bone's local pose is copied first so the bind poses computed
                    // below match the pose the prototype meshes were skinned in.
                    targetBone.localPosition = bone.localPosition;
                    targetBone.localRotation = bone.localRotation;

                    // A bone shared by several renderers is appended again for each renderer, but
                    // boneMap keeps the index of its first occurrence, so every weight for that
                    // name points at that one entry.
                    bones.Add(targetBone);
                    if (!boneMap.ContainsKey(targetBone.name)) {
                        boneMap.Add(targetBone.name, bones.Count - 1);
                    }
                }
                BoneWeight[] meshBoneweights = skinnedMeshRenderer.sharedMesh.boneWeights;
                foreach (BoneWeight meshBoneweight in meshBoneweights) {
                    BoneWeight bw = meshBoneweight;
                    // Weight indices refer to the renderer's own bones array and are translated by
                    // name. If "Spine" is the renderer's bone 2 but entered the combined list at
                    // index 5, boneIndex0 = 2 becomes 5.
                    bw.boneIndex0 = getRemappedBoneIndex(renderBones[bw.boneIndex0], boneMap);
                    bw.boneIndex1 = getRemappedBoneIndex(renderBones[bw.boneIndex1], boneMap);
                    bw.boneIndex2 = getRemappedBoneIndex(renderBones[bw.boneIndex2], boneMap);
                    bw.boneIndex3 = getRemappedBoneIndex(renderBones[bw.boneIndex3], boneMap);
                    boneWeights.Add(bw);
                }

                CombineInstance combineInstance = new CombineInstance();
                combineInstance.mesh = skinnedMeshRenderer.sharedMesh;
                // The renderer's world matrix is baked into the combined vertices.
                combineInstance.transform = skinnedMeshRenderer.transform.localToWorldMatrix;
                combineInstances.Add(combineInstance);
            }
            List<Matrix4x4> bindPoses = new List<Matrix4x4>();
            for (int i = 0; i < bones.Count; i++) {
                // Each bind pose takes a vertex from rootGO's space into that bone's space, which
                // is the space the merged vertices are skinned in.
                bindPoses.Add(bones[i].worldToLocalMatrix * rootGO.transform.localToWorldMatrix);
            }

            Transform[] stitchedBones = bones.ToArray();

            //finally, create a single new skinned mesh renderer
            SkinnedMeshRenderer renderer = rootGO.GetComponent<SkinnedMeshRenderer>();
            if (renderer == null) {
                renderer = rootGO.AddComponent<SkinnedMeshRenderer>();
            }
            renderer.bones = stitchedBones;
            // The root bone and the material both come from the last collected renderer, which
            // belongs to the legs when legs exist.
            renderer.rootBone = rootGO.transform.FindRecursive(renderers[renderers.Count - 1].rootBone.name);
            renderer.sharedMaterial = renderers[renderers.Count - 1].sharedMaterial;
            Mesh stitchedMesh = new Mesh();
            stitchedMesh.name = "StitchedPeep " + StitchedPersonMeshCache.Instance.getHash(headPrototype, torsoPrototype, legsPrototype);
            // With mergeSubMeshes set to true the result has one submesh, which is why one
            // sharedMaterial is enough.
            stitchedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
            stitchedMesh.RecalculateBounds();
            // Weights are set after combining because they must match the new vertex array.
            // Instances and weights were appended in the same renderer order, so they line up
            // vertex for vertex.
            stitchedMesh.boneWeights = boneWeights.ToArray();
            stitchedMesh.bindposes = bindPoses.ToArray();
            renderer.sharedMesh = stitchedMesh;

            StitchedPersonMeshCache.CachedPersonMeshEntry cache = StitchedPersonMeshCache.Instance.add(stitchedMesh, headPrototype, torsoPrototype, legsPrototype);
            cache.bones = stitchedBones;
            cache.sharedMaterial = renderer.sharedMaterial;
            cache.sharedMesh = stitchedMesh;
        }
        else {
            //reuse cached mesh for speed
            StitchedPersonMeshCache.CachedPersonMeshEntry cache = StitchedPersonMeshCache.Instance.get(headPrototype, torsoPrototype, legsPrototype);
            SkinnedMeshRenderer renderer = rootGO.GetComponent<SkinnedMeshRenderer>();
            if (renderer == null) {
                renderer = rootGO.AddComponent<SkinnedMeshRenderer>();
            }
            // The cached transforms belong to the first rootGO that was stitched. Each new person
            // needs its own transforms, found by the cached names.
            Transform[] cachedBones = new Transform[cache.bones.Length];
            for (int i = 0; i < cache.bones.Length; i++) {
                cachedBones[i] = rootGO.transform.FindRecursive(cache.bones[i].name);
            }
            renderer.bones = cachedBones;
            // Picks the last prototype that exists, to get the same root bone the build branch
            // took from its last renderer.
            GameObject lastPrototype = legsPrototype != null ? legsPrototype : (torsoPrototype != null ? torsoPrototype : headPrototype);
            SkinnedMeshRenderer[] prototypeRenderers = lastPrototype.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            renderer.rootBone = rootGO.transform.FindRecursive(prototypeRenderers[prototypeRenderers.Length - 1].rootBone.name);
            renderer.sharedMaterial = cache.sharedMaterial;
            renderer.sharedMesh = cache.sharedMesh;
        }
        Animator animatorPrototype = rootGO.GetComponent<Animator>();
        //After removing SkinnedMeshRenders from the animated objects, rebind is called on enable. Because of a missing renderer, an internal NullReferenceException is thrown
        //The solution is to call rebind again, after the renderer is reattached
        animatorPrototype.Rebind();
    }

    /// <summary>
    /// Returns -1 and logs an error when the name was never added to the combined bone map.
    /// </summary>
    private static int getRemappedBoneIndex(Transform bone, Dictionary<string, int> stitchedBoneIndizes) {
        if (!stitchedBoneIndizes.ContainsKey(bone.name)) {
            Debug.LogError("Bone doesn't exist in list of combined bones! " + bone.name);
            return -1;
        }
        return stitchedBoneIndizes[bone.name];
    }
}
