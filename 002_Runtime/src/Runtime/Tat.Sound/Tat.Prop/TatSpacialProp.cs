/*
 * Serializable spatial settings for a sound, with inspector defaults.
 */
using UnityEngine;

/// <summary>
/// Contains all target-data relevant for the 'spacial'-part of Tat.
/// </summary>
[System.Serializable]
public class TatSpacialProp
    {
    [Header("Spacial Settings")]
    public TatManager.SpacialMode spacialMode = TatManager.SpacialMode.spacial;
    [Range(0, 1)]
    public float SpacialBlend = 1;
    [Range(0, 5)]
    public float DopplerLevel = 1;
    [Range(0, 1.1f)]
    public float ReverbZoneMix = 1;

    public bool _forceToPoint = false;
    [Range(-1, 1)]
    public float Pan = 0;
    [Range(0, 360)]
    public int Spread = 0;

    public bool Hrtf = false;

    public TatManager.AvailableFallOffs FallOff;

    /// <summary>
    /// Range attributes limit only inspector sliders; code assignments are not clamped.
    /// </summary>
    [Range(0, 500)]
    public float MinDistance = 1;
    [Range(0, 500)]
    public float MaxDistance = 100;
    }
