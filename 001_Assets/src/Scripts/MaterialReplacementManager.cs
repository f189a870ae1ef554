/*
 * Swaps every material slot of the attached Renderer for the material of the topmost entry in a
 * stack keyed by tag, while remembering the renderer's original shared materials and property
 * block so they can be put back. Entries are pushed and popped by tag, and pushing a tag that is
 * already present moves it to the top. After each change, apply updates the renderer only when the
 * top entry differs from the active one, and it tells entries through OnActiveChanged when they
 * lose or gain that role. Disabling the component restores the originals, and popping the last
 * entry restores them and destroys the component.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialReplacementManager : MonoBehaviour, OnKillListener
{
    private MaterialPropertyBlock originalPropertyBlock;
    /// <summary>
    /// Captured lazily on the first apply; null means nothing has been captured yet, so the next
    /// apply reads the renderer again.
    /// </summary>
    private Material[] originalMaterials;
    private Renderer meshRenderer;
    /// <summary>
    /// The entry whose material is on the renderer now; null while the originals are shown.
    /// </summary>
    private ReplacementEntry currentlyActiveReplacement;

    private List<ReplacementEntry> replacementStack = new List<ReplacementEntry>();

    private void Awake()
    {
        meshRenderer = GetComponent<Renderer>();
        originalPropertyBlock = new MaterialPropertyBlock();
    }

    private void Start()
    {
        apply();
    }

    private void OnEnable()
    {
        apply();
    }

    private void OnDisable()
    {
        reapplyOriginalMaterials();
    }

    public ReplacementEntry getReplacementEntry(string replacementTag)
    {
        // Searches from the top of the stack down and returns null when no entry has the tag.
        for (int i = replacementStack.Count - 1; i >= 0; i--)
        {
            if (replacementStack[i].replacementTag.Equals(replacementTag))
            {
                return replacementStack[i];
            }
        }

        return null;
    }

    public ReplacementEntry getActiveReplacementEntry()
    {
        return currentlyActiveReplacement;
    }

    public ReplacementEntry pushReplacementMaterial(Material replacementMaterial, MaterialPropertyBlock replacementMaterialPropertyBlock, string replacementTag)
    {
        ReplacementEntry replacementEntry = null;

        for (int i = 0; i < replacementStack.Count; i++)
        {
            // Searches from the bottom, so an existing entry is found wherever it sits.
            if (replacementStack[i].replacementTag.Equals(replacementTag))
            {
                // The tag is already on top, so only its property block is set again; the material
                // and block passed in are ignored and the existing entry is returned.
                if (i >= replacementStack.Count - 1)
                {
                    reapplyMaterialPropertyBlock();

                    return replacementStack[i];
                }

                // An entry lower in the stack is moved to the top with its old material and block,
                // not the new arguments; e.g. stack [A, B] with a push of A becomes [B, A].
                replacementEntry = replacementStack[i];
                replacementStack.RemoveAt(i);
                break;
            }
        }

        if (replacementEntry == null)
        {
            replacementEntry = new ReplacementEntry();
            replacementEntry.replacementTag = replacementTag;
            replacementEntry.replacementMaterial = replacementMaterial;
            replacementEntry.replacementMaterialPropertyBlock = replacementMaterialPropertyBlock;
        }

        replacementStack.Add(replacementEntry);
        apply();

        return replacementEntry;
    }

    public void popReplacementMaterial(string replacementTag)
    {
        for (int i = replacementStack.Count - 1; i >= 0; i--)
        {
            if (replacementStack[i].replacementTag.Equals(replacementTag))
            {
                replacementStack.RemoveAt(i);
                // After RemoveAt, i >= Count means the removed entry was the top, so the visible
                // material must change; removing a lower entry leaves the renderer as it is.
                if (i >= replacementStack.Count)
                {
                    apply();
                }
                break;
            }
        }

        // Also reached when the tag was not found and the stack is empty; either way the originals
        // come back and the component goes away.
        if (replacementStack.Count <= 0)
        {
            onKill();
        }
    }

    public void apply()
    {
        // Returns early while there is no Renderer on this GameObject.
        if (meshRenderer == null)
        {
            return;
        }

        // The originals are read before the first replacement is written, so they are never
        // replaced copies.
        if (originalMaterials == null)
        {
            originalMaterials = meshRenderer.sharedMaterials;
            meshRenderer.GetPropertyBlock(originalPropertyBlock);
        }

        if (replacementStack.Count <= 0)
        {
            return;
        }

        ReplacementEntry replacementEntry = replacementStack[replacementStack.Count - 1];
        // Skips work when the top is unchanged; reapply clears currentlyActiveReplacement to force
        // a full pass.
        if (replacementEntry == currentlyActiveReplacement)
        {
            return;
        }
        // The old entry hears false before the new one hears true.
        if (currentlyActiveReplacement != null)
        {
            currentlyActiveReplacement.onSetActive(this, false);
        }

        // One slot per original material, all filled with the same replacement, so a renderer with
        // several materials shows a single material everywhere.
        Material[] replacedMaterials = new Material[originalMaterials.Length];
        for (int i = 0; i < replacedMaterials.Length; i++)
        {
            replacedMaterials[i] = replacementEntry.replacementMaterial;
        }

        meshRenderer.sharedMaterials = replacedMaterials;
        currentlyActiveReplacement = replacementEntry;

        reapplyMaterialPropertyBlock();
        currentlyActiveReplacement.onSetActive(this, true);
    }

    public void reapply()
    {
        currentlyActiveReplacement = null;
        apply();
    }

    public void reapplyWithChangedOriginalMaterials()
    {
        // Makes the next apply capture the renderer's current shared materials and property block
        // again before reapplying.
        originalMaterials = null;
        reapply();
    }

    private void reapplyMaterialPropertyBlock()
    {
        if (meshRenderer == null || currentlyActiveReplacement == null)
        {
            return;
        }

        meshRenderer.SetPropertyBlock(currentlyActiveReplacement.replacementMaterialPropertyBlock);
    }

    private void reapplyOriginalMaterials()
    {
        // Does nothing until apply has captured the originals.
        if (meshRenderer != null && originalMaterials != null)
        {
            meshRenderer.sharedMaterials = originalMaterials;
            meshRenderer.SetPropertyBlock(originalPropertyBlock);
            if (currentlyActiveReplacement != null)
            {
                currentlyActiveReplacement.onSetActive(this, false);
            }
            currentlyActiveReplacement = null;
        }
    }

    public void onKill()
    {
        reapplyOriginalMaterials();
        // DestroyImmediate removes the component at once, not at the end of the frame.
        DestroyImmediate(this);
    }

    public class ReplacementEntry
    {
        public string replacementTag;
        public Material replacementMaterial;
        public MaterialPropertyBlock replacementMaterialPropertyBlock;

        public delegate void OnActiveChangedHandler(MaterialReplacementManager materialReplacementManager, ReplacementEntry replacementEntry, bool isActive);

        public event OnActiveChangedHandler OnActiveChanged;

        /// <summary>
        /// Raises OnActiveChanged with the manager and this entry; does nothing when there are no
        /// subscribers.
        /// </summary>
        public void onSetActive(MaterialReplacementManager materialReplacementManager, bool isActive)
        {
            if (OnActiveChanged != null)
            {
                OnActiveChanged(materialReplacementManager, this, isActive);
            }
        }
    }
}
