/*
 * Acts as the single scene-level audio hub: it builds the core logic and run state, links them to
 * the pool host, and then sends every static play or stop call through the first manager to wake.
 * Scene loads stop the instances bound to other scenes and start the ambience set in config for
 * the new scene, or a fallback. Each frame it can pull exposed mixer pitch values toward a target
 * taken from Time.timeScale, and it plays one-shot sounds when slow motion starts or ends.
 * EnsureSetup must have run, with Instance assigned, before the static methods are used. Reset
 * rebuilds the logic and state objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TatManager : MonoBehaviour
{
    //BANKS - assign your soundbank scriptable objects here
    public TatSoundbank uiBank;
    public TatSoundbank musicBank;
    public TatSoundbank collisionBank;
    public TatConfig config;
    public TatRtpcLibrary rtpcs;

    public enum TatType
    {
        NULL,
        Sound,
        Container,
        Clip,
        Amb,
        Stop,
        Param,
        Playlist,
        Property
    }

    public enum RtpcTargets
    {
        volume,
        pitch
    }

    public enum SpacialMode
    {
        channel,
        spacial
    }

    public enum gameParameters
    {
        rtpc, //unity standard
        instanceParameter01, //refering to triggers from scenes, environment, etc.
        instanceParameter02
    }

    public enum StopMode
    {
        oldest,
        youngest,
        all
    }

    public enum AvailableFallOffs
    {
        Logarithmic,
        Linear,
        Custom
    }

    /// <summary>
    /// Assigned only in Awake, and only by the first manager to wake; a later manager leaves this
    /// reference unchanged.
    /// </summary>
    private static TatManager _instance = null;
    public static TatManager Instance { get => _instance; }

    /// <summary>
    /// Static, so EnsureSetup runs its body at most once while this value stays true, however many
    /// managers wake.
    /// </summary>
    [System.NonSerialized]
    private static bool setupComplete = false;

    [System.NonSerialized]
    private TatCoreLogic _logic;
    [System.NonSerialized]
    public TatManagerState _state;
    [System.NonSerialized]
    public List<TatSoundObject> RtpcSubscriptions;
    [System.NonSerialized]
    public TatAmbRigController _ambRig;

    /// <summary>
    /// Creates the given prefab when there is no pool host yet, or sets up the existing host. It
    /// reads Instance.config, so Instance must already be assigned when this is called. Because the
    /// guard is set at the end, the sceneLoaded handler is attached only once.
    /// </summary>
    public static void EnsureSetup(GameObject prefab = null)
    {
        if (!setupComplete)
        {
            if (TatPoolHostController.Instance == null)
            {
                if (prefab != null)
                {
                    Instantiate(prefab);
                }
            }
            else
            {
                TatPoolHostController.EnsureSetup();
            }

            if (Instance.config.CheckSceneChanges)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
            }

            Instance.Reset();

            if (Instance.config.CheckSceneChanges)
            {
                // Right after Reset, this makes PreviousScene equal CurrentScene, which is the
                // state OnSceneLoaded's second branch checks for.
                Instance._state.PreviousScene = Instance._state.CurrentScene;
            }

            setupComplete = true;
        }
    }

    public void Awake()
    {
        if (Instance == null)
        {
            _instance = this;
            EnsureSetup();
        }
    }

    public void Reset()
    {
        _logic = new TatCoreLogic();
        _state = new TatManagerState();
        // Builds the object for its constructor's effect only; no reference to it is kept here.
        new TatRtpcDict();

        // The existing list is cleared rather than replaced, so any other holder of this list sees
        // it emptied.
        if (RtpcSubscriptions == null)
        {
            RtpcSubscriptions = new List<TatSoundObject>();
        }
        else
        {
            RtpcSubscriptions.Clear();
        }

        if (TatPoolHostController.Instance == null)
        {
            TatPoolHostController.EnsureSetup();
        }

        // A library set in the inspector takes priority; config's library is used only when this
        // field is null.
        if (rtpcs == null)
        {
            rtpcs = config.rtpcs;
        }

        // If the host still does not exist after the setup attempt, poolHost keeps whatever value
        // TatCoreLogic starts with.
        if (TatPoolHostController.Instance != null)
        {
            _logic.poolHost = TatPoolHostController.Instance;
        }

        _logic.config = config;
    }

    //EVENT QUEUE
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // A different scene moves the current scene into PreviousScene and runs SceneChange.
        // Loading the same scene again while Previous equals Current only sets up the pool host
        // again.
        if (Instance._state.CurrentScene != scene)
        {
            Instance._state.PreviousScene = Instance._state.CurrentScene;
            Instance._state.CurrentScene = scene;
            Instance.SceneChange(scene);
        }
        else if (Instance._state.PreviousScene == Instance._state.CurrentScene) //should prevent accidental triggers e. g. when restarting the app in Unity
        {
            TatPoolHostController.EnsureSetup();
        }
    }

    /// <summary>
    /// Instances are stopped only when they are marked destroyOnScenechange and belong to another
    /// scene, using the default fade of -1. Config entries are matched to scenes by name.
    /// </summary>
    public void SceneChange(Scene currentScene)
    {
        //destoys/stops all sounds that have been triggered from sound objects who's parent scene does not match the current scene
        for (int i = 0; i < TatPoolHostController.Instance.activeInstances.Count; i++)
        {
            if (TatPoolHostController.Instance.activeInstances[i].parentScene != currentScene && TatPoolHostController.Instance.activeInstances[i].destroyOnScenechange)
            {
                Stop(TatPoolHostController.Instance.activeInstances[i]);
            }
        }

        //check if scene has trigger condition for ambient sound
        for (int i = 0; i < config.scenes.Count; i++)
        {
            //if scene has trigger condition
            if (currentScene.name == config.scenes[i].sceneName)
            {
                //trigger TatSoundObject associated with current scene
                config.scenes[i].Trigger();
            }

            //stop TatSoundObject associated with old scene if required
            if (Instance._state.PreviousScene.name == config.scenes[i].sceneName)
            {
                // The old scene's ambience fades out over the shared config.fadeoutTime.
                config.scenes[i].Stop(config.fadeoutTime);
            }
            //fallback sound trigger if the audio sound object for the current scene doesn't exist
            if (i == config.scenes.Count - 1 && config.fallbackScene.sceneName != string.Empty && !config.scenes.Exists(scene => scene.sceneName == currentScene.name))
            {
                // The fallback check runs only on the last loop pass, so it fires at most once per
                // change. Example: with entries A and B, loading scene C reaches i = 1, finds no
                // match, and triggers the fallback if its name is not empty. With no entries the
                // loop never runs, so no fallback plays.
                config.fallbackScene.Trigger();
                Debug.LogWarning("TAT - fallback ambience triggered.");
            }
        }
    }

    //UPDATE
    protected void Update()
    {
        // Pitch work runs only when the feature is on, a mixer is set, and at least one
        // subscription exists.
        if (config.enableMixerPitch && config._mixer != null && config.mixerPitchSubsriptions.Count > 0)
        {
            PitchUpdate();
        }
    }

    /// <summary>
    /// Returns the subscription with the lowest clampingRange.x that is strictly below 1, keeping
    /// the first on ties. Example: x values 0.8, 0.5, 0.5 give the second one. It returns null when
    /// every x is 1 or more, whatever the clamping flag says.
    /// </summary>
    private MixerPitchSubscription LeastClampedSub()
    {
        if (config.enableMixerPitch)
        {
            MixerPitchSubscription least = null;
            float value = 1f;

            for (int i = 0; i < config.mixerPitchSubsriptions.Count; i++)
            {
                if (config.mixerPitchSubsriptions[i].clampingRange.x < value)
                {
                    least = config.mixerPitchSubsriptions[i];
                    value = least.clampingRange.x;
                }
            }
            return least;
        }
        return null;
    }

    private void PitchUpdate()
    {
        MixerPitchSubscription LeastClamped = LeastClampedSub();
        var sensitivity = LeastClamped != null ? LeastClamped.clampingRange.x : 1f;
        if (LeastClamped != null && sensitivity < 1f)
        {
            float exposureValue;
            // GetFloat reads an exposed mixer parameter named by mixerGroup and returns false when
            // no such parameter exists.
            bool getExposedValue = config._mixer.GetFloat(LeastClamped.mixerGroup, out exposureValue);
            if (getExposedValue)
            {
                float ts = Time.timeScale;
                // The target pitch maps timeScale through its square root into the range 0.5 to 1.
                // For example, timeScale 0.25 gives sqrt 0.5 and a target of 0.75, 0 gives 0.5,
                // and 1 or more gives 1, because Lerp clamps.
                float modValue = Mathf.Lerp(0.5f, 1f, Mathf.Sqrt(ts));
                // Eases the pitch toward the target using unscaled time, so it still moves when
                // timeScale is 0. At 60 fps, t is 0.25, so a value of 1 with a target of 0.75
                // becomes 0.9375. When a frame lasts 1/15 s or longer, the value jumps straight to
                // the target.
                float smoothDelta = Mathf.Lerp(exposureValue, modValue, Time.unscaledDeltaTime * 15f);

                // previousPitch keeps last frame's eased value, so the change below is measured
                // per frame.
                _state.previousPitch = _state.currentPitch;
                _state.currentPitch = exposureValue = smoothDelta;
                foreach (MixerPitchSubscription sub in config.mixerPitchSubsriptions)
                {
                    // Each subscription gets the eased value scaled by factor plus offset.
                    // Example: value 0.5, factor 1, offset 0 and clamping range (0.6, 1) set 0.6.
                    var setVal = smoothDelta * sub.factor + sub.offset;

                    if (sub.clamping)
                    {
                        setVal = Mathf.Clamp(setVal, sub.clampingRange.x, sub.clampingRange.y);
                    }

                    config._mixer.SetFloat(sub.mixerGroup, setVal);
                }

                if (config.debugMode)
                {
                    Debug.Log("previous pitch: " + _state.previousPitch + "; current pitch: " + _state.currentPitch + ";");
                }

                // Transition sounds are considered only when the pitch moved by more than 0.01
                // this frame. The slowMotion flag makes each sound play once per direction rather
                // than every frame.
                var threshhold = 0.01f;
                var pitchValueDelta = _state.currentPitch - _state.previousPitch;
                if (pitchValueDelta > threshhold || pitchValueDelta < -threshhold)
                {
                    // exposureValue now equals currentPitch, so a falling pitch counts as entering
                    // slow motion and a rising one as leaving it.
                    if (exposureValue < _state.previousPitch && !_state.slowMotion)
                    {
                        if (config.slowDownSound != null)
                        {
                            config.slowDownSound.Play(null);
                        }
                        _state.slowMotion = true;
                    }
                    else if (exposureValue > _state.previousPitch && _state.slowMotion)
                    {
                        if (config.speedUpSound != null)
                        {
                            config.speedUpSound.Play(null);
                        }
                        _state.slowMotion = false;
                    }
                }
            }
            else
            {
                if (config.debugMode)
                {
                    Debug.Log("TAT - mixer pitch update - the mixer group " + LeastClamped.mixerGroup + " does not exist.");
                }
            }
        }
        else
        {
            if (config.debugMode)
            {
                Debug.Log("TAT - no appropriate MixerPitchSubscription found!");
            }
        }
    }

    //MAIN USER METHODS
    //STOP
    private bool EmptyChildren(TatSoundObject target)
    {
        bool result = true;
        if (target is TatSoundContainer) //container
        {
            TatSoundContainer container = target as TatSoundContainer;
            if (target.objectState._blendObjects.Count > 0)
            {
                for (int i = 0; i < container.objectState._blendObjects.Count; i++)
                {
                    result = EmptyChildren(target.objectState._blendObjects[i]);
                    if (!result)
                    {
                        return false;
                    }
                }
            }
            else
            {
                result = true;
            }
        }
        else if (target is TatSound || target is TatClip || target is TatAmbience) //sound object
        {
            if (target.objectState._blendChildren.Count > 0)
            {
                return false;
            }
            else
            {
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Oldest picks the smallest timeStamp and youngest the largest, keeping the first found on
    /// ties; all stops every listed instance. When there are no instances, nothing happens.
    /// fadeOutTime is passed through as given.
    /// </summary>
    public static void Stop(TatSoundObject target, StopMode mode, float fadeOutTime = -1f)
    {
        if (mode == StopMode.oldest)
        {
            TatInstance instance = null;

            for (int i = 0; i < target.objectState._instances.Count; i++)
            {
                if (instance == null)
                {
                    instance = target.objectState._instances[i];
                }
                else if (instance.timeStamp > target.objectState._instances[i].timeStamp)
                {
                    instance = target.objectState._instances[i];
                }
            }

            if (instance != null) Stop(instance, fadeOutTime);
        }
        else if (mode == StopMode.youngest)
        {
            TatInstance instance = null;

            for (int i = 0; i < target.objectState._instances.Count; i++)
            {
                if (instance == null)
                {
                    instance = target.objectState._instances[i];
                }
                else if (instance.timeStamp < target.objectState._instances[i].timeStamp)
                {
                    instance = target.objectState._instances[i];
                }
            }

            if (instance != null) Stop(instance, fadeOutTime);
        }
        else //stopmode.all
        {
            for (int i = 0; i < target.objectState._instances.Count; i++)
            {
                Stop(target.objectState._instances[i], fadeOutTime);
            }
        }
    }

    /// <summary>
    /// Acts only when the instance belongs to a sound that still lists it. Children are walked
    /// backwards so that RemoveAt does not shift entries not yet visited. Children linked to this
    /// instance are reclaimed with the fade, and children linked elsewhere are dropped. The
    /// instance is reset only when no children remain; otherwise an error is logged in debug mode.
    /// </summary>
    public static void Stop(TatInstance target, float fadeOutTime = -1f)
    {
        if (target.sound != null && target.sound.objectState._instances.Contains(target))
        {
            for (int i = target.instanceChildren.Count - 1; i >= 0; i--)
            {
                if (target.instanceChildren[i].Instance == target)
                {
                    target.instanceChildren[i].ReclaimChild(fadeOutTime);
                }
                else
                {
                    target.instanceChildren.RemoveAt(i);
                }
            }
            if (target.instanceChildren.Count == 0)
            {
                target.Reset();
            }
            else if (Instance.config.debugMode)
            {
                Debug.LogError("TAT - Instance didn't clear out children!");
            }
        }
        else if (Instance.config.debugMode)
        {
            Debug.LogError("TAT - Instance didn't align with sound.");
        }
    }

    //PLAY
    public static void PlayClip(AudioClip clip, Transform parent)
    {
        // Hands the clip straight to the core logic, so Instance must be set up first.
        Instance._logic.RunClip(clip, parent);
    }

    public static void PlayClip(AudioClip clip, Vector3 position)
    {
        Instance._logic.RunClip(clip, position);
    }

    public static TatInstance PlaySound(TatSoundObject sound, Transform parent, float inputParameter01 = -1f, float inputParameter02 = -1f)
    {
        // Both parameters default to -1 and are forwarded unchanged; the result is the instance
        // returned by the core logic's Trigger.
        return Instance._logic.Trigger(sound, parent, inputParameter01, inputParameter02);
    }

    public static TatInstance PlaySound(TatSoundObject sound, Vector3 position, float inputParameter = -1f, float inputParameter02 = -1f)
    {
        return Instance._logic.Trigger(sound, position, inputParameter, inputParameter02);
    }
}
