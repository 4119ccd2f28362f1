// Stand-in only (no such class in Unity): runs the engine's frames for the player and tests; the program's code never
// calls it. A frame advances Time by Step, then: posted callbacks (web requests) -> pending scene load -> async operations
// -> FixedUpdate steps -> Start -> Update -> OnFrame -> Invoke -> coroutines -> LateUpdate -> OnLateFrame -> destroys
// -> WaitForEndOfFrame coroutines -> OnEndOfFrame -> destroys.
// Hooks for other stand-ins: OnFrame / OnLateFrame / OnEndOfFrame / OnReset events, Post (any thread), IsFrameThread,
// LiveGameObjects / LiveComponents (every live object in scenes, in creation order).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class EngineLoop
    {
        /// <summary>
        /// Game time added per frame, fixed whatever real time passed; Unity's deltaTime follows
        /// the real length of each frame.
        /// </summary>
        public static float Step = 1f / 30f;
        public static event Action OnFrame;
        public static event Action OnLateFrame;
        public static event Action OnEndOfFrame;
        public static event Action OnReset;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static int s_FrameThread = Thread.CurrentThread.ManagedThreadId;

        public static bool InFrame { get; private set; }
        public static bool IsFrameThread { get { return Thread.CurrentThread.ManagedThreadId == s_FrameThread; } }

        // ---- registry ----
        internal static void Register(GameObject g) { s_GameObjects.Add(g); }
        internal static void Register(Component c) { s_Components.Add(c); }
        internal static void Unregister(GameObject g) { Life.RemoveRef(s_GameObjects, g); foreach (var c in g.m_Components) Life.RemoveRef(s_Components, c); }
        internal static void Unregister(Component c) { Life.RemoveRef(s_Components, c); }
        public static GameObject[] LiveGameObjects() { return s_GameObjects.Where(g => !g.m_Destroyed).ToArray(); }
        public static Component[] LiveComponents() { return s_Components.Where(c => !c.m_Destroyed).ToArray(); }

        internal static void QueueDestroy(Object o, float delay)
        {
            if (o.m_DestroyQueued && delay <= 0f) return;
            if (delay <= 0f) o.m_DestroyQueued = true;
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
        }
        internal static void AddOperation(AsyncOperation op) { s_Operations.Add(op); }

        // Runs an action on the frame thread during the next frame (from any thread).
        public static void Post(Action a) { s_Posted.Enqueue(a); s_PostedSignal.Set(); }
        static readonly AutoResetEvent s_PostedSignal = new AutoResetEvent(false);
        static int s_Outside;
        // Work running outside the frames (web requests) counts itself here; while some runs and nothing is posted yet,
        // a frame first waits up to OutsideWaitMs of real time for it, so that replies land on the next frames.
        public static int OutsideWaitMs = 50;
        public static void BeginOutside() { Interlocked.Increment(ref s_Outside); }
        public static void EndOutside() { Interlocked.Decrement(ref s_Outside); s_PostedSignal.Set(); }

        // ---- frames ----
        public static void Frame()
        {
            s_FrameThread = Thread.CurrentThread.ManagedThreadId;
            InFrame = true;
            try
            {
                Time.Advance(Step);
                Input.BeginFrame();
                if (Volatile.Read(ref s_Outside) > 0 && s_Posted.IsEmpty) s_PostedSignal.WaitOne(OutsideWaitMs);
                Action a;
                int n = s_Posted.Count;
                while (n-- > 0 && s_Posted.TryDequeue(out a)) Guard(a);
                SceneManager.ProcessPending();
                foreach (var op in s_Operations.ToArray())
                {
                    bool done;
                    try { done = op.Tick(); } catch (Exception e) { Debug.LogException(e); done = true; }
                    if (done) s_Operations.Remove(op);
                }
                // Runs every fixed step that is due, with no cap such as Unity's
                // Time.maximumDeltaTime; a fixedDeltaTime of zero or less runs none.
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedDeltaTime > 0f)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.fixedUnscaledTime += Time.fixedDeltaTime;
                    Time.inFixedTimeStep = true;
                    Life.RunPhase(Life.Phase.FixedUpdate);
                    Coroutines.Run(Coroutines.Phase.Fixed);
                    Time.inFixedTimeStep = false;
                }
                Life.RunPhase(Life.Phase.Start);
                Life.RunPhase(Life.Phase.Update);
                Raise(OnFrame);
                Invoker.Tick();
                Coroutines.Run(Coroutines.Phase.Update);
                Life.RunPhase(Life.Phase.LateUpdate);
                Raise(OnLateFrame);
                ProcessDestroys();
                Coroutines.Run(Coroutines.Phase.EndOfFrame);
                Raise(OnEndOfFrame);
                ProcessDestroys();
            }
            finally { InFrame = false; }
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
        static void Raise(Action h)
        {
            if (h == null) return;
            foreach (Action d in h.GetInvocationList()) Guard(d);
        }

        internal static void ProcessDestroys()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = s_DestroyQueue.Where(p => p.Value <= Time.time).ToList();
            s_DestroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) Life.DestroyNow(p.Key);
        }
        internal static void SendApplicationQuit()
        {
            foreach (var c in LiveComponents()) Life.CallByName(c, "OnApplicationQuit");
        }

        // For tests: ends every object silently and returns the clock, scenes, input and settings to a fresh start.
        // Scene registrations and event subscribers are kept; OnReset tells other stand-ins to clear their state.
        public static void Reset()
        {
            foreach (var g in s_GameObjects.ToArray()) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            s_GameObjects.Clear(); s_Components.Clear(); s_DestroyQueue.Clear(); s_Operations.Clear();
            Action a; while (s_Posted.TryDequeue(out a)) { }
            ScriptableObject.s_Live.Clear();
            Coroutines.Clear(); Invoker.Clear();
            Time.Reset(); Input.Reset();
            SceneManager.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Raise(OnReset);
        }
    }
}
