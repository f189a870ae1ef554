using System.Collections.Generic;
using UnityEngine;

// Runtime state of a sound object: its live instances and children, playlist position and the voice of the current trigger.
public class TatState
    {
    public List<TatInstance> _instances = new List<TatInstance>();
    public List<TatSoundObject> _blendObjects = new List<TatSoundObject>();
    public List<TatChildController> _blendChildren = new List<TatChildController>();
    public float _playBackVolume = 1f;
    public int _currentIndex = -1;
    public int _lastPlayed = -1;
    public AudioClip _nextSound;
    public TatChildController _childController;
    public AudioSource _audioSrc;

    public void Reset()
        {
        _blendObjects.Clear();
        _playBackVolume = 1f;
        _nextSound = null;
        _childController = null;
        _audioSrc = null;
        }
    }
