/*
 * Unit conversions and random helpers shared by the sound code.
 */
using UnityEngine;

// Conversions and helpers shared by the Tat toolkit: decibels, semitones, random ranges, time stamps, curves.
public static class TatUtil
    {
    /// <summary>
    /// Values at or below −80 dB are silent; anything higher maps to 10^(dB/20), so −20 dB gives
    /// 0.1.
    /// </summary>
    public static float DecibelToLinear(float db) { return db <= -80f ? 0f : Mathf.Pow(10f, db / 20f); }

    /// <summary>
    /// Levels of 0.0001 or less map to the same −80 dB floor that DecibelToLinear treats as silent.
    /// </summary>
    public static float LinearToDecibel(float linear) { return linear <= 0.0001f ? -80f : 20f * Mathf.Log10(linear); }

    /// <summary>
    /// Twelve semitones double the pitch, so 12 gives 2 and −12 gives 0.5.
    /// </summary>
    public static float St2pitch(float semitones) { return Mathf.Pow(2f, semitones / 12f); }

    /// <summary>
    /// range is the full width around center: center 1 with range 0.2 gives 0.9 to 1.1.
    /// </summary>
    public static float RandomRange(float center, float range) { return Random.Range(center - range * 0.5f, center + range * 0.5f); }

    public static float Timestamp() { return Time.realtimeSinceStartup; }

    public static void CurveReset(AnimationCurve curve)
        {
        curve.keys = new[] { new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f) };
        }
    }
