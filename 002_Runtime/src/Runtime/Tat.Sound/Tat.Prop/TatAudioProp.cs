/*
 * Serializable audio settings for a sound: looping, volume and pitch randomization, and low- and
 * high-pass filter settings. Each property setter clamps its value, but Unity writes the private
 * serialized fields directly, so values loaded from assets bypass these clamps.
 */
using UnityEngine;

/// <summary>
/// Contains all target-data relevant for the 'audio'-part of Tat.
/// </summary>
[System.Serializable]
public class TatAudioProp
    {
    [SerializeField]
    private bool _clipLooping;
    public bool Looping { get { return _clipLooping; } set { _clipLooping = value; } }


    [SerializeField]
    private bool _randomizeVolume;
    public bool RandomizeVolume { get { return _randomizeVolume; } set { _randomizeVolume = value; } }
    [SerializeField]
    private float _randomVolumeRange;
    /// <summary>
    /// Stored range is clamped to -12..0, so it can never be positive through this setter.
    /// </summary>
    public float RandomVolumeRange { get { return _randomVolumeRange; } set { _randomVolumeRange = Mathf.Clamp(value, -12, 0); } }

    [SerializeField]
    private float _pitch = 1;
    /// <summary>
    /// Defaults to 1; the setter clamps to -36..36.
    /// </summary>
    public float MainPitch { get { return _pitch; } set { _pitch = Mathf.Clamp(value, -36, 36); } }
    [SerializeField]
    private bool _randomizePitch;
    public bool RandomizePitch { get { return _randomizePitch; } set { _randomizePitch = value; } }
    [SerializeField]
    private float _randomPitchRange;
    public float RandomPitchRange { get { return _randomPitchRange; } set { _randomPitchRange = Mathf.Clamp(value, 0, +12); } }

    [SerializeField]
    private bool _lpf;
    public bool LowFilterEnable { get { return _lpf; } set { _lpf = value; } }
    [SerializeField]
    private float _lpfFrequency = 22000;
    /// <summary>
    /// Default 22000 is the top of the clamp range, and the high-pass default of 10 is its bottom.
    /// </summary>
    public float LowFilterFreq { get { return _lpfFrequency; } set { _lpfFrequency = Mathf.Clamp(value, 10, 22000); } }
    [SerializeField]
    private float _lpfQ = 1;
    public float LowFilterQ { get { return _lpfQ; } set { _lpfQ = Mathf.Clamp(value, 1, 10); } }

    [SerializeField]
    private bool _hpf;
    public bool HighFilterEnable { get { return _hpf; } set { _hpf = value; } }
    [SerializeField]
    private float _hpfFrequency = 10;
    public float HighFilterFreq { get { return _hpfFrequency; } set { _hpfFrequency = Mathf.Clamp(value, 10, 22000); } }
    [SerializeField]
    private float _hpfQ = 1;
    public float HighFilterQ { get { return _hpfQ; } set { _hpfQ = Mathf.Clamp(value, 1, 10); } }
    }
