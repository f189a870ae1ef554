using UnityEngine;

/// <summary>
/// Sound modifier that holds a single TatParamSet. If this is triggered it simply alters the currently selected RTPC-value (also adjustable).
/// </summary>
[System.Serializable]
public class TatParamSet : TatSoundObject
    {
    [SerializeField]
    public string parameterName;

    public bool relativeMode = false;

    /// <summary>
    /// Range limits only inspector editing to -1..1. Code can assign any value.
    /// </summary>
    [SerializeField]
    [Range(-1, 1)]
    public float value = 0.0f;

    public void Init()
        {
        }
    }
