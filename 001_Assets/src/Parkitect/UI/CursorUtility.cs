/*
 * Returns the smaller of the given dpi and the screen's scale against 700×500. A 1400×900 screen
 * gives min(2, 1.8) = 1.8, so scaleDPI(2) returns 1.8.
 */
using UnityEngine;

class DPIHelper
{
    public static float scaleDPI(float dpi)
    {
        Vector2 current = new Vector2(Screen.width, Screen.height);
        Vector2 target = new Vector2(700f, 500f);

        float resFactor = Mathf.Min(current.x / target.x, current.y / target.y);

        return Mathf.Min(dpi, resFactor);
    }
}
