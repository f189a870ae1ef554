// Stand-in for the Unity engine (UnityEngine): Random backed by an own xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State s = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var st = new State();
            uint v = (uint)seed;
            st.s0 = v; st.s1 = v = v * 1812433253u + 1u; st.s2 = v = v * 1812433253u + 1u; st.s3 = v * 1812433253u + 1u;
            if ((st.s0 | st.s1 | st.s2 | st.s3) == 0) st.s3 = 1u;
            return st;
        }

        public static void InitState(int seed) => s = Seeded(seed);

        static uint Next()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = (long)max - min;
            return span > 0 ? (int)(min + Next() % span) : (int)(min - Next() % -span);
        }

        public static Vector2 insideUnitCircle
        {
            get { float a = value * 2f * Mathf.PI, r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }
        public static Vector3 onUnitSphere
        {
            get { float z = Range(-1f, 1f), a = value * 2f * Mathf.PI, r = Mathf.Sqrt(1f - z * z); return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z); }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
    }
}
