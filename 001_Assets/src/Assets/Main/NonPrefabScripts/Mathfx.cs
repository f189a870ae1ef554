using UnityEngine;

// Easing curves: each maps t (0..1) from start to end with a different speed profile.
public static class Mathfx
{
    // slow start, slow end
    public static float Hermite(float start, float end, float t)
    {
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(start, end, t * t * (3f - 2f * t));
    }

    // fast start, slow end
    public static float Sinerp(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f));
    }

    public static Vector2 Sinerp(Vector2 start, Vector2 end, float t)
    {
        return Vector2.Lerp(start, end, Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f));
    }

    // slow start, fast end
    public static float Coserp(float start, float end, float t)
    {
        return Mathf.Lerp(start, end, 1f - Mathf.Cos(Mathf.Clamp01(t) * Mathf.PI * 0.5f));
    }

    // overshoots the end and bounces back to it
    public static float Berp(float start, float end, float t)
    {
        return start + (end - start) * bounce(t);
    }

    public static Vector3 Berp(Vector3 start, Vector3 end, float t)
    {
        return start + (end - start) * bounce(t);
    }

    public static float QuinticIn(float start, float end, float t)
    {
        t = Mathf.Clamp01(t);
        return Mathf.Lerp(start, end, t * t * t * t * t);
    }

    public static float QuinticOut(float start, float end, float t)
    {
        float r = 1f - Mathf.Clamp01(t);
        return Mathf.Lerp(start, end, 1f - r * r * r * r * r);
    }

    // 0 at t = 0, 1 at t = 1, swinging around 1 with a fading amplitude in between
    private static float bounce(float t)
    {
        t = Mathf.Clamp01(t);
        return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
    }
}
