using System.Collections.Generic;
using UnityEngine;

// Sound object that plays one of its clips per trigger (in order, at random or by weight).
[System.Serializable]
public class TatSound : TatSoundObject
    {
    public List<Item> Items = new List<Item>();

    [System.Serializable]
    public class Item
        {
        public AudioClip clip;
        public int weight = 1;
        }
    }
