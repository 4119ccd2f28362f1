// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, AnimatorClipInfo, RuntimeAnimatorController):
// holds its parameters and the state last played; the state's time runs on the engine's frames (normalizedTime grows by
// deltaTime * speed / length, the length being the clip of that name in the controller, else 1 s). There is no state
// graph: triggers and parameters are only held. Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_Full;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;
        public AnimationClip clip { get { return m_Clip; } }
    }

    public sealed class Animator : Behaviour
    {
        // run-time state: a copy starts afresh, as in Unity
        [System.NonSerialized] Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [System.NonSerialized] Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [System.NonSerialized] Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [System.NonSerialized] string m_State = "";
        [System.NonSerialized] float m_StateTime;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            // a stable hash of the name (Unity uses a CRC32 of it)
            unchecked
            {
                uint crc = 0xffffffff;
                foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
                return (int)~crc;
            }
        }
        public void SetInteger(string name, int value) { m_Ints[StringToHash(name)] = value; }
        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetTrigger(string name) { SetBool(name, true); }

        AnimationClip ClipOf(string state)
        {
            if (runtimeAnimatorController != null)
                foreach (var c in runtimeAnimatorController.animationClips) if (c != null && c.name == state) return c;
            return null;
        }
        float StateLength { get { var c = ClipOf(m_State); return c != null && c.length > 0f ? c.length : 1f; } }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        /// <summary>
        /// layer is ignored here, and the one held state stands for every layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            string name = stateName ?? "";
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            bool same = name == m_State;
            m_State = name;
            if (!float.IsNegativeInfinity(normalizedTime)) m_StateTime = normalizedTime * StateLength;
            else if (!same) m_StateTime = 0f;
        }

        /// <summary>
        /// layerIndex is ignored: every layer reports the single held state under Base Layer. Unity
        /// reads the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = StateLength;
            return new AnimatorStateInfo
            {
                m_Name = StringToHash(m_State), m_Path = StringToHash("Base Layer." + m_State), m_Full = StringToHash("Base Layer." + m_State),
                m_NormalizedTime = len > 0f ? m_StateTime / len : 0f, m_Length = len, m_Speed = 1f,
                m_Loop = ClipOf(m_State) != null && ClipOf(m_State).isLooping
            };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var c = ClipOf(m_State);
            if (c == null && runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0 && m_State == "")
                c = runtimeAnimatorController.animationClips[0];
            // With no matching clip, this stub returns a blank 1 s clip named after the state, so
            // the array is never empty. Unity gives only the clips that are playing, which may be
            // none.
            if (c == null) c = new AnimationClip { name = m_State, length = 1f };
            return new[] { new AnimatorClipInfo { m_Clip = c, m_Weight = 1f } };
        }


        void Update() { m_StateTime += Time.deltaTime * speed; }
    }
}
