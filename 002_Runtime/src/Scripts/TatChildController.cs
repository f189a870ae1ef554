/*
 * Drives one pooled audio voice through playback, position tracking, virtualization and return to
 * the pool. A CustomUpdate coroutine polls every 0.1 s to fire follow-up sounds and to finish
 * reclaim fades. LateUpdate moves the voice with its parent and advances a simulated playhead
 * while the voice is virtual. InstanceUpdate switches the voice between the pool host's
 * activeVoices and virtualVoices lists by pausing and resuming the AudioSource. ReclaimChild fades
 * the voice out, then Pool detaches it from its instance and parent sound, resets it and hands it
 * back through PutVoice.
 */
using System.Collections;
using UnityEngine;

public class TatChildController : MonoBehaviour
{
    //Components
    public AudioSource source;
    public AudioLowPassFilter lpf;
    public AudioHighPassFilter hpf;

    private AudioFader _fader;
    public AudioFader fader
    {
        get => _fader;
        set => _fader = value;
    }

    //CONFIG AND SETUP
    private TatPoolHostController poolHost = TatPoolHostController.Instance;
    /// <summary>
    /// Guards the one-time component lookup and coroutine start in Reset, so repeated resets never
    /// launch a second CustomUpdate.
    /// </summary>
    private bool hasSetup = false;
    public Transform ChildTransform { get; private set; }
    public Transform _audioParent = null;
    public Vector3 _audioParentPosition = Vector3.zero;
    public bool ShowDefaultInspector = true; //as toggle
    public byte priority = 128;
    public TatInstance Instance = null;
    public TatSoundObject _parentSound = null;
    public bool _forceToPoint = false;
    public bool isVirtual = false;
    /// <summary>
    /// Playhead in seconds kept while virtual; -1 marks a looping clip whose position is not
    /// tracked.
    /// </summary>
    public float virtualPosition = 0;
    public Vector3 _audioPosition = new Vector3();

    //DATA
    public bool _claimed = false;
    /// <summary>
    /// Set by ReclaimChild while a fade-out runs; UpdateBehavior pools the voice once the fader has
    /// stopped.
    /// </summary>
    private bool claiming = false;
    public float TimeStamp = 0f;
    public int hash = 0;
    public float fadeInTime = 0f;
    public float fadeOutTime = 0f;

    //ENVELOPES
    public bool _rtpcEnable = false;
    public TatSoundObject _followAction = null;
    public bool _followActionsComplete = false;
    /// <summary>
    /// Playback time at which the follow action fires early; -1 means it has not been computed yet.
    /// </summary>
    private float followActionTimer = -1;
    public float _triggerVolume = 1f;
    public float _triggerPitch = 1f;
    public float _triggerLpf = 22000.0f;
    public float _triggerHpf = 10.0f;
    public float instanceVolume = 1f;
    public float instancePitch = 1f;

    private bool updating = false;

    private WaitForSeconds waitSecondFraction = new WaitForSeconds(.1f);

    /// <summary>
    /// Pins the voice at the origin of the pool transform, so its world position is set only
    /// through ChildTransform.position.
    /// </summary>
    void Awake()
    {
        if (ChildTransform == null)
        {
            ChildTransform = transform;
        }

        if (ChildTransform.localPosition != Vector3.zero)
        {
            ChildTransform.localPosition = Vector3.zero;
        }

        if (ChildTransform.parent != TatPoolHostController.PoolTransform)
        {
            //	set the parent to the Pool, making it cleaner
            ChildTransform.parent = TatPoolHostController.PoolTransform;
        }
    }

    void Start()
    {
        Reset();
    }

    /// <summary>
    /// Returns the voice to idle: filters and fader off, follow action cleared, unclaimed and
    /// non-virtual, at the world origin. The first call also caches the attached components and
    /// starts the polling coroutine.
    /// </summary>
    public void Reset(bool forceSetup = false)
    {
        if (!hasSetup)
        {
            source = GetComponent<AudioSource>();
            lpf = GetComponent<AudioLowPassFilter>();
            hpf = GetComponent<AudioHighPassFilter>();
            fader = GetComponent<AudioFader>();
            hasSetup = true;
            StartCoroutine(CustomUpdate());
        }

        EnsureComponents();

        virtualPosition = 0f;

        lpf.enabled = false;
        hpf.enabled = false;

        _followAction = null;
        _followActionsComplete = false;
        followActionTimer = -1f;

        fader.enabled = false;
        fader.ResetFader();

        claiming = false;
        _claimed = false;
        isVirtual = false;

        ChildTransform.position = Vector3.zero;
    }

    /// <summary>
    /// Runs UpdateBehavior while claimed, plus one last pass after the claim ends, so a pending
    /// reclaim can still pool the voice.
    /// </summary>
    private IEnumerator CustomUpdate()
    {
        while (true)
        {
            if (_claimed)
            {
                updating = true;
                UpdateBehavior();
            }
            else if (updating)
            {
                UpdateBehavior();
                updating = false;
            }
            yield return waitSecondFraction;
        }
    }

    private void UpdateBehavior()
    {
        if (_followAction != null && !_followActionsComplete)
        {
            if (!source.loop)
            {
                // Schedules the follow sound early enough to fade in as this clip ends. A 5 s clip
                // with a 1 s follow fade-in gives a timer of 5 - 1 - 0.01 = 3.99 s. With no
                // fade-in the timer stays -1, and the follow sound fires when playback stops,
                // below.
                if (_followAction.fadeInTime > 0f && followActionTimer < 0f)
                {
                    followActionTimer = source.clip.length - _followAction.fadeInTime - .01f;
                }

                if (followActionTimer > 0f && source.time >= followActionTimer)
                {
                    TriggerFollowAction();
                    _followActionsComplete = true;
                }
            }
        }

        // A claimed, audible voice that has stopped either hands over to its follow action or is
        // reclaimed. Virtual voices are paused, so they are skipped here and ended by
        // SetVirtualPosition instead.
        if (!source.isPlaying && _claimed && !isVirtual)
        {
            if (_followAction != null && !_followActionsComplete)
            {
                TriggerFollowAction();
                _followActionsComplete = true;
            }
            else
            {
                ReclaimChild(-1f);
            }
        }

        // While the reclaim fade is still running, the fader is told to mute when it finishes;
        // once the fader has stopped, the voice is silenced and pooled.
        if (claiming)
        {
            if (fader.Running) { fader.muteAfterFade = true; }
            else
            {
                source.volume = 0f;
                Pool();
            }
        }
    }

    /// <summary>
    /// Unclaimed virtual voices are pooled at once. Claimed voices follow their parent when
    /// ReparentTransform is on; otherwise CheckParent may reclaim them on a scene change. Virtual
    /// voices then advance their playhead by the frame time.
    /// </summary>
    private void LateUpdate()
    {
        if (!_claimed)
        {
            if (isVirtual)
            {
                Pool();
            }
            return;
        }

        if (_audioParent != null && TatManager.Instance.config.ReparentTransform)
        {
            ChildTransform.position = _audioPosition = _audioParent.position;
        }
        else if (!CheckParent())
        {
            return;
        }

        if (isVirtual)
        {
            SetVirtualPosition(virtualPosition + Time.deltaTime);
        }
    }

    /// <summary>
    /// Returns false only after reclaiming a parentless voice whose instance belongs to a scene
    /// other than the current one and is marked destroyOnScenechange.
    /// </summary>
    public bool CheckParent()
    {
        if (_audioParent == null)
        {
            if (TatManager.Instance.config.CheckSceneChanges)
            {
                if (TatManager.Instance._state.CurrentScene != Instance.parentScene)
                {
                    if (Instance.destroyOnScenechange)
                    {
                        ReclaimChild();
                        return false;
                    }
                }
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// Loops switch to -1 and stay there, so a looping virtual voice never ends on its own. Once
    /// the value passes the clip length, the follow action fires and the voice is reclaimed if
    /// claimed, otherwise silenced and pooled.
    /// </summary>
    public void SetVirtualPosition(float value)
    {
        if (virtualPosition == -1f) { return; }

        if (source.loop)
        {
            virtualPosition = -1f;
        }
        else if (source.clip == null)
        {
            Debug.LogError("Shouldn't set virtual position without a clip!");
        }
        else if (value > source.clip.length)
        {
            if (_followAction != null && !_followActionsComplete)
            {
                TriggerFollowAction();
                _followActionsComplete = true;
            }

            if (_claimed)
            {
                ReclaimChild();
            }
            else
            {
                source.volume = 0f;
                Pool();
            }
        }
        else
        {
            virtualPosition = value;
        }
    }

    /// <summary>
    /// Effective volume and pitch are products of the trigger and instance values, e.g. 0.5 × 0.8 =
    /// 0.4. A zero in either makes the voice virtual; a nonzero pair restores it. Without a source
    /// the components are only recreated, and the values apply on the next call.
    /// </summary>
    public void InstanceUpdate()
    {
        if (source != null)
        {
            source.volume = _triggerVolume * instanceVolume;
            source.pitch = _triggerPitch * instancePitch;

            if (source.volume != 0f && source.pitch != 0f)
            {
                if (isVirtual)
                {
                    Devirtualize();
                }
            }
            else if (source.volume == 0f || source.pitch == 0f)
            {
                if (!isVirtual)
                {
                    Virtualize();
                }
            }
        }
        else
        {
            EnsureComponents();
        }
    }

    /// <summary>
    /// Pauses playback and moves the voice from activeVoices to virtualVoices, storing the current
    /// playback time unless the clip loops.
    /// </summary>
    public void Virtualize()
    {
        poolHost.activeVoices.Remove(this);

        isVirtual = true;
        if (!poolHost.virtualVoices.Contains(this))
        {
            poolHost.virtualVoices.Add(this);
        }

        source.Pause();

        if (source.loop)
        {
            virtualPosition = -1f;
        }
        else
        {
            virtualPosition = source.time;
        }
        if (TatManager.Instance.config.debugMode) { Debug.Log("TAT - Child: virtualizing (" + source.clip.name + ")"); }
    }

    /// <summary>
    /// Seeks to the stored playhead unless it is -1, restarts playback and puts the voice back in
    /// activeVoices.
    /// </summary>
    public void Devirtualize()
    {
        poolHost.virtualVoices.Remove(this);

        isVirtual = false;

        if (virtualPosition != -1f)
        {
            source.time = virtualPosition;
        }

        source.Play();

        if (!poolHost.activeVoices.Contains(this))
        {
            poolHost.activeVoices.Add(this);
        }

        if (TatManager.Instance.config.debugMode) { Debug.Log("TAT - Child: de-virtualizing (" + source.clip.name + ")"); }
    }

    /// <summary>
    /// With _forceToPoint the follow sound plays at this voice's position as a separate sound.
    /// Otherwise it plays on the same parent, this instance is merged into the new one and returned
    /// to the pool host, and the voice then points at the new instance.
    /// </summary>
    private void TriggerFollowAction()
    {
        if (_forceToPoint)
        {
            TatManager.PlaySound(_followAction, transform.position);
        }
        else
        {
            TatInstance followInstance = TatManager.PlaySound(_followAction, _audioParent);
            Instance.MergeInstance(followInstance);
            TatPoolHostController.Instance.PutInstance(Instance);
            Instance = followInstance;
        }
    }

    public void FadeIn(float time)
    {
        fader.enabled = true;
        fader.Fade(time, 1);
    }

    public void FadeOut(float time)
    {
        fader.enabled = true;
        fader.Fade(time, 0);
    }

    public void SetParent(Transform parent)
    {
        _audioParent = parent;
        SetPosition();
    }

    /// <summary>
    /// Detaches the voice from any parent and places it at a fixed point; position must hold a
    /// value, since .Value throws on null.
    /// </summary>
    public void SetPosition(Vector3? position)
    {
        _audioParent = null;
        _audioPosition = position.Value;
        SetPosition();
    }

    /// <summary>
    /// _forceToPoint turns a parent into a one-time snapshot of its position, so the voice no
    /// longer follows it. A parent is followed only when ReparentTransform is enabled; otherwise a
    /// warning is logged and the voice stays where it is.
    /// </summary>
    private void SetPosition()
    {
        if (_forceToPoint)
        {
            if (_audioParent != null)
            {
                _audioPosition = _audioParent.position;
                _audioParent = null;
            }
            ChildTransform.position = _audioPosition;
        }
        else if (_audioParent != null)
        {
            if (TatManager.Instance.config.ReparentTransform)
            {
                ChildTransform.position = _audioPosition = _audioParent.position;
            }
            else
            {
                Debug.LogWarning("TAT - Child: moving sound disbabled (reparenting)!");
            }
        }
        else
        {
            ChildTransform.position = _audioPosition;
        }
    }

    /// <summary>
    /// Adds any missing audio component; if Awake has not yet set ChildTransform, it runs Awake
    /// instead.
    /// </summary>
    private void EnsureComponents()
    {
        if (ChildTransform != null)
        {
            if (source == null) source = gameObject.AddComponent<AudioSource>();
            if (lpf == null) lpf = gameObject.AddComponent<AudioLowPassFilter>();
            if (hpf == null) hpf = gameObject.AddComponent<AudioHighPassFilter>();
            if (fader == null) fader = gameObject.AddComponent<AudioFader>();
        }
        else
        {
            Awake();
        }
    }

    /// <summary>
    /// A stopped or virtual voice is pooled at once. A playing one fades out over claimFadeOut
    /// seconds, or over fadeOutTime when that argument is negative, and UpdateBehavior pools it
    /// after the fade.
    /// </summary>
    public void ReclaimChild(float claimFadeOut = -1f)
    {
        if (!source.isPlaying || isVirtual)
        {
            Pool();
        }
        else
        {
            if (claimFadeOut < 0f) claimFadeOut = this.fadeOutTime;

            EnsureComponents();

            FadeOut(claimFadeOut);
            claiming = true;
        }
    }

    /// <summary>
    /// The voice leaves both voice lists, its instance and its parent sound's blend children before
    /// Reset and PutVoice return it. When the last blend child leaves, the parent sound's instance
    /// list is cleared and the sound is dropped from the RTPC subscriptions.
    /// </summary>
    private void Pool()
    {
        poolHost.virtualVoices.Remove(this);
        poolHost.activeVoices.Remove(this);
        source.Stop();

        if (Instance != null)
        {
            Instance.instanceChildren.Remove(this);
            Instance = null;
        }
        if (_parentSound != null)
        {
            _parentSound.objectState._blendChildren.Remove(this);

            if (_parentSound.objectState._blendChildren.Count <= 0)
            {
                _parentSound.objectState._blendChildren.Clear();
                _parentSound.objectState._instances.Clear();
                TatManager.Instance.RtpcSubscriptions.Remove(_parentSound);
            }

            _parentSound = null;
        }

        Reset();
        poolHost.PutVoice(this);
    }

    /// <summary>
    /// Shows the source's minimum and maximum distance as wire spheres in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, GetComponent<AudioSource>().minDistance);
        Gizmos.DrawWireSphere(transform.position, GetComponent<AudioSource>().maxDistance);
    }
}
