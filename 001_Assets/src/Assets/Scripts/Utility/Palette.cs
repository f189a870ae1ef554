/*
 * Asset holding a color list; returns a uniformly random entry from Unity's generator or a given
 * System.Random.
 */
using UnityEngine;

public class Palette : ScriptableObject {
    public Color[] colors;

    public Color getRandomColor(){
        return colors[Random.Range(0, colors.Length)];
    }

    public Color getRandomColor(System.Random randomGenerator){
        return colors[randomGenerator.Next(0, colors.Length)];
    }
}
