using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// Data-Structure that holds all references that its instance (held by TatManager) needs to function as a state-machine.
/// It's used to notice whenever a mixer pitch change occurs, for example.
/// </summary>
[System.Serializable]
public class TatManagerState
    {
    /// <summary>
    /// Every field is NonSerialized, so state is runtime-only and starts at its defaults each
    /// session.
    /// </summary>
    [System.NonSerialized]
    public AudioListener listener;
    [System.NonSerialized]
    public AudioMixer Mixer;

    [System.NonSerialized]
    public Scene CurrentScene;
    [System.NonSerialized]
    public Scene PreviousScene;

    [System.NonSerialized]
    public float roomSize;

    [System.NonSerialized]
    public bool slowMotion;
    [System.NonSerialized]
    public bool TatDebug;

    [System.NonSerialized]
    public bool railCart_started;
    
    /// <summary>
    /// Both pitches start at 1, so no pitch change is seen at startup.
    /// </summary>
    [System.NonSerialized]
    public float currentPitch = 1;
    [System.NonSerialized]
    public float previousPitch = 1;
    }
