using System.Collections.Generic;
using UnityEngine;

// Sound object that groups other sound objects: all at once (random) or one per trigger (trigger), each with a volume curve over the input parameter.
[System.Serializable]
public class TatSoundContainer : TatSoundObject
    {
    public enum EventMode
        {
        random,
        trigger,
        timeline
        }

    public EventMode _playMode = EventMode.trigger;
    public List<Item> containerItems = new List<Item>();

    [System.Serializable]
    public class Item
        {
        public TatSoundObject sound;
        public AnimationCurve volumeCurve = new AnimationCurve { keys = new[] { new Keyframe(0f, 1f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f) } };
        }
    }
