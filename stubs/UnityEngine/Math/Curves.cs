// Stand-in for the Unity engine (UnityEngine): AnimationCurve (Hermite keyframes) and Gradient with real evaluation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
        }

        public float Evaluate(float t)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            // Times outside the keys always give the first or last key's value. Unity does this
            // only under its default wrap mode, and this stub has no wrap modes.
            if (t <= m_Keys[0].time) return m_Keys[0].value;
            if (t >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < t) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (t - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_Color = (GradientColorKey[])colorKeys.Clone(); Array.Sort(m_Color, (a, b) => a.time.CompareTo(b.time));
            m_Alpha = (GradientAlphaKey[])alphaKeys.Clone(); Array.Sort(m_Alpha, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float t)
        {
            Color c = Color.white;
            float f;
            if (m_Color.Length > 0)
            {
                int i = Find(t, m_Color.Length, k => m_Color[k].time, out f);
                c = Color.LerpUnclamped(m_Color[Math.Max(i - 1, 0)].color, m_Color[i].color, f);
            }
            c.a = 1f;
            if (m_Alpha.Length > 0)
            {
                int i = Find(t, m_Alpha.Length, k => m_Alpha[k].time, out f);
                c.a = Mathf.LerpUnclamped(m_Alpha[Math.Max(i - 1, 0)].alpha, m_Alpha[i].alpha, f);
            }
            return c;
        }

        // index of the first key at or after t (clamped to the ends) and the blend factor from the key before it
        int Find(float t, int n, Func<int, float> time, out float f)
        {
            int i = 0;
            while (i < n - 1 && time(i) < t) i++;
            float dt = i > 0 ? time(i) - time(i - 1) : 0f;
            f = i == 0 || t >= time(i) || mode == GradientMode.Fixed || dt <= 0f ? 1f : (t - time(i - 1)) / dt;
            return i;
        }
    }
}
