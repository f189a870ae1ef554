using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Contains all target-data relevant for the 'RTPC'-part of Tat.
/// </summary>
[System.Serializable]
public class TatRtpcProp
    {
    [Header("Real Time Control")]
    public bool curveView = false;
    /// <summary>
    /// In TatInstance, each enabled item in turn multiplies the volume or pitch.
    /// </summary>
    public List<TatRtpcItem> rtpcItems = new List<TatRtpcItem>();
    }
