using UnityEngine;

/// <summary>
/// Contains all target-data relevant for the 'setup'-part of Tat.
/// </summary>
[System.Serializable]
public class TatSetupProp
    {
    /// <summary>
    /// Flags only; nothing in this class enforces them.
    /// </summary>
    [Header("Setup")]
    //State
    public bool BypassFx;
    public bool BypassListenerFx;
    public bool IgnoreListenerPause;
    public bool IgnoreListenerVolume;
    }
