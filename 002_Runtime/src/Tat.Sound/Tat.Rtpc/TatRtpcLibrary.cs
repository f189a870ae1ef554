/*
 * ScriptableObject asset that lists the global game parameters, each with a name, a hash, a
 * default value, a seek speed and a range.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object that is used to setup gameParameters within the Editor.
/// They are simple, key-value pairs.
/// </summary>
[System.Serializable]
[CreateAssetMenu(fileName = "TatRtpcLibrary", menuName = "Tat/TatRtpcLibrary", order = 3)]
public class TatRtpcLibrary : ScriptableObject
    {
    /// <summary>
    /// Unity does not serialize Dictionary fields, so this map is not saved with the asset and
    /// starts empty on each load.
    /// </summary>
    public Dictionary<string, int> hashes = new Dictionary<string, int>();

    public List<TatGlobalParameter> rtpcs = new List<TatGlobalParameter>();

    public void SetRtpc(string parameter, float value)
        {
        }
    }

[System.Serializable]
public class TatGlobalParameter
    {
    [SerializeField]
    public string parameterName;

    public int parameterHash;

    /// <summary>
    /// Range attributes constrain only inspector editing of the default and seek speed.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    public float defaultValue = 0.0f;

    [Range(0.0f, 30.0f)]
    [SerializeField]
    public float seekspeed = 0.0f;

    [SerializeField]
    public Vector2 range = new Vector2(0.0f, 1.0f);
    }
