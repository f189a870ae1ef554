/*
 * Turns a triggered sound object into playing pooled voices by walking its tree of containers,
 * sounds, clips and ambiences; it also carries out stop and parameter-set objects. A public
 * Trigger or RunClip call first fixes placement as either a parent transform or a world position.
 * RunLogic then rolls probability, pushes each accepted object onto soundHierarchy and recurses
 * into container children, so when a voice is claimed the stack holds the path from the triggered
 * root down to the leaf. The Accum methods fold the settings of every level on that stack into one
 * value each, and SetSourceProperties writes those values to the claimed AudioSource and its
 * controller. soundInstance, soundHierarchy, currentLevel and the playlist scratch indices live on
 * this one object, are shared by every call and are cleared when a trigger ends.
 */
using UnityEngine;
using System.Collections.Generic;

#region const typedefs
using SpacialSetup = TatSpacialProp;
using AudioProps = TatAudioProp;
#endregion

public class TatCoreLogic
{

    /// <summary>
    /// Each construction replaces the static instance, so Instance refers to the most recently
    /// created logic object, and starts that object with an empty hierarchy.
    /// </summary>
    public TatCoreLogic()
    {
        instance = this;
        ClearGlobals();
    }
    static TatCoreLogic instance;
    public static TatCoreLogic Instance { get { return instance; } }

    /// <summary>
    /// Pooled instance for the current top-level trigger; every voice claimed while walking the
    /// tree is added to it, and HirearchySet records it on each visited object's state.
    /// </summary>
    TatInstance soundInstance;
    public TatPoolHostController poolHost;
    public TatConfig config;
    /// <summary>
    /// Stack of objects from the triggered root down to the one being processed; currentLevel is
    /// the index of its top, and -1 means empty. The Accum methods read entries 0 through
    /// currentLevel.
    /// </summary>
    List<TatSoundObject> soundHierarchy = new List<TatSoundObject>(3);
    int currentLevel = -1;
    /// <summary>
    /// Scratch indices that PlaylistLogic loads from an object's state and LastPlayedCheck
    /// compares; they only carry meaning during one PlaylistLogic call.
    /// </summary>
    int _playlistIndex, _playlistLastIndex;

    /// <summary>
    /// Where new voices go: SetParent and SetPosition each set exactly one of these. ClearGlobals
    /// leaves them alone, and RunAmbience overwrites audioParent with rig corners, but every public
    /// entry point sets them again before any voice is claimed.
    /// </summary>
    Transform audioParent = null;
    Vector3? audioPosition = null;

    void ClearGlobals()
    {
        soundHierarchy.Clear();
        currentLevel = -1;
    }
    /// <summary>
    /// PlaylistLogic overwrites both values from object state before reading them, so these are
    /// only resting values between uses.
    /// </summary>
    void CrearInstanceVariables()
    {
        _playlistIndex = -1;
        _playlistLastIndex = -2;
    }

    /// <summary>
    /// Negative parameter values mean leave the instance's input parameter unchanged; 0 is applied.
    /// </summary>
    public TatInstance Trigger(TatSoundObject input, Transform parent, float param01 = -1, float param02 = -1)
    {
        SetParent(parent);
        return Trigger(input, param01, param02);
    }

    public TatInstance Trigger(TatSoundObject input, Vector3 position, float param01 = -1, float param02 = -1)
    {
        SetPosition(position);
        return Trigger(input, param01, param02);
    }

    /// <summary>
    /// Only the four playable types get a pooled instance; stop and parameter-set objects still run
    /// through RunLogic, but with soundInstance null, and the caller receives null. After the tree
    /// has run, the instance subscribes to RTPC updates if any visited level had rtpc properties.
    /// Its parameters are checked at once when it subscribed or when RunLogic reported an
    /// RTPC-driven voice.
    /// </summary>
    TatInstance Trigger(TatSoundObject input, float param01 = -1, float param02 = -1)
    {
        soundInstance = null;
        if (CheckSound(input))
        {
            soundInstance = poolHost.GetInstance();
            soundInstance.Reset();
            soundInstance.sound = input;
            soundInstance.timeStamp = TatUtil.Timestamp();
        }

        bool instanceFlag = RunLogic(input);

        if (soundInstance != null)
        {
            bool requireCheck = false;
            // HirearchySet raises rtpcSubscriber when any level pushed during this trigger has
            // rtpcProp.
            if (soundInstance.rtpcSubscriber)
            {
                TatRtpcDict.Subscribers.Add(soundInstance);
                requireCheck = true;
            }
            if (param01 >= 0)
                soundInstance.InputParameter01 = param01;
            if (param02 >= 0)
                soundInstance.InputParameter02 = param02;

            if ((requireCheck) || (instanceFlag == true))
                soundInstance.CheckParameters(true);
        }
        ClearGlobals();
        return soundInstance;
    }

    /// <summary>
    /// Runs one object and, through RunContainer, its children. Returns true when a voice with RTPC
    /// items started, or when a random-mode container with rtpc properties ran; that result makes
    /// Trigger check parameters right away.
    /// </summary>
    bool RunLogic(TatSoundObject input)
    {
        if (input == null)
            return false;

        // probability check
        bool possibleToPlay = false;
        if (input.playbackProp != null)
        {
            if (input.playbackProp.Probability >= 100.0f)
            {
                possibleToPlay = true;
            }
            else
            {
                // The integer overload of Random.Range is used, so roll is a whole number from 0
                // to 99; with Probability 25 the rolls 0 through 25 pass, and with Probability 0
                // only a roll of 0 does.
                float roll = UnityEngine.Random.Range(0, 100);
                if (roll <= input.playbackProp.Probability)
                {
                    possibleToPlay = true;
                }
            }
        } else possibleToPlay = true;

        // probability interupts the sound logic
        if (possibleToPlay == false) return false;

        // Each playable branch pushes the object only after it passes CheckVolume, and it pushes
        // before CheckPlayable, so Play and the Accum methods find the object at currentLevel.
        bool instanceFlag = false;
        if (input is TatSoundContainer)
        {
            if (CheckVolume(input))
            {
                HirearchySet(input);
                if (CheckPlayable(input))
                {
                    instanceFlag = RunContainer(input as TatSoundContainer);
                }
            }
        }
        else if (input is TatSound)
        {
            if (CheckVolume(input))
            {
                HirearchySet(input);
                if (CheckPlayable(input))
                    instanceFlag = Play(input);
            }
        }
        else if (input is TatClip)
        {
            if (CheckVolume(input))
            {
                HirearchySet(input);
                if (CheckPlayable(input))
                    instanceFlag = Play(input);
            }
        }
        else if (input is TatAmbience)
        {
            // Ambiences skip CheckPlayable, so MaxVoices does not limit them, and their result
            // never sets instanceFlag.
            if (CheckVolume(input))
            {
                HirearchySet(input);
                RunAmbience(input as TatAmbience);
            }
        }
        else if (input is TatStop)
        {           
            // Stop and parameter-set objects return before the pop below, because they were never
            // pushed.
            var sInput = input as TatStop;
            TatManager.Stop(sInput.soundObject, sInput._StopMode, sInput.fadeToStop);
            return false;
        }
        else if (input is TatParamSet)
        {
            var pInput = input as TatParamSet;

            // An empty name does nothing. In relative mode the value is added to the parameter's
            // current value; a current value of 0.3 and a value of 0.2 give 0.5.
            if (pInput.parameterName != string.Empty)
            {
                if (pInput.relativeMode == false)
                {
                    TatRtpcDict.SetValue(pInput.parameterName, pInput.value);
                }
                else
                {
                    float pivot = TatRtpcDict.GetValue(pInput.parameterName);
                    TatRtpcDict.SetValue(pInput.parameterName, pivot + pInput.value);
                }
            }
            return false;
        }
        // Pops the entry pushed by HirearchySet. Remove's result gates the decrement, so objects
        // that failed the probability or volume check, and were never pushed, leave currentLevel
        // unchanged. The pop also runs when CheckPlayable refused the object.
        if (soundHierarchy.Remove(input))
            currentLevel--;
        CrearInstanceVariables();

        if (instanceFlag == true)
            return true;

        return false;
    }

    /// <summary>
    /// Pushes input as the new top of the stack and resets its state, which is stored on the sound
    /// object itself and so is shared by every trigger of that object. Needs soundInstance to be
    /// set; that holds because only the four playable types reach this method, and Trigger gives
    /// those an instance.
    /// </summary>
    void HirearchySet(TatSoundObject input)
    {
        soundHierarchy.Add(input);
        currentLevel++;

        if (input.objectState == null)
            input.objectState = new TatState();
        else input.objectState.Reset();

        input.objectState._instances.Add(soundInstance);
        

        if (soundHierarchy[currentLevel].rtpcProp != null)
            soundInstance.rtpcSubscriber = true;
    }

    bool RunContainer(TatSoundContainer input)
    {
        bool instance = false;

        // Stored before any child runs, so children below this container read it in AccumVolume.
        input.objectState._playBackVolume = AccumVolume();
        switch (input._playMode)
        {
            // Every item is handed to RunLogic, so all items are attempted; whether each one plays
            // depends on its own probability roll, volume check and voice limit. The result is
            // true if any child reported true, and always true when the container has rtpc
            // properties.
            case TatSoundContainer.EventMode.random:
                for (int i = 0; i < input.containerItems.Count; i++)
                {
                    if (CheckSound(input.containerItems[i].sound))
                    {
                        input.objectState._blendObjects.Add(input.containerItems[i].sound);
                    }

                    bool childInstanceFlag = RunLogic(input.containerItems[i].sound);
                    if (childInstanceFlag) instance = childInstanceFlag;
                }
                    
                if (input.rtpcProp != null)
                {
                    instance = true;
                }
                break;

            case TatSoundContainer.EventMode.trigger:

                // Only the item PlaylistLogic picked, now held in _currentIndex, is run.
                if (PlaylistLogic(input))
                {
                    if (CheckSound(input.containerItems[input.objectState._currentIndex].sound))
                    {
                        input.objectState._blendObjects.Add(input.containerItems[input.objectState._currentIndex].sound);
                    }
                    instance = RunLogic(input.containerItems[input.objectState._currentIndex].sound);
                }

                break;

            case TatSoundContainer.EventMode.timeline:
                Debug.Log("TAT - container timeline not implmented. (" + input.name + ")");
                break;
        }
        return instance;
    }

    /// <summary>
    /// Plays the ambience's four corner clips, each parented to the matching transform of the
    /// ambience rig that EnsureSetup prepares first. All four voices share the ambience's
    /// objectState, and each InstanciateChild overwrites its _childController and _audioSrc, so
    /// properties, fade and Play must be applied within the same iteration. Always returns false.
    /// </summary>
    bool RunAmbience(TatAmbience input)
    {
        TatAmbRigController.EnsureSetup();
        float volume = AccumVolume();

        for (int i = 0; i < 4; i++)
        {
            switch (i)
            {
                case 0:
                    input.objectState._nextSound = input.FL;
                    audioParent = TatAmbRigController.Instance.FL;
                    audioPosition = null;
                    break;
                case 1:
                    input.objectState._nextSound = input.FR;
                    audioParent = TatAmbRigController.Instance.FR;
                    audioPosition = null;
                    break;
                case 2:
                    input.objectState._nextSound = input.RL;
                    audioParent = TatAmbRigController.Instance.RL;
                    audioPosition = null;
                    break;
                case 3:
                    input.objectState._nextSound = input.RR;
                    audioParent = TatAmbRigController.Instance.RR;
                    audioPosition = null;
                    break;
            }
            // The voices take the ambience's priority and name hash, because input here is the
            // ambience itself.
            if (InstanciateChild(input, input.objectState._nextSound))
            {
                SetSourceProperties(input);
                if (input.objectState._audioSrc != null)
                {
                    if (input.fadeInTime != 0)
                        input.objectState._childController.FadeIn(input.fadeInTime);
                    input.objectState._audioSrc.Play();
                }
            }
            else Debug.LogError("TAT - Child: " + input.name + " could not claim a child.");
        }
        return false;
    }

    public bool RunClip(AudioClip clip, Transform parent)
    {
        SetParent(parent);
        return RunClip(clip);
    }

    public bool RunClip(AudioClip clip, Vector3 position)
    {
        SetPosition(position);
        return RunClip(clip);
    }

    /// <summary>
    /// Plays a bare AudioClip with no sound object. A fresh TatState, tied to no asset, holds the
    /// voice, which gets default priority 128 and the clip's name hash. Fixed 3D settings are
    /// written directly instead of going through SetSourceProperties. The pooled instance receives
    /// the voice through AddChild but is not returned, and the result is false in every case.
    /// </summary>
    bool RunClip(AudioClip clip)
    {
        TatState objectState = new TatState();
        soundInstance = poolHost.GetInstance();
        soundInstance.Reset();
        if (clip != null && InstanciateChild(null, clip, objectState))
        {
            objectState._audioSrc.spatialize = true;
            objectState._audioSrc.spatialBlend = 1;
            objectState._audioSrc.reverbZoneMix = 1;
            objectState._audioSrc.rolloffMode = AudioRolloffMode.Linear;
            objectState._audioSrc.minDistance = 0.5f;
            objectState._audioSrc.maxDistance = 200.0f;
            objectState._childController._claimed = true;
            // With a vo mixer group configured the voice routes there; otherwise the source keeps
            // its current output group.
            if (config.vo != null)
            {
                objectState._audioSrc.outputAudioMixerGroup = config.vo;
            }
            objectState._audioSrc.clip = clip;
            objectState._audioSrc.Play();
        }

        CrearInstanceVariables();
        ClearGlobals();
        return false;
    }

    /// <summary>
    /// Plays one TatSound or TatClip: PlaylistLogic chooses the index, a voice is reused or
    /// claimed, properties from the whole stack are applied, and playback starts from time 0.
    /// Returns true only when the started sound has rtpc items, which tells Trigger to evaluate
    /// parameters at once.
    /// </summary>
    bool Play(TatSoundObject input)
    {
        input.objectState.Reset();


        if (PlaylistLogic(input))
        {
            bool instanceImp = false;

            // CheckPlayable stores a controller here when DestroyOldest lets an object over its
            // voice limit take an existing voice.
            if (input.objectState._childController != null) instanceImp = true; // for blending, so we don't create a new child
            else if (input is TatSound) // is sound
            {
                var sInput = input as TatSound;

                // A null clip at the chosen index leaves instanceImp false, so nothing plays and
                // the debug warning below fires.
                if (sInput.Items[input.objectState._currentIndex].clip != null)
                {
                    input.objectState._nextSound = sInput.Items[input.objectState._currentIndex].clip;

                    instanceImp = InstanciateChild(input);
                }
            }
            else if (input is TatClip) // is clip
            {
                var cInput = input as TatClip;
                input.objectState._nextSound = cInput.clip;
                instanceImp = InstanciateChild(input, cInput.clip);
            }
            if (instanceImp) // if the instanciation went well
            {
                SetSourceProperties(input);

                // A combined pitch of zero never advances playback, so the voice is handed back
                // instead of started.
                if (input.objectState._audioSrc.pitch == 0.0f)
                {
                    input.objectState._childController.ReclaimChild(-1); // destroy it
                    Debug.LogWarning("TAT - sound (" + input.name + ") is playing at speed ZERO!");
                    return false;
                }

                if (input.objectState._audioSrc != null) // if audiosource isn't yet destroyed
                {
                    input.objectState._childController._claimed = true;
                    input.objectState._audioSrc.time = 0.0f;
                    input.objectState._audioSrc.Play();
                    input.objectState._lastPlayed = input.objectState._currentIndex;

                    if (input.rtpcProp != null)
                    {
                        if (input.rtpcProp.rtpcItems.Count > 0)
                            return true;
                    }
                }
                return false;
            }
            else if (config.debugMode)
            {
                Debug.LogWarning(input.name + " could not claim a child.");
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Chooses the next index for a TatSound or TatSoundContainer and writes it to both
    /// _currentIndex and _lastPlayed; any other type passes without touching state. An empty list
    /// fails, and a single item always yields index 0. Otherwise it uses a weighted pick, a uniform
    /// random pick, or sequential stepping that wraps: with length 3 and current index 2, the index
    /// steps to 3 and wraps to 0.
    /// </summary>
    bool PlaylistLogic(TatSoundObject input)
    {
        int length = 0;
        bool correctObject = false;

        if (input is TatSound)
        {
            var sInput = input as TatSound;
            length = sInput.Items.Count;
            _playlistIndex = sInput.objectState._currentIndex;
            _playlistLastIndex = sInput.objectState._lastPlayed;
            correctObject = true;

        }
        else if (input is TatSoundContainer)
        {
            var sInput = input as TatSoundContainer;
            length = sInput.containerItems.Count;
            _playlistIndex = sInput.objectState._currentIndex;
            _playlistLastIndex = sInput.objectState._lastPlayed;
            correctObject = true;
        }

        bool pass = false;

        if (correctObject == true)
        {
            if (length <= 0)
            {
                if (config.debugMode)
                    Debug.Log("TAT - " + input.name + "'s playlist is empty!");
                return false;
            }

            if (length > 1)
            {
                // Weighted playback applies only to TatSound; a container with WeightedPlayback
                // set falls through to the next branch.
                if ((input.playbackProp != null) && (input.playbackProp.WeightedPlayback) && (input is TatSound))
                {
                    int totalWeight = 0;
                    TatSound tmp = input as TatSound;

                    for (int i = 0; i < length; i++)
                    {
                        totalWeight += tmp.Items[i].weight;
                    }

                    int choice = -1;

                    // The draw repeats until LastPlayedCheck passes, so with DontRepeatLast set it
                    // continues until the index differs from the last one played.
                    while (true)
                    {
                        choice = UnityEngine.Random.Range(0, totalWeight);
                        _playlistIndex = GetWeightedClip(input, choice, totalWeight);
                        pass = LastPlayedCheck(length);
                        if (pass == true) break;
                    }
                }
                else if ((input.playbackProp != null) && (input.playbackProp.RandomizeList))
                {
                    while (true)
                    {
                        _playlistIndex = UnityEngine.Random.Range(0, length);
                        pass = LastPlayedCheck(length);
                        if (pass == true) break;
                    }

                }
                else
                {
                    _playlistIndex++;
                    if (_playlistIndex == length) ResetPlaylist();
                    pass = true;
                }
            }
            else
            {
                ResetPlaylist();
                pass = true;
            }
        }
        else pass = true;

        if (input is TatSound || input is TatSoundContainer)
        {
            input.objectState._currentIndex = _playlistIndex;
            input.objectState._lastPlayed = _playlistIndex;
        }

        length = 0;
        _playlistIndex = 0;
        _playlistLastIndex = 0;

        return pass;
    }

    /// <summary>
    /// Walks the cumulative weights and returns the first index whose running total exceeds choice,
    /// which is drawn from 0 to totalWeight minus 1. Weights 1 and 3 give a total of 4: choice 0
    /// picks index 0 and choices 1 to 3 pick index 1, a one-in-four and three-in-four split.
    /// Returns 0 when nothing matches. Expects a TatSound.
    /// </summary>
    int GetWeightedClip(TatSoundObject input, int choice, int totalWeight)
    {
        int index = 0;
        int currentWeight = 0;
        if (input != null)
        {
            var sound = input as TatSound;
            for (int i = 0; i < sound.Items.Count; i++)
            {
                currentWeight += sound.Items[i].weight;

                if (choice < currentWeight)
                {
                    index = i;
                    break;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Reads DontRepeatLast from the object on top of the stack, which is the one PlaylistLogic is
    /// choosing for, since HirearchySet pushed it. Callers reach this only when that object's
    /// playbackProp is non-null. Any index is accepted when the list has one item or when repeats
    /// are allowed.
    /// </summary>
    bool LastPlayedCheck(int length)
    {
        bool pass = false;
        if (length > 1)
        {
            if ((_playlistIndex != _playlistLastIndex) || (soundHierarchy[currentLevel].playbackProp.DontRepeatLast == false)) pass = true;
            else pass = false;
        }
        else pass = true;
        return pass;
    }

    /// <summary>
    /// Called from outside PlaylistLogic, this changes only the scratch value, which the next
    /// PlaylistLogic call reloads from state.
    /// </summary>
    public void ResetPlaylist()
    {
        _playlistIndex = 0;
    }

    /// <summary>
    /// Multiplies the _playBackVolume stored on every level below the top, which RunContainer sets
    /// for containers, by the top level's own generated volume. A container that stored 0.5 and a
    /// child sound whose generated volume is 0.8 give 0.4. The top counts as 1.0 when it has no
    /// playbackProp, so its volumeDb is ignored in that case.
    /// </summary>
    float AccumVolume()
    {
        float volume = 1.0f;
        for (int i = 0; i < currentLevel; i++)
            volume *= soundHierarchy[i].objectState._playBackVolume;

        float thisVolume = 1.0f;
        if (soundHierarchy[currentLevel].playbackProp != null)
            thisVolume = GenerateVolume(currentLevel);
        
        volume *= thisVolume;

        return volume;
    }

    /// <summary>
    /// Takes volumeDb from the given level but the randomizing settings from the top level;
    /// AccumVolume passes currentLevel, so both come from the same object. The random offset lies
    /// between RandomVolumeRange and 0, so a range of -6 adds between -6 and 0 dB. The linear
    /// result is clamped to 0..1.
    /// </summary>
    public float GenerateVolume(int inceptionLevel)
    {
        float db = 0;
        if ((soundHierarchy[currentLevel].audioProp != null) && (soundHierarchy[currentLevel].audioProp.RandomizeVolume))
        {
            float result = UnityEngine.Random.Range(soundHierarchy[currentLevel].audioProp.RandomVolumeRange, 0);
            db = soundHierarchy[inceptionLevel].volumeDb + result;
        }
        else
            db = soundHierarchy[inceptionLevel].volumeDb;

        return Mathf.Clamp01(TatUtil.DecibelToLinear(db));
    }

    // spacial

    bool AccumForcePoint()
    {
        for (int i = 0; i <= currentLevel; i++)
        {        
            if ((soundHierarchy[i].spacialProp != null) && (soundHierarchy[i].spacialProp._forceToPoint))
                return true;
        }
        return false;
    }

    // advanced

    bool AccumBypassFx()
    {
        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].setupProp != null) && (soundHierarchy[i].setupProp.BypassFx))
            {
                return true;
            }
        }
        return false;
    }

    bool AccumBypassEarFx()
    {
        bool pass = false;

        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].setupProp != null) && (soundHierarchy[i].setupProp.BypassListenerFx))
            {
                pass = true;
                return pass;
            }
        }
        return pass;
    }

    bool AccumBypassEarPause()
    {
        bool pass = false;

        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].setupProp != null) && (soundHierarchy[i].setupProp.IgnoreListenerPause))
            {
                pass = true;
                return pass;
            }
        }
        return pass;
    }

    bool AccumBypassEarVolume()
    {
        bool pass = false;

        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].setupProp != null) && (soundHierarchy[i].setupProp.IgnoreListenerVolume))
            {
                pass = true;
                return pass;
            }
        }
        return pass;
    }

    /// <summary>
    /// Multiplies the converted pitch of every level that has audio properties; with
    /// RandomizePitch, the main pitch and twice the range go to TatUtil.RandomRange. The product is
    /// clamped to -4..4. A zero product is only warned about here, and Play discards such a voice.
    /// </summary>
    float AccumPitch()
    {
        float result = 1.0f;

        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].audioProp != null)
            {
                float pivot;
                if (soundHierarchy[i].audioProp.RandomizePitch)
                {
                    pivot = TatUtil.RandomRange(
                        soundHierarchy[i].audioProp.MainPitch,
                        soundHierarchy[i].audioProp.RandomPitchRange * 2
                    );
                }
                else pivot = soundHierarchy[i].audioProp.MainPitch;

                result *= TatUtil.St2pitch(pivot);
            }
        }
        if((result == 0) && config.debugMode) Debug.LogWarning("TAT - triggered " + soundHierarchy[currentLevel] + " with a accumulative pitch of 0 !");

        return Mathf.Clamp(result, -4.0f, 4.0f);
    }

    bool AccumLpf()
    {
        bool pass = false;
        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].audioProp != null) && (soundHierarchy[i].audioProp.LowFilterEnable))
            {
                pass = true;
                return pass;
            }
        }
        return pass;
    }

    /// <summary>
    /// Takes the lowest cutoff across every level that has audio properties, whether or not that
    /// level enables the filter, starting from 22000; cutoffs of 8000 and 5000 give 5000. The Q
    /// below takes the highest value, with a floor of 1.
    /// </summary>
    float AccumLpfFreq()
    {
        float min = 22000.0f;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].audioProp != null)
            {
                float pivot = soundHierarchy[i].audioProp.LowFilterFreq;
                if (pivot < min)
                    min = pivot;
            }
        }
        return min;
    }

    float AccumLpfQ()
    {
        float max = 1.0f;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].audioProp != null)
            {
                float pivot = soundHierarchy[i].audioProp.LowFilterQ;
                if(pivot > max)
                    max = pivot;
            }
        }
        return max;
    }

    bool AccumHpf()
    {
        bool pass = false;
        for (int i = 0; i <= currentLevel; i++)
        {
            if ((soundHierarchy[i].audioProp != null) && (soundHierarchy[i].audioProp.HighFilterEnable))
            {
                pass = true;
                return pass;
            }
        }
        return pass;
    }

    /// <summary>
    /// The high-pass cutoff likewise takes the lowest value found, so cutoffs of 200 and 500 give
    /// 200.
    /// </summary>
    float AccumHpfFreq()
    {
        float min = 22000.0f;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].audioProp != null)
            {
                float pivot = soundHierarchy[i].audioProp.HighFilterFreq;
                if (pivot < min)
                    min = pivot;
            }
        }
        return min;
    }

    float AccumHpfQ()
    {
        float max = 1.0f;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].audioProp != null)
            {
                float pivot = soundHierarchy[i].audioProp.HighFilterQ;
                if (pivot > max)
                    max = pivot;
            }
        }
        return max;
    }

    /// <summary>
    /// The deepest level with spatial properties decides, because each such level overwrites pass;
    /// a parent with Hrtf on and a child with it off give false.
    /// </summary>
    bool AccumHrtf()
    {
        bool pass = false;

        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                if (soundHierarchy[i].spacialProp.Hrtf)
                {
                    pass = true;
                }
                else
                {
                    pass = false;
                }
            }
        }
        return pass;
    }

    /// <summary>
    /// Blend multiplies across levels, so 0.5 and 0.5 give 0.25.
    /// </summary>
    float AccumSpacialBlend()
    {
        float result = 1.0f;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.SpacialBlend;
                result *= pivot;
            }
        }

        return Mathf.Clamp01(result);
    }

    /// <summary>
    /// Pan, spread, doppler and reverb mix each add across levels and are then clamped; pans of 0.6
    /// and 0.6 sum to 1.2, clamped to 1.
    /// </summary>
    float AccumPan() //stereo pan
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.Pan;
                result += pivot;
            }
        }

        return Mathf.Clamp(result, -1, 1);
    }

    float AccumSpread()
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.Spread;
                result += pivot;
            }
        }

        return Mathf.Clamp(result, 0, 360);
    }

    float AccumDoppler()
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.DopplerLevel;
                result += pivot;
            }
        }

        return Mathf.Clamp(result, 0, 5);
    }

    float AccumVerbMix()
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.ReverbZoneMix;
                result += pivot;
            }
        }

        return Mathf.Clamp(result, 0.0f, 1.1f);
    }

    /// <summary>
    /// Codes 0, 1 and 2 stand for logarithmic, linear and custom rolloff, as SetSourceProperties
    /// maps them. The deepest level with spatial properties wins, and any other falloff value keeps
    /// the previous code.
    /// </summary>
    byte AccumFalloff()
    {
        byte result = (byte)0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                if (soundHierarchy[i].spacialProp.FallOff == TatManager.AvailableFallOffs.Logarithmic)
                {
                    result = (byte)0;
                }
                if (soundHierarchy[i].spacialProp.FallOff == TatManager.AvailableFallOffs.Linear)
                {
                    result = (byte)1;
                }
                if (soundHierarchy[i].spacialProp.FallOff == TatManager.AvailableFallOffs.Custom)
                {
                    result = (byte)2;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The first level from the root whose value differs from the default of 1 wins: root 1 and
    /// child 5 give 5, while root 3 and child 5 give 3. If every level has 1, the result is 1.
    /// </summary>
    float AccumMinDist()
    {
        float result = 1;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.MinDistance;
                if (pivot != result) return pivot;
            }
        }

        return result;
    }

    /// <summary>
    /// Follows the same rule as AccumMinDist, with a default of 100.
    /// </summary>
    float AccumMaxDist()
    {
        float result = 100;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i].spacialProp != null)
            {
                float pivot = soundHierarchy[i].spacialProp.MaxDistance;
                if (pivot != result) return pivot;
            }
        }

        return result;
    }

    /// <summary>
    /// The longest fade time of any level, and never below 0.
    /// </summary>
    float AccumFadeIn()
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i] != null)
            {
                float pivot = soundHierarchy[i].fadeInTime;
                if (pivot >= result) result = pivot;
            }
        }
        return result;
    }

    float AccumFadeOut()
    {
        float result = 0;
        for (int i = 0; i <= currentLevel; i++)
        {
            if (soundHierarchy[i] != null)
            {
                float pivot = soundHierarchy[i].fadeOutTime;
                if (pivot >= result) result = pivot;
            }
        }
        return result;
    }

   
    /// <summary>
    /// Writes the accumulated settings of the whole stack to input's current voice. Needs
    /// objectState._childController and _audioSrc set by InstanciateChild or by a reused
    /// controller, and needs soundInstance to be non-null. Volume, pitch and filter cutoffs are
    /// also copied to the controller's trigger fields.
    /// </summary>
    public void SetSourceProperties(TatSoundObject input)
    {
        input.objectState._childController.fadeInTime = AccumFadeIn();
        input.objectState._childController.fadeOutTime = AccumFadeOut();
        input.objectState._audioSrc.bypassEffects = AccumBypassFx();
        input.objectState._audioSrc.bypassListenerEffects = AccumBypassEarFx();
        input.objectState._audioSrc.ignoreListenerPause = AccumBypassEarPause();
        input.objectState._audioSrc.ignoreListenerVolume = AccumBypassEarVolume();

        // Looping comes from input's own audio properties only, not from its parents.
        if (input.audioProp != null)
        {
            input.objectState._audioSrc.loop = input.audioProp.Looping;
        }
        else input.objectState._audioSrc.loop = false;

        float pivot = 0;
        input.objectState._audioSrc.volume = pivot = AccumVolume();
        input.objectState._childController._triggerVolume = pivot;

        input.objectState._audioSrc.pitch = input.objectState._childController._triggerPitch = pivot =AccumPitch();

        // Filters are only switched on here, never off.
        if (AccumLpf())
        {
            var comp = input.objectState._childController.lpf;
            comp.enabled = true;
            comp.cutoffFrequency = input.objectState._childController._triggerLpf = pivot = AccumLpfFreq();
            comp.lowpassResonanceQ = AccumLpfQ();
        }
        if (AccumHpf())
        {
            var comp = input.objectState._childController.hpf;
            comp.enabled = true;
            comp.cutoffFrequency = input.objectState._childController._triggerHpf = pivot = AccumHpfFreq();
            comp.highpassResonanceQ = AccumHpfQ();
        }

        // input's own spacialMode decides whether spatial or 2D settings apply, but the values are
        // accumulated; when input has no spacialProp, the voice keeps whatever spatial values it
        // already had.
        if (input.spacialProp != null)
        {
            if (input.spacialProp.spacialMode == TatManager.SpacialMode.spacial)
            {
                    input.objectState._audioSrc.spatialize = AccumHrtf();
                    input.objectState._audioSrc.spatialBlend = AccumSpacialBlend();
                    input.objectState._audioSrc.panStereo = 0;
                    input.objectState._audioSrc.spread = AccumSpread();
                    input.objectState._audioSrc.dopplerLevel = AccumDoppler();
                    byte falloff = AccumFalloff();

                    if (falloff == 0)
                    {
                        input.objectState._audioSrc.rolloffMode = AudioRolloffMode.Logarithmic;
                    }
                    if (falloff == 1)
                    {
                        input.objectState._audioSrc.rolloffMode = AudioRolloffMode.Linear;
                    }
                    if (falloff == 2)
                    {
                        input.objectState._audioSrc.rolloffMode = AudioRolloffMode.Custom;
                    }
                    input.objectState._audioSrc.minDistance = AccumMinDist();
                    input.objectState._audioSrc.maxDistance = AccumMaxDist();
            }
            else
            {
                input.objectState._audioSrc.spatialize = false;
                input.objectState._audioSrc.spatialBlend = 0;
                input.objectState._audioSrc.panStereo = AccumPan();
                input.objectState._audioSrc.dopplerLevel = 0;
            }
        }

        input.objectState._audioSrc.reverbZoneMix = AccumVerbMix();

        if (input._followAction != null)
            input.objectState._childController._followAction = input._followAction;

        if (soundInstance.rtpcSubscriber == true)
        {
            input.objectState._childController._rtpcEnable = true;
        }

        if (input.MixerGroup != null)
        {
            input.objectState._audioSrc.outputAudioMixerGroup = input.MixerGroup;
        }

        // The clip is assigned last, from _nextSound, which Play or RunAmbience sets before
        // claiming the voice.
        input.objectState._audioSrc.clip = input.objectState._nextSound;
    }

    /// <summary>
    /// Claims a pooled voice, places it, links it to soundInstance and to the object's state, and
    /// stores its AudioSource in objectState._audioSrc; the clip itself is not assigned here. With
    /// a sound object, that object's state is used and the passed objectState is ignored; without
    /// one, both objectState and clip must be given, because the clip's name supplies the hash.
    /// Returns false when the pool has no voice or no placement was set.
    /// </summary>
    bool InstanciateChild(TatSoundObject input, AudioClip clip = null, TatState objectState = null)
    {
        if (input != null) objectState = input.objectState;
        var childController = TatPoolHostController.Instance.GetVoice(input != null ? input.Priority : (byte)128);

        if (childController != null)
        {
            if ((input != null && input.spacialProp != null) && (input.spacialProp.spacialMode == TatManager.SpacialMode.spacial))
                childController._forceToPoint = AccumForcePoint();
            
            if (audioParent != null)
            {
                childController.SetParent(audioParent);
            }
            else if (audioPosition != null)
            {
                childController.SetPosition((Vector3)audioPosition);
            }
            else
            {
                Debug.LogError("TAT - Cild: core logic was missing position to pass!");
                return false;
            }

            objectState._childController = childController; // for blending purposes

            soundInstance.AddChild(childController);

            float timeStamp = TatUtil.Timestamp();
            childController.TimeStamp = timeStamp;

            if (input != null)
            {
                input.objectState._blendChildren.Add(childController);
                childController._parentSound = input;

                // This name hash matches the one CheckPlayable queries when counting live voices
                // against MaxVoices.
                childController.hash = Animator.StringToHash(input.name);
            }
            else
            {
                childController.hash = Animator.StringToHash(clip.name);
            }
                
            objectState._audioSrc = childController.source;
            
            return true;
        }
        else return false;
    }

    /// <summary>
    /// True only for the four types that produce voices; stop and parameter-set objects fail, so
    /// Trigger gives them no instance and RunContainer keeps them out of _blendObjects.
    /// </summary>
    bool CheckSound(TatSoundObject target)
    {
        if (target is TatSoundContainer || target is TatSound || target is TatClip || target is TatAmbience)
            return true;

        return false;
    }

    bool CheckVolume(TatSoundObject input)
    {
        // Strictly greater: a MainVolume equal to MinimumVolume skips the object.
        if (input.MainVolume > input.MinimumVolume)
            return true;

        return false;
    }

    /// <summary>
    /// MaxVoices 0 means no limit. A positive value caps live voices that share the object's name
    /// hash: with MaxVoices 2 and two voices alive, a third is refused unless DestroyOldest is set,
    /// in which case GetChild supplies a controller that is stored for Play to reuse. Negative
    /// values log an error and fail.
    /// </summary>
    bool CheckPlayable(TatSoundObject input)
    {
        if (input.MaxVoices > 0)
        {
            int hash = Animator.StringToHash(input.name);

            var childList = TatPoolHostController.Instance.KeyQuery(hash);
            if (childList.Count < input.MaxVoices)
            {
                return true;
            }
            else
            {
                if (input.DestroyOldest)
                {
                    input.objectState._childController = TatPoolHostController.Instance.GetChild(hash, true);
                    return true;
                }
                else return false;
            }
        }
        else if (input.MaxVoices == 0)
        {
            return true;
        }
        Debug.LogError("TAT - invalid maxVoices set");
        return false;
    }

    /// <summary>
    /// After either setter, exactly one placement is active.
    /// </summary>
    void SetParent(Transform parent)
    {
        this.audioParent = parent;
        this.audioPosition = null;
    }

    void SetPosition(Vector3 position)
    {
        this.audioParent = null;
        this.audioPosition = position;
    }

}
