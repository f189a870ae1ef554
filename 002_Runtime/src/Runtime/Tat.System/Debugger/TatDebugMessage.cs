/*
 * Value struct pairing a debug message's text and timestamp with the sound object and GameObject
 * it refers to; the constructor starts from a default value, then sets all four fields.
 */
using UnityEngine;

/// <summary>
/// Basis-data-structure for debugger messages logged by the TatChildHandler.
/// </summary>
public struct TatDebugMessage
    {
    public string message;
    public float timeStamp;
    public TatSoundObject soundObject;
    public GameObject gameObject;

    public TatDebugMessage(string text, float timestamp, TatSoundObject soundObjectReference, GameObject gameObjectReference)
        {
        this = new TatDebugMessage();

        this.message = text;
        this.timeStamp = timestamp;
        this.soundObject = soundObjectReference;
        this.gameObject = gameObjectReference;
        }
    }
