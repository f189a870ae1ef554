/*
 * Groups the pooled child voices started by one sound object, so that they can be moved, parented,
 * merged, stopped and updated together. Changing either input parameter calls CheckParameters,
 * which walks the sound tree via FindParameters. Containers multiply volume through their RTPC
 * curves and per-item volume curves, then recurse down to leaf sounds, whose matching children get
 * the final instanceVolume and instancePitch. Reset must run before first use, since it is what
 * creates the child list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Super-Control-Class, that combines a number of child-objects (as "instanceChilds").
/// These can all be managed by this single parent-instance, that did trigger the action.
/// E.g. a single TatClip will create a single TatInstance and a single child-object.
/// But let's say you build a TatSoundContainer and add more individual TatSounds or a combination of them with weights and sequences.
/// Then the container will handle this and create a single instance with MANY childs. All of these childs can be managed via their container-parent.
/// </summary>
public class TatInstance
    {
    public TatSoundObject sound;
    public float timeStamp = 0;
    /// <summary>
    /// Null until Reset runs, and cleared rather than replaced on later resets.
    /// </summary>
    public List<TatChildController> instanceChildren;
    public bool hasUpdate;

    private float _inputParameter01 = -1f;
    private float _inputParameter02 = -1f;

    /// <summary>
    /// The setters act only on a real change, so assigning the same value each frame triggers no
    /// update.
    /// </summary>
    public float InputParameter01 { get { return _inputParameter01; } set { if (_inputParameter01 != value) { _inputParameter01 = value; CheckParameters(); } } }
    public float InputParameter02 { get { return _inputParameter02; } set { if (_inputParameter02 != value) { _inputParameter02 = value; CheckParameters(); } } }

    public bool rtpcSubscriber;

    [System.NonSerialized]
    public Scene parentScene;
    
    /// <summary>
    /// If set to true the this instance will be stopped as soon as the scene changes (for example..)
    /// </summary>
    public bool destroyOnScenechange = true;

    /// <summary>
    /// The back-reference set here is what UpdateChildren checks to decide whether a child still
    /// belongs to this instance.
    /// </summary>
    public void AddChild(TatChildController controller)
        {
        this.instanceChildren.Add(controller);
        controller.Instance = this;
        }

    /// <summary>
    /// A forced update always runs. Otherwise an update runs only for RTPC subscribers that have at
    /// least one child.
    /// </summary>
    public void CheckParameters(bool forceUpdate = false)
        {
        if (forceUpdate)
            {
            UpdateChildren();
            }
        else
            {
            if (rtpcSubscriber && instanceChildren.Count > 0)
                {
                UpdateChildren();
                }
            }
        }

    /// <summary>
    /// Multipliers start at 1 at the root sound. Children that are no longer claimed are dropped,
    /// and the index is stepped back so no entry is skipped. Children now pointing at another
    /// instance stay in the list and only raise a warning in debug mode.
    /// </summary>
    private void UpdateChildren()
        {
        FindParameters(sound, 1, 1);

        for (int i = 0; i < instanceChildren.Count; i++)
            {
            if (instanceChildren[i].Instance == this)
                {
                if (instanceChildren[i]._claimed)
                    {
                    instanceChildren[i].InstanceUpdate();
                    }
                else
                    {
                    instanceChildren.Remove(instanceChildren[i]);
                    i--;
                    }
                }
            else if (TatManager.Instance.config.debugMode)
                {
                Debug.LogWarning("TAT - Instance of " + sound.name + " has parent issues!");
                }
            }
        }

    /// <summary>
    /// Leaf sounds update their own children; containers scale values and recurse into each item. A
    /// target that is neither kind changes nothing.
    /// </summary>
    private void FindParameters(TatSoundObject target, float volume, float pitch)
        {
        if (target is TatSound || target is TatClip || target is TatAmbience)
            {
            for (int i = 0; i < instanceChildren.Count; i++)
                {
                if (instanceChildren[i]._parentSound == target)
                    {
                    // A zero volume or pitch is passed on unchanged, so once a container mutes a
                    // branch, the RTPC items below it are not evaluated.
                    if (volume == 0 || pitch == 0 || target.rtpcProp == null)
                        {
                        instanceChildren[i].instanceVolume = volume;
                        instanceChildren[i].instancePitch = pitch;
                        instanceChildren[i].InstanceUpdate();
                        }
                    else
                        {
                        // Each enabled item multiplies by its control value. For example,
                        // inherited volume 0.5 with one volume item whose control value is 0.8
                        // gives 0.4.
                        float childVolume = volume, childPitch = pitch;
                        for (int n = 0; n < target.rtpcProp.rtpcItems.Count; n++)
                            {
                            TatRtpcItem rItem = target.rtpcProp.rtpcItems[n];

                            // Items marked trigger-only are skipped while hasUpdate is set.
                            if (rItem.onTriggerOnly)
                                {
                                if (hasUpdate)
                                    {
                                    continue;
                                    }
                                }
                            
                            if (rItem.rtpcEnable)
                                {
                                switch (rItem.parametertTarget)
                                    {
                                    case TatManager.RtpcTargets.volume:
                                        childVolume = childVolume * GetControlValue(rItem);
                                        break;
                                    case TatManager.RtpcTargets.pitch:
                                        childPitch = childPitch * GetControlValue(rItem);
                                        break;
                                    default:
                                        break;
                                    }
                                }
                            }

                        instanceChildren[i].instanceVolume = childVolume;
                        instanceChildren[i].instancePitch = childPitch;
                        instanceChildren[i].InstanceUpdate();
                        }
                    }
                }
            return;
            }
        else if (target is TatSoundContainer)
            {
            float containerVolume = volume;
            float containerPitch = pitch;
            bool containerControl = false;
            int containerIndex = -1;
            

            if (volume != 0 && pitch != 0 && target.rtpcProp != null)
                {
                for (int n = 0; n < target.rtpcProp.rtpcItems.Count; n++)
                    {
                    TatRtpcItem rItem = target.rtpcProp.rtpcItems[n];

                    if (rItem.onTriggerOnly)
                        {
                        if (hasUpdate)
                            {
                            continue;
                            }
                        }

                    if (rItem.rtpcEnable)
                        {
                        // If several items have container control, the last one wins, and its
                        // control value drives every item's volume curve below.
                        if (rItem.containerControl)
                            {
                            containerControl = true;
                            containerIndex = n;
                            }

                        switch (rItem.parametertTarget)
                            {
                            case TatManager.RtpcTargets.volume:
                                // Container items pass the control value through their curve
                                // before multiplying.
                                containerVolume = containerVolume * rItem.curve.Evaluate(GetControlValue(rItem));
                                break;
                            case TatManager.RtpcTargets.pitch:
                                containerPitch = containerPitch * rItem.curve.Evaluate(GetControlValue(rItem));
                                break;
                            default:
                                break;
                            }
                        }
                    }
                }

            TatSoundContainer tsC = target as TatSoundContainer;

            for (int n = 0; n < tsC.containerItems.Count; n++)
                {
                float currentVolume = containerVolume;
                float currentPitch = containerPitch;

                if (containerControl)
                    {
                    // Pitch passes to each item unchanged. Volume is scaled by the item's own
                    // curve, for example a container volume of 1 and a curve value of 0.6 give
                    // 0.6.
                    float eVal = GetControlValue(tsC.rtpcProp.rtpcItems[containerIndex]);
                    currentVolume = currentVolume * tsC.containerItems[n].volumeCurve.Evaluate(eVal);
                    }
                else
                    {
                    currentVolume = currentVolume * tsC.containerItems[n].volumeCurve.Evaluate(InputParameter01);
                    }

                FindParameters(tsC.containerItems[n].sound, currentVolume, currentPitch);
                }
            }
        }

    /// <summary>
    /// Unknown keys read 0 from TatRtpcDict. Any other input kind returns 1, which leaves the
    /// multiplied value unchanged.
    /// </summary>
    private float GetControlValue(TatRtpcItem item)
        {
        switch (item.inputParameter)
            {
            case TatManager.gameParameters.rtpc:
                return TatRtpcDict.GetValue(item.rtpcName);
            case TatManager.gameParameters.instanceParameter01:
                return InputParameter01;
            case TatManager.gameParameters.instanceParameter02:
                return InputParameter02;
            default:
                return 1;
            }
        }

    /// <summary>
    /// Destroyed children compare equal to null in Unity; they are pruned here, with the index
    /// stepped back.
    /// </summary>
    public void SetParent(Transform parent)
        {
        for (int n = 0; n < instanceChildren.Count; n++)
            {
            if (instanceChildren[n] != null)
                {
                instanceChildren[n].SetParent(parent);
                }
            else
                {
                instanceChildren.RemoveAt(n);
                n--;
                }
            }
        }

    public void SetPosition(Vector3 position)
        {
        for (int n = 0; n < instanceChildren.Count; n++)
            {
            if (instanceChildren[n] != null)
                {
                instanceChildren[n].SetPosition(position);
                }
            else
                {
                instanceChildren.RemoveAt(n);
                n--;
                }
            }
        }

    /// <summary>
    /// Runs only when both instances play the same sound. This instance's children are appended to
    /// the target's list, but this list is not cleared and the children's back-references are not
    /// changed. The flags merge one way only: subscriber on and scene-change destroy off.
    /// </summary>
    public void MergeInstance(TatInstance target)
        {
        if (sound == target.sound)
            {
            for (int n = 0; n < instanceChildren.Count; n++)
                {
                target.instanceChildren.Add(instanceChildren[n]);
                }

            if (rtpcSubscriber)
                {
                target.rtpcSubscriber = true;
                }

            if (!destroyOnScenechange)
                {
                target.destroyOnScenechange = false;
                }
            }
        }

    public void Stop()
        {
        TatManager.Stop(this);
        }

    /// <summary>
    /// Parameters are reset to 0, so assigning 0 straight after a reset causes no update. The
    /// active scene at reset time is recorded as the parent scene.
    /// </summary>
    public void Reset()
        {
        sound = null;
        parentScene = SceneManager.GetActiveScene();
        _inputParameter01 = 0;
        _inputParameter02 = 0;
        timeStamp = 0;

        if (instanceChildren != null) instanceChildren.Clear();
        else instanceChildren = new List<TatChildController>();
        }
    }
