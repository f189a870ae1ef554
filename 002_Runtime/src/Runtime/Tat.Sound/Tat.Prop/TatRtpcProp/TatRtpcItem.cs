using UnityEngine;

/// <summary>
/// Basis-data-structure for a single RTPC item that is located on a target.
/// It gets evaluated at the channel that the target has been assigned to.
/// </summary>
[System.Serializable]
public class TatRtpcItem
    {
    [Header("Instance Control")]
    public bool rtpcEnable = true;
    public bool onTriggerOnly = true;
    public string description = string.Empty;

    public bool containerControl = false;
    [SerializeField]
    private string _rtpcName = string.Empty;
    public string rtpcName { get { return _rtpcName; } set { _rtpcName = value; } }
    /// <summary>
    /// Recomputed from the current name with Animator.StringToHash on every read.
    /// </summary>
    public int rtpcHash { get { return Animator.StringToHash(_rtpcName); } }
    public TatManager.gameParameters inputParameter = TatManager.gameParameters.instanceParameter01;
    public TatManager.RtpcTargets parametertTarget;

    /// <summary>
    /// Building the curve here means a newly created item never holds a null curve. Unity
    /// serialization may replace it afterwards.
    /// </summary>
    public TatRtpcItem()
        {
        curve = new AnimationCurve();
        TatUtil.CurveReset(curve);
        }

    public AnimationCurve curve;
    }
