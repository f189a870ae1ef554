using UnityEngine;

/// <summary>
/// Basis-data-structure for a single RTPC item that is located on a target.
/// It gets evaluated at the channel that the target has been assigned to.
/// </summary>
[System.Serializable]
public class TatRtpcItem : ISerializationCallbackReceiver
    {
    [Header("Instance Control")]
    public bool rtpcEnable = true;
    public bool onTriggerOnly = true;
    public string description = string.Empty;

    public bool containerControl = false;
    [SerializeField]
    private string _rtpcName = string.Empty;
    public string rtpcName { get { return _rtpcName; } set { rtpcHash = Animator.StringToHash(value); _rtpcName = value; } }
    public int rtpcHash { get; private set; }
    public TatManager.gameParameters inputParameter = TatManager.gameParameters.instanceParameter01;
    public TatManager.RtpcTargets parametertTarget;

    public TatRtpcItem()
        {
        curve = new AnimationCurve();
        TatUtil.CurveReset(curve);
        }

    public AnimationCurve curve;

    public void OnBeforeSerialize()
        {
        }

    public void OnAfterDeserialize()
        {
        rtpcHash = Animator.StringToHash(_rtpcName);
        }
    }
