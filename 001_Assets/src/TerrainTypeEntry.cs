/*
 * UI entry pairing a terrain type's preview image and toggle with that type's index.
 */
using UnityEngine;
using UnityEngine.UI;

public class TerrainTypeEntry : MonoBehaviour
{
    public RawImage image;
    public Toggle toggle;

    public int terrainType
    {
        get; set;
    }
}
