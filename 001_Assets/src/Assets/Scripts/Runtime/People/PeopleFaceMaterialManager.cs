/*
 * Builds the face-atlas lookups for people each time the asset is enabled. It makes sixteen eye
 * and sixteen brow UV offsets into an 8-by-8 grid. It also makes sixteen mouth materials cloned
 * from baseMaterial, each shifted to a cell of a 4-by-8 grid and ordered to match MouthType.
 * OnDisable destroys the clones that OnEnable created, so the two must stay paired.
 */
using System;
using UnityEngine;

public class PeopleFaceMaterialManager : ScriptableSingleton<PeopleFaceMaterialManager>
{
    /// <summary>
    /// Values are indices into mouthMaterials, so this order must match the array built in
    /// OnEnable.
    /// </summary>
    public enum MouthType
    {
        VERY_HAPPY = 0,
        HAPPY = 1,
        NEUTRAL = 2,
        SAD = 3,
        VERY_SAD = 4,
        ANGRY = 5,
        SICK = 6,
        VERY_SICK = 7,
        BARFING = 8,
        SHOUTING = 9,
        TILDE = 10,
        SMUG = 11,
        SURPRISED = 12,
        VERY_HAPPY_ALTERNATE = 13,
        SCREAMING = 14,
        BLANK = 15
    }

    public Material baseMaterial;

    /// <summary>
    /// Rebuilt in OnEnable rather than serialized. Index n maps to column n % 2 and row n / 2.
    /// </summary>
    [NonSerialized] public Vector2[] eyeUVOffsets;
    [NonSerialized] public Vector2[] browUVOffsets;
    /// <summary>
    /// Runtime clones owned by this asset and freed in OnDisable.
    /// </summary>
    [NonSerialized] public Material[] mouthMaterials;

    public void OnEnable()
    {
        eyeUVOffsets = new[] {
            getUVOffset(0, 0, 8, 8),
            getUVOffset(1, 0, 8, 8),
            getUVOffset(0, 1, 8, 8),
            getUVOffset(1, 1, 8, 8),
            getUVOffset(0, 2, 8, 8),
            getUVOffset(1, 2, 8, 8),
            getUVOffset(0, 3, 8, 8),
            getUVOffset(1, 3, 8, 8),
            getUVOffset(0, 4, 8, 8),
            getUVOffset(1, 4, 8, 8),
            getUVOffset(0, 5, 8, 8),
            getUVOffset(1, 5, 8, 8),
            getUVOffset(0, 6, 8, 8),
            getUVOffset(1, 6, 8, 8),
            getUVOffset(0, 7, 8, 8),
            getUVOffset(1, 7, 8, 8),
        };

        browUVOffsets = new[] {
            getUVOffset(0, 0, 8, 8),
            getUVOffset(1, 0, 8, 8),
            getUVOffset(0, 1, 8, 8),
            getUVOffset(1, 1, 8, 8),
            getUVOffset(0, 2, 8, 8),
            getUVOffset(1, 2, 8, 8),
            getUVOffset(0, 3, 8, 8),
            getUVOffset(1, 3, 8, 8),
            getUVOffset(0, 4, 8, 8),
            getUVOffset(1, 4, 8, 8),
            getUVOffset(0, 5, 8, 8),
            getUVOffset(1, 5, 8, 8),
            getUVOffset(0, 6, 8, 8),
            getUVOffset(1, 6, 8, 8),
            getUVOffset(0, 7, 8, 8),
            getUVOffset(1, 7, 8, 8),
        };

        // Column 0 holds MouthType 0 to 7 and column 1 holds 8 to 15, row by row. For example,
        // BARFING (8) is cell (1, 0), which gives offset (0.25, 0).
        mouthMaterials = new[]
        {
            getMaterial(0, 0, 4, 8), // Very happy
            getMaterial(0, 1, 4, 8), // Happy
            getMaterial(0, 2, 4, 8), // Neutral
            getMaterial(0, 3, 4, 8), // Sad
            getMaterial(0, 4, 4, 8), // Very sad
            getMaterial(0, 5, 4, 8), // Angry
            getMaterial(0, 6, 4, 8), // Sick
            getMaterial(0, 7, 4, 8), // Very sick
            getMaterial(1, 0, 4, 8), // Barfing
            getMaterial(1, 1, 4, 8), // Shouting
            getMaterial(1, 2, 4, 8), // Tilde
            getMaterial(1, 3, 4, 8), // Smug
            getMaterial(1, 4, 4, 8), // Surprised
            getMaterial(1, 5, 4, 8), // Very happy (alternate)
            getMaterial(1, 6, 4, 8), // Screaming
            getMaterial(1, 7, 4, 8), // Blank
        };
    }

    public void OnDisable()
    {
        // Skips cleanup when the array was never built.
        if (mouthMaterials == null)
        {
            return;
        }

        foreach (var m in mouthMaterials)
        {
            // Objects flagged HideAndDontSave are not released with the scene, so each clone is
            // destroyed explicitly.
            DestroyImmediate(m);
        }
    }

    Material getMaterial(int x, int y, int width, int height)
    {
        var mat = Instantiate(baseMaterial);
        mat.mainTextureOffset = getUVOffset(x, y, width, height);
        // Keeps the clone out of the hierarchy and out of saved data, which leaves OnDisable
        // responsible for it.
        mat.hideFlags = HideFlags.HideAndDontSave;
        return mat;
    }

    Vector2 getUVOffset(int x, int y, int width, int height)
    {
        // The offset is the cell's position as a fraction of the texture, with y negated so rows
        // step downward. For example, cell (1, 2) in an 8-by-8 grid gives (0.125, -0.25).
        return new Vector2((float) x / width, -(float) y / height);
    }
}
