/*
 * Keeps a pool of audio child voices on the TatManager's GameObject and hands them out under a
 * voice limit. EnsureSetup binds the static instance once, copies the minimum and maximum voice
 * counts from the manager's config and fills the pool. After that, LateUpdate runs EnsureCapacity
 * every frame, and runs a full cleanup pass whenever accumulated time passes two seconds. Voices
 * move between availableVoices, activeVoices and virtualVoices: GetVoice takes an idle one,
 * creates one below maxCapacity, or steals an active one at the limit. A second pair of lists
 * recycles TatInstance objects through GetInstance and PutInstance.
 */
using System.Collections.Generic;
using UnityEngine;

public class TatPoolHostController : MonoBehaviour
    {
    /// <summary>
    /// Shared by every static member and by LateUpdate; it stays null until EnsureSetup finds this
    /// component on the TatManager's GameObject.
    /// </summary>
    public static TatPoolHostController _instance = null;
    public static TatPoolHostController Instance { get { return _instance; } }
    public static Transform PoolTransform;
    /// <summary>
    /// Set only after a complete setup; from then on EnsureSetup returns true at once.
    /// </summary>
    public static bool hasSetup = false;

    public GameObject AudioChildPrefab;

    /// <summary>
    /// Lower bound on available plus active voices, enforced by EnsureMinCapacity; EnsureSetup
    /// loads it from config.
    /// </summary>
    public int                      minCapapcity;
    /// <summary>
    /// Limit on active voices: GetVoice steals at this count, and EnsureBuffer steals instead of
    /// creating when the remaining headroom is below bufferSize.
    /// </summary>
    public int                      maxCapacity;
    /// <summary>
    /// Number of idle voices EnsureBuffer tries to keep in availableVoices, ready for GetVoice.
    /// </summary>
    public int                      bufferSize = 3;
    /// <summary>
    /// Counter used for child names; it starts at -1 so the first created voice is numbered 0.
    /// </summary>
    private int                     voiceEnum = -1;

    public List<TatChildController> availableVoices = new List<TatChildController>();
    public List<TatChildController> activeVoices = new List<TatChildController>();
    public List<TatChildController> virtualVoices = new List<TatChildController>();

    public List<TatInstance> availableInstances = new List<TatInstance>();
    public List<TatInstance> activeInstances = new List<TatInstance>();


    #region PRIVATE

    private bool forceCleanup;
    /// <summary>
    /// Seconds accumulated since the last forced cleanup; forceCleanup is raised for a single frame
    /// once this passes slowUpdateCycle.
    /// </summary>
    private float slowUpdate;
    private float slowUpdateCycle = 2.0f;


    #endregion


    #region UPDATE

    protected void LateUpdate()
        {
        slowUpdate += Time.deltaTime;

        if (slowUpdate > slowUpdateCycle)
            {
            forceCleanup = true;
            slowUpdate = 0f;
            }

        // Goes through the static _instance, so EnsureSetup must have bound it before the first
        // LateUpdate; the flag is cleared right away so only one frame per cycle does the full
        // cleanup.
        _instance.EnsureCapacity(forceCleanup);
        forceCleanup = false;
        }


    #endregion


    #region OBJECT_POOLING

    /// <summary>
    /// Returns false when no TatManager exists yet, so a later call can retry. It also returns
    /// false when _instance is already set but setup never finished. The limits are copied before
    /// EnsureCapacity(true), so the first fill uses the config counts.
    /// </summary>
    public static bool EnsureSetup()
        {
        if (!hasSetup)
            {
            if (Instance == null)
                {
                if (TatManager.Instance != null)
                    {
                    _instance = TatManager.Instance.gameObject.GetComponent<TatPoolHostController>();
                    }
                else
                    {
                    return false;
                    }
                
                PoolTransform = Instance.gameObject.transform;
                PoolTransform.name = "TatPool";
                PoolTransform.position = Vector3.zero;

                // Keeps the pool GameObject, and with it every child voice, alive across scene
                // loads.
                DontDestroyOnLoad(PoolTransform);
                Instance.minCapapcity = TatManager.Instance.config.MinVoiceCount;
                Instance.maxCapacity = TatManager.Instance.config.MaxVoiceCount;
                Instance.EnsureCapacity(true);
                hasSetup = true;

                return hasSetup;
                }
            else
                {
                return hasSetup;
                }
            }
        else
            {
            return hasSetup;
            }
        }

    private int freeVoices;

    /// <summary>
    /// Works from the headroom under maxCapacity: for example, max 96 with 90 active gives 6. With
    /// headroom left it tries to bring virtual voices back. A forced pass then reclaims stale
    /// voices and prunes destroyed ones. The min-capacity and buffer top-ups always run last.
    /// </summary>
    private void EnsureCapacity(bool forceCleanup)
        {
        int extraVoices = maxCapacity - activeVoices.Count;

        if (extraVoices < 0)
            {
            Debug.LogError("TAT - should free some voices up!");

            List<TatChildController> toFree = new List<TatChildController>(1);

            for (int n = 0; n < -extraVoices; n++)
                {
                //for now I simply ignore the voice limit! what is better? stealing voices or playing more voices?
                }
            }
        else if (extraVoices != 0)
            {
            for (int i = 0; i < virtualVoices.Count; i++)
                {
                float startTime = TatUtil.Timestamp();

                TatChildController vV = virtualVoices[i];

                // Destroyed entries are removed, and the index is stepped back so the next entry
                // is not skipped.
                if (vV == null)
                    {
                    virtualVoices.RemoveAt(i);
                    i--;
                    }
                else if (vV._parentSound == null || !vV.Instance.instanceChildren.Contains(vV))
                    {
                    vV.ReclaimChild(-1f);
                    }
                else
                    {
                    vV.Devirtualize();
                    extraVoices--;
                    // The same index is examined again on the next iteration.
                    i--;
                    }
                }
            }

        if (forceCleanup)
            {
            for (int i = 0; i < virtualVoices.Count; i++)
                {
                // A voice already back in availableVoices is dropped from the virtual list rather
                // than reclaimed a second time.
                if (availableVoices.Contains(virtualVoices[i]))
                    {
                    virtualVoices.Remove(virtualVoices[i]);
                    i--;
                    continue;
                    }

                if (!virtualVoices[i].isVirtual || !virtualVoices[i]._claimed)
                    {
                    virtualVoices[i].ReclaimChild(-1f);
                    }
                }

            for (int i = 0; i < availableVoices.Count; i++)
                {
                if (availableVoices[i] == null)
                    {
                    availableVoices.RemoveAt(i);
                    i--;
                    }
                }

            for (int i = 0; i < activeVoices.Count; i++)
                {
                // An active voice is reclaimed when it is silent and not virtual, when it is no
                // longer claimed, or when it is virtual; CheckParent then runs on the entry at
                // that index.
                if (activeVoices[i].source.volume <= 0 && !activeVoices[i].isVirtual)
                    {
                    activeVoices[i].ReclaimChild(-1f);
                    }
                else if (!activeVoices[i]._claimed || activeVoices[i].isVirtual)
                    {
                    activeVoices[i].ReclaimChild(-1f);
                    }

                activeVoices[i].CheckParent();
                }
            }

        EnsureMinCapacity();
        EnsureBuffer();
        }

    private void EnsureMinCapacity()
        {
        // Only available and active voices count toward the minimum. For example, min 16 with 3
        // available and 10 active creates 3 new voices.
        int currentVoices = availableVoices.Count + activeVoices.Count;

        if (currentVoices < minCapapcity)
            {
            for (int i = 0; i < (minCapapcity - currentVoices); i++)
                {
                PutVoice(CreateNewVoice());
                }
            }
        }

    private void EnsureBuffer()
        {
        // The local count shadows the field. For example, bufferSize 3 with 1 idle adds 2 voices:
        // they are created while max minus active is at least 3, and are otherwise stolen at
        // priority 80.
        int availableVoices = this.availableVoices.Count;
        if (availableVoices < bufferSize)
            {
            for (int i = 0; i < (bufferSize - availableVoices); i++)
                {
                if ((maxCapacity - this.activeVoices.Count) < bufferSize)
                    {
                    TatChildController stolenVoice = StealVoice(80);
                    if (stolenVoice != null)
                        {
                        PutVoice(stolenVoice);
                        }
                    }
                else
                    {
                    PutVoice(CreateNewVoice());
                    }
                }
            }
        }

    /// <summary>
    /// The new voice is parented under the pool and reset, but it is put in no list; the caller
    /// decides where it goes.
    /// </summary>
    private TatChildController CreateNewVoice()
        {
        voiceEnum++;

        GameObject child = Instantiate(AudioChildPrefab, transform);
        NameChild(child);
        TatChildController childController = child.GetComponent<TatChildController>();
        childController.Reset(false);

        return childController;
        }

    /// <summary>
    /// Pads the counter to three digits: 7 gives _007, 42 gives _042, and 123 or more is used as
    /// is.
    /// </summary>
    private void NameChild(GameObject child)
        {
        if (voiceEnum < 10)
            {
            child.name = "TatAudioChild_00" + voiceEnum;
            }
        else if (voiceEnum < 100)
            {
            child.name = "TatAudioChild_0" + voiceEnum;
            }
        else
            {
            child.name = "TatAudioChild_" + voiceEnum;
            }
        }

    /// <summary>
    /// At the limit, a voice is only returned if stealing succeeds. Otherwise the first unclaimed
    /// idle voice is marked claimed and taken out of availableVoices. When none is unclaimed, a new
    /// voice is created, because the check above already guarantees headroom.
    /// </summary>
    public TatChildController GetVoice(byte priority = 128)
        {
        int availableVoices = this.availableVoices.Count;

        if (activeVoices.Count >= maxCapacity)
            {
            return StealVoice(priority);
            }

        if (availableVoices > 0)
            {
            TatChildController voice = null;

            for (int i = 0; i < availableVoices; i++)
                {
                if (!this.availableVoices[i]._claimed)
                    {
                    this.availableVoices[i]._claimed = true;
                    voice = this.availableVoices[i];
                    this.availableVoices.Remove(voice);
                    return voice;
                    }
                }

            if (this.maxCapacity > activeVoices.Count)
                {
                return CreateNewVoice();
                }
            }
        else
            {
            if (this.maxCapacity > activeVoices.Count)
                {
                return CreateNewVoice();
                }
            }

        return null;
        }

    /// <summary>
    /// A larger value from GetVoicePriority means the voice is easier to steal. A voice is only
    /// chosen if its value exceeds the requested priority. The chosen voice leaves activeVoices and
    /// is reset before it is returned. Null comes back when no voice qualifies.
    /// </summary>
    private TatChildController StealVoice(byte priority)
        {
        TatChildController oldestVoice = null;
        byte stealPrio = priority;
        
        TatChildController targetVoice = null;
        byte targetPrio = 255;

        for (int i = 0; i < activeVoices.Count; i++)
            {
            targetVoice = activeVoices[i];
            targetPrio = GetVoicePriority(targetVoice._parentSound, targetVoice.TimeStamp);

            if (oldestVoice == null && targetPrio > priority)
                {
                oldestVoice = activeVoices[i];
                }
            else if (targetPrio > stealPrio)
                {
                oldestVoice = activeVoices[i];
                stealPrio = targetPrio;
                }
            }

        activeVoices.Remove(oldestVoice);

        if (oldestVoice != null)
            {
            oldestVoice.Reset(false);
            }

        return oldestVoice;
        }

    /// <summary>
    /// Filters all message-identical childs in a pool-list
    /// </summary>
    /// <param name="hash">Identifier (message-hash)</param>
    /// <returns>A collection of childs who all share the given identifier (message-hash)</returns>
    public List<TatChildController> KeyQuery(int hash)
        {
        List<TatChildController> selectedChilds = new List<TatChildController>();

        for (int i = 0; i < activeVoices.Count; i++)
            {
            if (activeVoices[i] != null)
                {
                if (activeVoices[i].hash == hash)
                    {
                    selectedChilds.Add(activeVoices[i]);
                    }
                }
            }

        // Virtual matches are appended after the active ones.
        for (int i = 0; i < virtualVoices.Count; i++)
            {
            if (virtualVoices[i] != null)
                {
                if (virtualVoices[i].hash == hash)
                    {
                    selectedChilds.Add(virtualVoices[i]);
                    }
                }
            }

        return selectedChilds;
        }

    /// <summary>
    /// Chooses the smallest TimeStamp when oldest is true and the largest otherwise; on ties the
    /// first match found is kept, and the result is null when nothing matches.
    /// </summary>
    public TatChildController GetChild(int hash, bool oldest = true)
        {
        List<TatChildController> childs = KeyQuery(hash);
        TatChildController selectedChild = null;

        for (int i = 0; i < childs.Count; i++)
            {
            if (selectedChild == null)
                {
                selectedChild = childs[i];
                continue;
                }

            if (oldest && selectedChild.TimeStamp > childs[i].TimeStamp)
                {
                selectedChild = childs[i];
                }
            else if (!oldest && selectedChild.TimeStamp < childs[i].TimeStamp)
                {
                selectedChild = childs[i];
                }
            }

        return selectedChild;
        }

    /// <summary>
    /// Worked example: Priority 128, not looping, 4 seconds old gives 128 + 32 + 8 = 168. Age adds
    /// at most 20, and the result is clamped to 0..255, so a looping sound with priority 10 yields
    /// 0.
    /// </summary>
    private byte GetVoicePriority(TatSoundObject target, float timestamp = 0)
        {
        int voicePriority = target.Priority;

        //looping sounds have a focus and are important
        if (target.audioProp.Looping)
            {
            voicePriority -= 32;
            }
        else
            {
            voicePriority += 32;
            }

        if (timestamp != 0)
            {
            float currentAge = TatUtil.Timestamp() - timestamp;

            voicePriority += (byte)(2f * Mathf.Clamp(currentAge, 0, 10f));
            //voiceAge part in priority
            Debug.Log("the voices age is: " + currentAge);
            }

        return (byte)Mathf.Clamp(voicePriority, 0f, 255);
        }

    /// <summary>
    /// Duplicates are ignored, so a voice is never listed twice as idle.
    /// </summary>
    public void PutVoice(TatChildController target)
        {
        if (availableVoices.Contains(target))
            {
            return;
            }
        availableVoices.Add(target);
        }

    /// <summary>
    /// Reuses the first pooled instance when there is one. The returned instance is not added to
    /// activeInstances here, and a freshly constructed one only gets its child list from Reset.
    /// </summary>
    public TatInstance GetInstance()
        {
        if (_instance.availableInstances.Count > 0)
            {
            TatInstance instance = _instance.availableInstances[0];
            _instance.availableInstances.Remove(instance);
            return instance;
            }

        return new TatInstance();
        }

    public void PutInstance(TatInstance target)
        {
        // The instance is reset before pooling, which clears its children and sound so that reuse
        // starts empty.
        target.Reset();
        _instance.activeInstances.Remove(target);
        _instance.availableInstances.Add(target);
        }


    #endregion

    }
