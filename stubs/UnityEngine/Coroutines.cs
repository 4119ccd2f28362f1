// Stand-in for the Unity engine (UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitUntil...,
// CustomYieldInstruction, AsyncOperation): not the engine; what a coroutine may yield, stepped by StandIn/Coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            m_Owner = owner; m_Root = root; m_MethodName = methodName; m_Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_End;
        public float waitTime { get; set; }
        /// <summary>
        /// The end time is fixed here when the object is made, and later changes to waitTime have
        /// no effect. Unity starts the wait at the first keepWaiting check, reads waitTime then,
        /// and resets once the wait ends so the instance can be reused; reusing one here ends at
        /// once.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; m_End = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_End; } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    // An operation that ends over frames: subclasses (scene loads, resource and bundle requests) set it done in Tick,
    // which StandIn.EngineLoop calls once a frame while the operation is pending.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        bool m_AllowSceneActivation = true;
        Action<AsyncOperation> m_Completed;
        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        public bool allowSceneActivation { get { return m_AllowSceneActivation; } set { m_AllowSceneActivation = value; } }
        internal AsyncOperation() { }
        internal void Begin() { StandIn.EngineLoop.AddOperation(this); }
        // returns true once done
        internal virtual bool Tick() { Finish(); return true; }
        internal void Finish()
        {
            if (m_IsDone) return;
            m_IsDone = true; m_Progress = 1f;
            var c = m_Completed; m_Completed = null;
            if (c != null) c(this);
        }
    }
}
