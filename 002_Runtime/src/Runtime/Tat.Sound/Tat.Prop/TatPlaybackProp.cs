using UnityEngine;

/// <summary>
/// Contains all target-data relevant for the 'playback'-part of Tat.
/// </summary>
[System.Serializable]
public class TatPlaybackProp
    {
    /// <summary>
    /// Plain serialized flags with no validation here. Probability defaults to 100.
    /// </summary>
    public bool WeightedPlayback = false;

    [Header("Playback")]
    public float Probability = 100;
    public bool PlayContinousOverride = true;

    public bool RandomizeList = true;
    public bool DontRepeatLast = true;
    }
