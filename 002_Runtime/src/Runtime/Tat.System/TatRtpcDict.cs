using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collection of RTPC-Keys and RTPC-Values..
/// Each RTPC-Key represents an ingame property that can be manipulated via this static class.
/// 
/// Nowhere in TatManager or the libraries are the RTPC's actually stored. It relies completely on this and therefore the RTPC's can be manipulated by ANY inherited class of type MonoBehaviour.
/// </summary>
public class TatRtpcDict : Dictionary<string, float>
    {
    private static TatRtpcDict _instance;
    private bool hasSetup;

    /// <summary>
    /// hasSetup is never set true, so the most recently constructed dictionary becomes Instance.
    /// </summary>
    public TatRtpcDict()
        {
        EnsureSetup();
        }

    public static TatRtpcDict Instance { get { return _instance; } }
    public static List<TatInstance> Subscribers = new List<TatInstance>();

    private void EnsureSetup()
        {
        if (!hasSetup)
            {
            _instance = this;
            }
        }

    /// <summary>
    /// Missing keys read as 0. This requires an instance to exist, since there is no null check
    /// here.
    /// </summary>
    public static float GetValue(string valueName)
        {
        if (Instance.ContainsKey(valueName))
            {
            return Instance[valueName];
            }
        else
            {
            return 0;
            }
        }

    /// <summary>
    /// Ignored while no instance exists. New names are added; existing ones are overwritten only on
    /// change. Subscribers are not notified here.
    /// </summary>
    public static void SetValue(string valueName, float value)
        {
        if(Instance != null)
        {
        
        if (!Instance.ContainsKey(valueName))
            {
            Instance.Add(valueName, value);
            return;
            }
        else if (Instance[valueName] != value)
            {
            Instance[valueName] = value;
            return;
            }
        }
    }

    /// <summary>
    /// Find isolated instances.
    /// Fade outs of music instances may not find each other, since they share no common TatSoundObject. This function again uses RTPC subscription to search for related instances.
    /// </summary>
    private bool CheckSubscribers(string rtpcName)
        {
        // Prunes subscribers whose instance has no children. Subscribers is static, so this is
        // shared by all dictionaries. The result is always true.
        for (int n = 0; n < Subscribers.Count; n++)
            {
            if (Subscribers[n].instanceChildren.Count > 0)
                {
                continue;
                }
            else
                {
                Subscribers.Remove(Subscribers[n]);
                n--;
                }
            }

        return true;
        }
    }
