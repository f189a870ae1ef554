using UnityEngine;

// Sound object that plays a single clip.
[System.Serializable]
public class TatClip : TatSoundObject
    {
    /// <summary>
    /// Play hands this clip to InstanciateChild.
    /// </summary>
    public AudioClip clip;
    }
