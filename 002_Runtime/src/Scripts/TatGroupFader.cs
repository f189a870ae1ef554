/*
 * Fades the SFX and music mixer parameters toward target levels each frame. Start reads the
 * mixer's current levels, converts them from decibels to linear values and takes them as both the
 * starting point and the ceiling. Update then eases each volume toward its target and writes it
 * back in decibels through the static setters.
 */
using UnityEngine;
using UnityEngine.Audio;

public class TatGroupFader : MonoBehaviour
{
    private static TatGroupFader _instance = null;
    public static TatGroupFader Instance { get => _instance; }

    public AudioMixer mixer;
    public string sfxVolumeParameter, musicVolumeParameter;

    public bool enable = true;

    [Range(0f, 1f)]
    public float sfxTarget = 1f, musicTarget = 1f;
    [HideInInspector]
    public float sfxVolume = 1f, musicVolume = 1f;

    /// <summary>
    /// Ceilings taken from the mixer at start; Update lowers any target above them to the ceiling.
    /// </summary>
    private float sfxMax = 1f, musicMax = 1f;

    /// <summary>
    /// step is the per-frame lerp fraction; threshhold is the gap below which a value snaps to its
    /// target.
    /// </summary>
    private float step = 0.045f, threshhold = 0.0002f;

    private void Start()
    {
        if (_instance == null) { _instance = this; }
        if (TatManager.Instance != null)
        {
            mixer = TatManager.Instance.config._mixer;
            if (mixer != null)
            {
                mixer.GetFloat(sfxVolumeParameter, out sfxTarget);
                mixer.GetFloat(musicVolumeParameter, out musicTarget);
                sfxVolume = sfxMax = sfxTarget = TatUtil.DecibelToLinear(sfxTarget);
                musicVolume = musicMax = musicTarget = TatUtil.DecibelToLinear(musicTarget);
                if (TatManager.Instance.config.debugMode) { Debug.Log("TAT - group fader initialized! (" + sfxTarget + "; " + musicTarget + ")"); }
            }
        }
        else
        {
            Debug.Log("TAT - group fader not initialized!");
        }
    }

    void Update()
    {
        if (enable)
        {
            if (sfxVolume != sfxTarget)
            {
                if (sfxTarget > sfxMax) sfxTarget = sfxMax;
                sfxVolume = Mathf.Clamp(Transition(sfxVolume, sfxTarget), 0f, sfxMax);
                SetSfxVolume(sfxVolume);
            }
            if (musicVolume != musicTarget)
            {
                if (musicTarget > musicMax) musicTarget = musicMax;
                musicVolume = Mathf.Clamp(Transition(musicVolume, musicTarget), 0f, musicMax);
                SetMusicVolume(musicVolume);
            }
        }
    }

    /// <summary>
    /// Goes through the first registered instance, so a TatGroupFader whose Start has already run
    /// must exist.
    /// </summary>
    public static void SetSfxVolume(float target)
    {
        Instance.mixer.SetFloat(Instance.sfxVolumeParameter, TatUtil.LinearToDecibel(target));
    }

    public static void SetMusicVolume(float target)
    {
        Instance.mixer.SetFloat(Instance.musicVolumeParameter, TatUtil.LinearToDecibel(target));
    }

    /// <summary>
    /// Covers 4.5% of the remaining gap per frame: going from 1 toward 0 gives 0.955, then 0.912.
    /// Within 0.0002 of the target the value snaps to it, so the inequality checks in Update
    /// eventually stop firing.
    /// </summary>
    private float Transition(float start, float target)
    {
        float result;
        if (target < start && (start - target) < threshhold)
        {
            result = target;
        }
        else if (target > start && (target - start) < threshhold)
        {
            result = target;
        }
        else
        {
            result = Mathf.Lerp(start, target, step);
        }
        return result;
    }
}
