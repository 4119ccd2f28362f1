// Replacement for UniRx (MainThreadDispatcher): written from the program's calls. Hooks the engine stand-in's frame
// loop (StandIn.EngineLoop.OnFrame, OnLateFrame, OnEndOfFrame) to drive the main-thread schedulers and the frame-based
// operators; a hidden object kept across scenes hosts the coroutines that UniRx starts.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher host;
        static bool hooked;

        internal static readonly FrameList UpdateList = new FrameList();
        internal static readonly FrameList LateUpdateList = new FrameList();
        internal static readonly FrameList FixedUpdateList = new FrameList();
        internal static readonly FrameList EndOfFrameList = new FrameList();
        static Subject<bool> onApplicationPause;

        /// <summary>The hidden object that hosts coroutines (made on first use, again after the engine is reset).</summary>
        public static MainThreadDispatcher Instance
        {
            get
            {
                Initialize();
                if (host == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    host = go.AddComponent<MainThreadDispatcher>();
                }
                return host;
            }
        }

        public static void Initialize()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.OnFrame += OnFrame;
            EngineLoop.OnLateFrame += LateUpdateList.Run;
            EngineLoop.OnEndOfFrame += EndOfFrameList.Run;
            EngineLoop.OnReset += OnReset;
        }

        /// <summary>Runs after the components' Update: due scheduler work, then the per-frame actions.
        /// The engine has no hook between fixed steps, so fixed-update actions run here once a frame.</summary>
        static void OnFrame()
        {
            Scheduler.RunFrame();
            FixedUpdateList.Run();
            UpdateList.Run();
        }

        static void OnReset()
        {
            UpdateList.Clear(); LateUpdateList.Clear(); FixedUpdateList.Clear(); EndOfFrameList.Clear();
            Scheduler.Clear();
            host = null;
            onApplicationPause = null;
        }

        void OnApplicationPause(bool pause)
        {
            if (onApplicationPause != null) onApplicationPause.OnNext(pause);
        }

        public static new Coroutine StartCoroutine(IEnumerator routine)
        {
            return ((MonoBehaviour)Instance).StartCoroutine(routine);
        }

        internal static void StopRoutine(Coroutine coroutine)
        {
            if (host != null && coroutine != null) ((MonoBehaviour)host).StopCoroutine(coroutine);
        }

        /// <summary>Steps the routine once a frame (its yielded values are not waited on).</summary>
        public static void StartUpdateMicroCoroutine(IEnumerator routine) { MicroCoroutine(routine, FrameCountType.Update); }

        internal static IDisposable MicroCoroutine(IEnumerator routine, FrameCountType type)
        {
            IDisposable d = null;
            d = List(type).Add(() =>
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception ex) { d.Dispose(); Debug.LogException(ex); return; }
                if (!more) d.Dispose();
            });
            return d;
        }

        internal static FrameList List(FrameCountType type)
        {
            Initialize();
            switch (type)
            {
                case FrameCountType.FixedUpdate: return FixedUpdateList;
                case FrameCountType.EndOfFrame: return EndOfFrameList;
                default: return UpdateList;
            }
        }

        /// <summary>The engine sends OnApplicationPause to live components, the hidden host among them.</summary>
        public static IObservable<bool> OnApplicationPauseAsObservable()
        {
            var h = Instance;
            return onApplicationPause ?? (onApplicationPause = new Subject<bool>());
        }
    }

    /// <summary>Actions run on each tick of one kind; an action added during a run waits for the next one.</summary>
    sealed class FrameList
    {
        sealed class Entry : IDisposable
        {
            public Action Action;
            public void Dispose() { Action = null; }
        }

        readonly List<Entry> entries = new List<Entry>();

        public IDisposable Add(Action action)
        {
            var e = new Entry { Action = action };
            entries.Add(e);
            return e;
        }

        public void Run()
        {
            int n = entries.Count;
            for (int i = 0; i < n; i++)
            {
                var a = entries[i].Action;
                if (a == null) continue;
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            entries.RemoveAll(e => e.Action == null);
        }

        public void Clear() { entries.Clear(); }
    }
}
