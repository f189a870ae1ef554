/*
 * Calls project() every frame so the quad follows its land patch.
 */
using UnityEngine;

public class TerrainProjectedQuad : TerrainQuad
{
    void Update()
    {
        project();
    }
}
