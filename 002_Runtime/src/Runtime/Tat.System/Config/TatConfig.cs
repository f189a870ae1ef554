/*
 * Asset holding system-wide settings: the RTPC library, mixer groups, the pitch-subscription list,
 * scene-change sounds, voice limits and asset folder paths. Scene entries are plain structs whose
 * Trigger and Stop act on TatManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

/// <summary>
/// Holds all the important prefab paths for the TatManager and it's library-versions of their corresponding Tat-objects.
/// TatPrefabHost (which uses the path to the TatPoolHost) will instantiate the TatManager prefab (which itself uses the paths to the libraries and creates actual copies of the TatPrefab-objects).
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "TatConfig", menuName = "Tat/TatConfig", order = 1)]
public class TatConfig : ScriptableObject
    {
    [Header("Base Config:")]
    [SerializeField]
    public TatRtpcLibrary rtpcs;

    [SerializeField]
    public TatEditorTools TatEditorTools;

    [Header("Tat System Setup:")]
    public float MinVolume;

    public bool enableMixerPitch = false;
    public AudioMixer _mixer;
    public AudioMixerGroup music;
    public AudioMixerGroup sfx;
    public AudioMixerGroup vo;
    public GameObject _ambRigPrefab;
    public bool debugMode = false;

    [Header("Mixer Pitch Subscriptions:")]
    public List<MixerPitchSubscription> mixerPitchSubsriptions;

    public TatSoundObject slowDownSound;
    public TatSoundObject speedUpSound;

    public OnSceneChangeEvent fallbackScene;
    public List<OnSceneChangeEvent> scenes;


    #region VOICE_STEALING_SETUP

    /// <summary>
    /// Read by the pool's EnsureSetup into its own minimum and maximum once; later edits to this
    /// asset do not reach an already set-up pool.
    /// </summary>
    public int MinVoiceCount = 16;
    public int MaxVoiceCount = 96;
    public bool ReparentTransform = true;
    public bool CheckSceneChanges = true;

    #endregion


    #region TRANSITION_SETUP

    [Header("Scene Change Handlers:")]
    public float fadeoutTime = 1.0f;

    #endregion


    #region OBJECT_PATHS

    [Header("TatPoolHost Prefab:")]
    public string HostPrefabPath        =   "Assets/Extensions/TAT/Prefabs/TatPoolHost.prefab";

    [Header("Tat Object Paths:")]
    public string SoundPath             =   "Assets/Audio/TAT/Data/TatSound/";
    public string SoundContainerPath    =   "Assets/Audio/TAT/Data/TatSoundContainer/";
    public string StopEventPath         =   "Assets/Audio/TAT/Data/TatStop/";
    public string ParamSetPath          =   "Assets/Audio/TAT/Data/TatParamSet/";
    public string AmbPath               =   "Assets/Audio/TAT/Data/TatAmbience/";
    public string ClipPath              =   "Assets/Audio/TAT/Data/TatClip/";
    public string SoundbankPath         =   "Assets/Audio/TAT/Data/Soundbank/";

    #endregion
    }

[System.Serializable]
public class MixerPitchSubscription
    {
    [SerializeField]
    public string mixerGroup;
    public bool clamping = false;
    public float offset = 0;
    public Vector2 clampingRange = new Vector2(0,2);
    public float factor = 1;
    }



/// <summary>
/// A value type, so every copy taken from the scenes list is independent; Trigger and Stop only act
/// through TatManager.
/// </summary>
[System.Serializable]
public struct OnSceneChangeEvent
    {
    [SerializeField]
    public string sceneName;
    public float roomSize;
    public TatSoundObject sound;

    /// <summary>
    /// Room size is set on the manager state before the sound plays, even when no sound is
    /// assigned.
    /// </summary>
    public void Trigger()
        {
        TatManager.Instance._state.roomSize = roomSize;
        if (sound != null)
            {
            sound.Play();
            }
        }


    /// <summary>
    /// Stops every instance of this sound with the given fade time; it does nothing when no sound
    /// is assigned.
    /// </summary>
    public void Stop(float fadeOutTime)
        {
        if (sound != null)
            {
            TatManager.Stop(sound, TatManager.StopMode.all, fadeOutTime);
            }
        }
    }
