using UnityEngine;

// Asset grouping the sound objects of one area (UI, music, collisions) for the TatManager.
[System.Serializable]
public class TatSoundbank : ScriptableObject
    {
    }
