// Stand-in for the Unity engine (UnityEngine.ParticleSystem and its modules): holds its settings and plays on the
// engine's frames for its duration (looping until stopped), staying alive one start lifetime after emission ends.
// While it emits, particles are made at its rate and bursts (at the emitter, with the start size and lifetime) and live
// for their lifetime; they do not move by themselves, the code reads and sets them (GetParticles, SetParticles); nothing
// is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constant { get { return constantMax; } set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Burst
        {
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; this.minCount = minCount; this.maxCount = maxCount; cycleCount = 1; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
            public int cycleCount { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
            public float startLifetime { get; set; }
        }

        // The modules are views on the system, as in Unity: setting through them sets the system.
        public struct MainModule
        {
            readonly ParticleSystem m_S;
            /// <summary>
            /// MainModule holds no settings in this stub, and the system exposes no main property.
            /// In Unity the main module carries duration, loop and the start values.
            /// </summary>
            internal MainModule(ParticleSystem s) { m_S = s; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_S;
            internal EmissionModule(ParticleSystem s) { m_S = s; }
            public MinMaxCurve rateOverTime { get { return m_S.emissionRate; } set { m_S.emissionRate = value.constant; } }
            public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
            public void SetBursts(Burst[] bursts) { m_S.m_Bursts = (Burst[])(bursts ?? new Burst[0]).Clone(); }
        }

        float m_Duration = 5f;
        MinMaxCurve m_StartLifetime = 5f, m_StartDelay = 0f, m_StartSpeed = 5f, m_StartSize = 1f;
        bool m_EmissionEnabled = true;
        Burst[] m_Bursts = new Burst[0];
        [NonSerialized] bool m_Playing, m_Emitting;
        [NonSerialized] float m_EmitEnd = float.NegativeInfinity;
        [NonSerialized] bool m_Started;
        [NonSerialized] readonly List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] float m_EmitDue;
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public float duration { get { return m_Duration; } }
        [SerializeField] bool looping = true; // a prefab holds it (main.loop)
        public bool loop { get { return looping; } set { looping = value; } }
        public bool playOnAwake { get; set; } = true;
        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public float startDelay { get { return m_StartDelay.constant; } set { m_StartDelay = value; } }
        public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        public Color startColor { get; set; } = Color.white;
        public int maxParticles { get; set; } = 1000;
        public float emissionRate { get; set; } = 10f;
        public float playbackSpeed { get; set; } = 1f;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public float time { get; set; }
        public int particleCount { get { return m_Particles.Count; } }
        public bool isPlaying { get { return m_Playing; } }
        public bool isPaused { get; private set; }

        IEnumerable<ParticleSystem> With(bool withChildren)
        {
            if (!withChildren) { yield return this; yield break; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) yield return p;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (var p in With(withChildren)) p.PlaySelf(); }
        void PlaySelf()
        {
            if (!isPaused) time = -startDelay;
            isPaused = false;
            m_Playing = true; m_Emitting = true; m_EmitEnd = float.PositiveInfinity;
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in With(withChildren))
            {
                // StopEmittingAndClear only makes IsAlive false at once, and particles already
                // made stay in the list. Unity removes them.
                if (p.m_Playing) p.m_EmitEnd = stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear ? float.NegativeInfinity : Time.time;
                p.m_Playing = false; p.m_Emitting = false; p.isPaused = false; p.time = 0f;
            }
        }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (var p in With(withChildren))
                if (p.m_Playing || p.isPaused || Time.time < p.m_EmitEnd + p.startLifetime) return true;
            return false;
        }
        public int GetParticles(Particle[] particles) { return GetParticles(particles, particles.Length); }
        public int GetParticles(Particle[] particles, int size)
        {
            int n = Math.Min(Math.Min(size, particles.Length), m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) if (particles[i].remainingLifetime > 0f) m_Particles.Add(particles[i]);
        }

        void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < maxParticles; i++)
                m_Particles.Add(new Particle { position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero,
                    startSize = startSize, startColor = startColor, startLifetime = startLifetime, remainingLifetime = startLifetime });
        }

        void Start() { if (!m_Started) { m_Started = true; if (playOnAwake && !m_Playing) PlaySelf(); } }

        void Update()
        {
            float dt = Time.deltaTime * playbackSpeed;
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
            if (!m_Playing) return;
            float before = time;
            time += dt;
            if (m_Emitting && m_EmissionEnabled && time >= 0f)
            {
                m_EmitDue += emissionRate * dt;
                int due = (int)m_EmitDue;
                m_EmitDue -= due;
                // Each burst adds exactly minCount each time playback passes its time, ignoring
                // maxCount and cycleCount. Unity picks a count between minCount and maxCount and
                // repeats the burst cycleCount times.
                foreach (var b in m_Bursts) if (b.time >= before && b.time < time) due += b.minCount;
                Emit(due);
            }
            if (time < m_Duration) return;
            if (loop) { time = m_Duration > 0f ? time % m_Duration : 0f; return; }
            time = m_Duration;
            m_Playing = false; m_Emitting = false;
            m_EmitEnd = Time.time;
        }
    }
}
