// Stand-in for the Unity engine (UnityEngine.Animation, AnimationState, AnimationClip, PlayMode, WrapMode): legacy
// animation that plays its states on the engine's frames for their clips' length (time moves by deltaTime * speed; a
// state stops past its end unless it loops); nothing is animated or drawn. Scenes are not loaded, so a state asked by
// name that no clip holds is made with a blank clip (length 0.5 s) so that the code's timing runs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class AnimationClip : Motion
    {
        internal const float BlankLength = 0.5f;
        float m_Length = BlankLength;

        public AnimationClip() { }
        /// <summary>
        /// length can be set in this stub, and a negative value becomes 0. In Unity it is read-only
        /// and follows the clip's keys.
        /// </summary>
        public float length { get { return m_Length; } set { m_Length = Mathf.Max(0f, value); } }
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// SampleAnimation does nothing in this stub. Unity applies the clip's values at that time
        /// to the object.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
        public bool isLooping { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
    }

    public class Motion : Object { }

    public sealed class AnimationState : TrackedReference
    {
        internal AnimationState(string name, AnimationClip clip) { this.name = name; this.clip = clip; }
        public string name { get; set; }
        public AnimationClip clip { get; private set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public int layer { get; set; }

        // Moves the state on by dt; false when it has run past its end and stops.
        internal bool Advance(float dt, WrapMode ownerWrap)
        {
            time += dt * speed;
            var wrap = wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : ownerWrap;
            if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong || wrap == WrapMode.ClampForever) return true;
            return speed >= 0f ? time < length : time > 0f;
        }
    }

    public class TrackedReference
    {
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] bool m_PlayAutomatically = true;
        [SerializeField] WrapMode m_WrapMode;
        [System.NonSerialized] List<AnimationState> m_States;

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

        List<AnimationState> States
        {
            get
            {
                if (m_States == null)
                {
                    m_States = new List<AnimationState>();
                    if (m_Animations != null) foreach (var c in m_Animations) if (c != null) AddClip(c, c.name);
                    if (m_Animation != null && Find(m_Animation.name) == null) AddClip(m_Animation, m_Animation.name);
                }
                return m_States;
            }
        }

        AnimationState Find(string name) { foreach (var s in States) if (s.name == name) return s; return null; }

        AnimationState StateOf(string name)
        {
            var s = Find(name);
            if (s == null) { var c = new AnimationClip { name = name }; AddClip(c, name); s = Find(name); }
            return s;
        }

        public AnimationState this[string name] { get { return StateOf(name); } }

        public bool isPlaying { get { foreach (var s in States) if (s.enabled) return true; return false; } }

        public bool Play() { return Play(PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return m_Animation != null && Play(m_Animation.name, mode); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            if (!isActiveAndEnabled) return false;
            // StateOf makes a state for any name, so this Play returns true even for a name no
            // clip holds. Unity returns false in that case.
            var s = StateOf(animation);
            foreach (var o in States)
                if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.enabled = false; o.time = 0f; }
            if (!s.enabled && s.speed >= 0f && s.time >= s.length) s.time = 0f;
            s.enabled = true;
            s.weight = 1f;
            return true;
        }
        [System.NonSerialized] readonly List<KeyValuePair<string, PlayMode>> m_Queue = new List<KeyValuePair<string, PlayMode>>();


        public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0f; } m_Queue.Clear(); }
        public void Rewind() { foreach (var s in States) s.time = 0f; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            var old = m_States != null ? Find(newName) : null;
            if (old != null) States.Remove(old);
            (m_States ?? States).Add(new AnimationState(newName, clip));
        }
        public AnimationClip GetClip(string name) { var s = Find(name); return s != null ? s.clip : null; }
        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }

        void Start() { if (m_PlayAutomatically && m_Animation != null && !isPlaying) Play(); }

        void Update()
        {
            float dt = Time.deltaTime;
            bool ended = false;
            foreach (var s in States.ToArray())
            {
                if (!s.enabled) continue;
                if (!s.Advance(dt, m_WrapMode))
                {
                    s.enabled = false;
                    s.time = 0f;
                    ended = true;
                }
            }
            if (ended && !isPlaying && m_Queue.Count > 0)
            {
                var next = m_Queue[0];
                m_Queue.RemoveAt(0);
                var st = StateOf(next.Key);
                st.time = 0f;
                Play(next.Key, next.Value);
            }
        }
    }
}
