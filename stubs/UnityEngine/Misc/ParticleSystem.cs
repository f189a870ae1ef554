// Stand-in for the Unity engine (UnityEngine): ParticleSystem with the settings the game uses and a small lifetime
// simulation (particles are counted, not drawn), run lazily on Time.time. As with playOnAwake, it plays from creation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            /// <summary>
            /// The Curve and TwoCurves modes carry no curve here and read constantMax, where Unity
            /// evaluates the curve. TwoConstants uses the midpoint, where Unity picks a random
            /// value between the two.
            /// </summary>
            internal float Average { get { return mode == ParticleSystemCurveMode.TwoConstants ? (constantMin + constantMax) / 2f : constantMax; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get { return system.emitEnabled; } set { system.Advance(); system.emitEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return system.rate; } set { system.Advance(); system.rate = value; } }
            public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
        }

        readonly List<float> remaining = new List<float>();
        float synced = Time.time, elapsed, emitAcc;
        bool playing = true, emitting = true, paused, emitEnabled = true;
        MinMaxCurve rate = 10f;

        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public float startDelay { get; set; }
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public int maxParticles { get; set; } = 1000;
        public float playbackSpeed { get; set; } = 1f;
        public bool enableEmission { get { return emitEnabled; } set { Advance(); emitEnabled = value; } }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        // Brings the simulation up to Time.time: ages particles and emits at the current rate inside the emission window.
        void Advance() { float now = Time.time; Step((now - synced) * playbackSpeed); synced = now; }
        void Step(float dt)
        {
            if (dt <= 0f || paused) return;
            for (int i = remaining.Count - 1; i >= 0; i--) if ((remaining[i] -= dt) <= 0f) remaining.RemoveAt(i);
            if (!playing) return;
            float from = elapsed, to = elapsed + dt;
            elapsed = to;
            float start = Math.Max(from, startDelay), end = loop ? to : Math.Min(to, startDelay + duration);
            float r = rate.Average;
            if (emitting && emitEnabled && r > 0f && end > start)
            {
                emitAcc += (end - start) * r;
                for (; emitAcc >= 1f; emitAcc -= 1f)
                {
                    float life = startLifetime - (to - (end - (emitAcc - 1f) / r));
                    if (life > 0f && remaining.Count < maxParticles) remaining.Add(life);
                }
            }
            if (!loop && to >= startDelay + duration) { playing = false; emitting = false; }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            Advance();
            if (!paused && (!playing || !emitting)) { elapsed = 0f; emitAcc = 0f; }
            playing = emitting = true; paused = false;
            if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
        }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            Advance();
            playing = emitting = paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) remaining.Clear();
            if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false, stopBehavior);
        }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            Advance();
            if ((playing && !paused) || remaining.Count > 0) return true;
            if (withChildren) foreach (ParticleSystem c in Children()) if (c.IsAlive(false)) return true;
            return false;
        }
        IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>()) if (c != this) yield return c;
        }
    }
}
