using UnityEngine;

// Sound object that plays four clips from the ambience rig's speakers (front/rear, left/right).
[System.Serializable]
public class TatAmbience : TatSoundObject
    {
    public AudioClip FL, FR, RL, RR;
    }
