/*
 * Asset holding a single Unity Gradient for other code to use.
 */
using UnityEngine;

public class PaletteGradient : ScriptableObject {
    public Gradient gradient;
}
