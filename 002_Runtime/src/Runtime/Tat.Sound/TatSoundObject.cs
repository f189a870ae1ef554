/*
 * Base sound asset holding volume, voice limits, fades and property blocks. Play starts it through
 * TatManager: at the given parent, at the listener when no parent is given, or at the world origin
 * when there is no listener either.
 */
using UnityEngine;
using UnityEngine.Audio;

// Base of every Tat sound asset: its mix settings, property blocks and runtime state.
[System.Serializable]
public class TatSoundObject : ScriptableObject
    {
    public float volumeDb = 0f;
    /// <summary>
    /// Converted through TatUtil.DecibelToLinear: 0 dB gives 1, −20 dB gives 0.1, and −80 dB or
    /// lower gives 0.
    /// </summary>
    public float MainVolume { get { return TatUtil.DecibelToLinear(volumeDb); } }
    /// <summary>
    /// Falls back to 0 while no manager or config exists.
    /// </summary>
    public float MinimumVolume { get { return TatManager.Instance != null && TatManager.Instance.config != null ? TatManager.Instance.config.MinVolume : 0f; } }
    public AudioMixerGroup MixerGroup;
    public byte Priority = 128;
    public int MaxVoices = 0;
    public bool DestroyOldest = false;
    public float fadeInTime = 0f;
    public float fadeOutTime = 0f;
    public TatSoundObject _followAction;

    public TatPlaybackProp playbackProp = new TatPlaybackProp();
    public TatAudioProp audioProp = new TatAudioProp();
    public TatSpacialProp spacialProp = new TatSpacialProp();
    public TatSetupProp setupProp = new TatSetupProp();
    public TatRtpcProp rtpcProp = new TatRtpcProp();

    /// <summary>
    /// Runtime state is not serialized, so it is never saved into the asset.
    /// </summary>
    [System.NonSerialized]
    public TatState objectState = new TatState();

    public TatInstance Play(Transform parent = null, float inputParameter01 = -1f)
        {
        if (parent == null) parent = TatListener.Transform;
        if (parent == null) return TatManager.PlaySound(this, Vector3.zero, inputParameter01);
        return TatManager.PlaySound(this, parent, inputParameter01);
        }
    }
