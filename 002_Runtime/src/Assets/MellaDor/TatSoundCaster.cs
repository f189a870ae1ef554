/*
 * Drives two sound instances and one RTPC from inspector values each frame. The RTPC is pushed to
 * TatRtpcDict only when its value changes, and inputParameter is copied to both instances whenever
 * they are assigned.
 */
using UnityEngine;

/// <summary>
/// This is a temporary replacement to the static TatManager.Play function.
/// Exchange this with a normal TAT event.
/// </summary>
public class TatSoundCaster : MonoBehaviour
    {
    [Header("sounds")]
    public TatSoundObject sound01;
    public TatSoundObject sound02;

    [HideInInspector]
    public TatInstance soundInstance01;
    [HideInInspector]
    public TatInstance soundInstance02;

    public bool forceReparent;

    [Header("dynamics")]
    [Range(0,1)]
    public float inputParameter = 0;
    public string rtpcName;
    [Range(0, 1)]
    public float rtpcValue;

    private float lastRtpcVal = 0;

    public void Update()
        {
        // lastRtpcVal starts at 0, so a starting value of 0 is not written until the value first
        // changes.
        if (lastRtpcVal != rtpcValue)
            {
            lastRtpcVal = rtpcValue;
            TatRtpcDict.SetValue(rtpcName, rtpcValue);
            }

        if (soundInstance01 != null)
            {
            soundInstance01.InputParameter01 = inputParameter;
            }

        if (soundInstance02 != null)
            {
            soundInstance02.InputParameter01 = inputParameter;
            }
        }
    }
