// Stand-in for the Unity engine (UnityEngine.ParticleSystem and its modules): holds its settings and plays on the
// engine's frames for its duration (looping until stopped), staying alive one start lifetime after emission ends;
// no particles are simulated or drawn (particleCount is 0 and GetParticles gives none).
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
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public float Evaluate(float time) { return constantMax; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; colorMin = color; colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Burst
        {
            public Burst(float time, short count) : this() { this.time = time; minCount = count; maxCount = count; cycleCount = 1; }
            public Burst(float time, short minCount, short maxCount) : this() { this.time = time; this.minCount = minCount; this.maxCount = maxCount; cycleCount = 1; }
            public Burst(float time, short minCount, short maxCount, int cycleCount, float repeatInterval) : this() { this.time = time; this.minCount = minCount; this.maxCount = maxCount; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval; }
            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float angularVelocity { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public Color32 color { get { return startColor; } set { startColor = value; } }
            public float size { get { return startSize; } set { startSize = value; } }
            public float remainingLifetime { get; set; }
            public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
            public float startLifetime { get; set; }
        }

        // The modules are views on the system, as in Unity: setting through them sets the system.
        public struct MainModule
        {
            readonly ParticleSystem m_S;
            internal MainModule(ParticleSystem s) { m_S = s; }
            public float duration { get { return m_S.m_Duration; } set { m_S.m_Duration = value; } }
            public bool loop { get { return m_S.loop; } set { m_S.loop = value; } }
            public bool playOnAwake { get { return m_S.playOnAwake; } set { m_S.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m_S.m_StartLifetime; } set { m_S.m_StartLifetime = value; } }
            public MinMaxCurve startDelay { get { return m_S.m_StartDelay; } set { m_S.m_StartDelay = value; } }
            public MinMaxCurve startSpeed { get { return m_S.m_StartSpeed; } set { m_S.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_S.m_StartSize; } set { m_S.m_StartSize = value; } }
            public MinMaxCurve gravityModifier { get { return m_S.gravityModifier; } set { m_S.gravityModifier = value.constant; } }
            public MinMaxGradient startColor { get { return m_S.startColor; } set { m_S.startColor = value.color; } }
            public int maxParticles { get { return m_S.maxParticles; } set { m_S.maxParticles = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_S.simulationSpace; } set { m_S.simulationSpace = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_S;
            internal EmissionModule(ParticleSystem s) { m_S = s; }
            public bool enabled { get { return m_S.m_EmissionEnabled; } set { m_S.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_S.emissionRate; } set { m_S.emissionRate = value.constant; } }
            public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
            public void SetBursts(Burst[] bursts) { m_S.m_Bursts = (Burst[])(bursts ?? new Burst[0]).Clone(); }
            public void SetBursts(Burst[] bursts, int size) { m_S.m_Bursts = new Burst[size]; Array.Copy(bursts, m_S.m_Bursts, size); }
        }

        float m_Duration = 5f;
        MinMaxCurve m_StartLifetime = 5f, m_StartDelay = 0f, m_StartSpeed = 5f, m_StartSize = 1f;
        bool m_EmissionEnabled = true;
        Burst[] m_Bursts = new Burst[0];
        [NonSerialized] bool m_Playing, m_Emitting;
        [NonSerialized] float m_EmitEnd = float.NegativeInfinity;
        [NonSerialized] bool m_Started;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public float duration { get { return m_Duration; } }
        [SerializeField] bool looping = true; // a prefab holds it (main.loop)
        public bool loop { get { return looping; } set { looping = value; } }
        public bool playOnAwake { get; set; } = true;
        public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        public float startDelay { get { return m_StartDelay.constant; } set { m_StartDelay = value; } }
        public float startSpeed { get { return m_StartSpeed.constant; } set { m_StartSpeed = value; } }
        public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        public Color startColor { get; set; } = Color.white;
        public float startRotation { get; set; }
        public float gravityModifier { get; set; }
        public int maxParticles { get; set; } = 1000;
        public float emissionRate { get; set; } = 10f;
        public float playbackSpeed { get; set; } = 1f;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public float time { get; set; }
        public int particleCount { get { return 0; } }
        public bool isPlaying { get { return m_Playing; } }
        public bool isStopped { get { return !m_Playing && !IsAlive(false); } }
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
                if (p.m_Playing) p.m_EmitEnd = stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear ? float.NegativeInfinity : Time.time;
                p.m_Playing = false; p.m_Emitting = false; p.isPaused = false; p.time = 0f;
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in With(withChildren)) if (p.m_Playing) { p.m_Playing = false; p.isPaused = true; } }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var p in With(withChildren)) p.m_EmitEnd = p.m_Emitting ? p.m_EmitEnd : float.NegativeInfinity; }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (var p in With(withChildren))
                if (p.m_Playing || p.isPaused || Time.time < p.m_EmitEnd + p.startLifetime) return true;
            return false;
        }
        public int GetParticles(Particle[] particles) { return 0; }
        public int GetParticles(Particle[] particles, int size) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
        public void SetParticles(Particle[] particles) { }

        void Start() { if (!m_Started) { m_Started = true; if (playOnAwake && !m_Playing) PlaySelf(); } }

        void Update()
        {
            if (!m_Playing) return;
            time += Time.deltaTime * playbackSpeed;
            if (time < m_Duration) return;
            if (loop) { time = m_Duration > 0f ? time % m_Duration : 0f; return; }
            time = m_Duration;
            m_Playing = false; m_Emitting = false;
            m_EmitEnd = Time.time;
        }
    }
}
