// Stand-in only: steps the coroutines of MonoBehaviours on the frames of EngineLoop (what each yielded value waits for
// is decided in Ready) and stops them when their behaviour ends or its object goes inactive.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Keeps running coroutines in one list. Start runs a coroutine to its first yield at once, and
    /// each Run call resumes those whose awaited value is satisfied in that phase, ending any whose
    /// owner is destroyed or inactive. Nested iterators sit on a per-coroutine stack, so a yielded
    /// enumerator runs inside its parent. Invoker keeps Invoke timers, where an entry with a
    /// negative rate fires once and a zero rate fires every frame.
    /// </summary>
    internal static class Coroutines
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Start(Coroutine co) { s_Running.Add(co); Advance(co); }
        internal static void Clear() { s_Running.Clear(); }
        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Running.ToArray())
                if (co.m_Owner == (object)owner && !co.m_Done && which(co)) { co.m_Done = true; s_Running.Remove(co); }
        }

        internal static void Run(Phase phase)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done) continue;
                var o = co.m_Owner;
                if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (Ready(co, phase)) Advance(co);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.m_Wait;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed && Time.frameCount > co.m_WaitFrame;
            if (phase != Phase.Update) return false;
            if (w is WaitForSeconds) return Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is IEnumerator) return Time.frameCount > co.m_WaitFrame && !((IEnumerator)w).MoveNext();
            return Time.frameCount > co.m_WaitFrame;
        }

        static void Advance(Coroutine co)
        {
            co.m_Wait = null;
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!more)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction)) { co.m_Stack.Push((IEnumerator)y); continue; }
                co.m_Wait = y;
                co.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds) co.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
                return;
            }
        }
        static void Finish(Coroutine co) { co.m_Done = true; s_Running.Remove(co); }
    }

    // Invoke / InvokeRepeating of MonoBehaviours, run after Update.
    internal static class Invoker
    {
        class Entry { public MonoBehaviour Owner; public string Name; public float Next, Rate; public bool Dead; }
        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float rate)
        {
            s_Entries.Add(new Entry { Owner = owner, Name = name, Next = Time.time + Math.Max(0f, time), Rate = rate });
        }
        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (var e in s_Entries) if (e.Owner == (object)owner && (name == null || e.Name == name)) e.Dead = true;
            s_Entries.RemoveAll(e => e.Dead);
        }
        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            foreach (var e in s_Entries) if (!e.Dead && e.Owner == (object)owner && (name == null || e.Name == name)) return true;
            return false;
        }
        internal static void Clear() { s_Entries.Clear(); }
        internal static void Tick()
        {
            foreach (var e in s_Entries.ToArray())
            {
                if (e.Dead) continue;
                if (e.Owner.m_Destroyed) { e.Dead = true; continue; }
                if (Time.time < e.Next) continue;
                if (e.Rate > 0f) e.Next += e.Rate; else if (e.Rate == 0f) e.Next = Time.time + Time.deltaTime; else e.Dead = true;
                if (e.Owner.isActiveAndEnabled || e.Rate < 0f)
                    if (!Life.CallByName(e.Owner, e.Name)) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
            }
            s_Entries.RemoveAll(e => e.Dead);
        }
    }
}
