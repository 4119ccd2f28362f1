// Stand-in for the Unity engine (UnityEngine.Events: UnityAction, UnityEvent and UnityEvent<T0..T3>):
// keeps the listeners added at run time and calls them in order on Invoke. Persistent (scene-set) listeners do not exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate d) { if (d != null) calls.Add(d); }
        /// <summary>
        /// Removes only the first match of a listener added twice; Unity removes every matching
        /// runtime call.
        /// </summary>
        protected void RemoveCall(Delegate d) { calls.Remove(d); }
        public void RemoveAllListeners() { calls.Clear(); }

        // A copy taken before calling, so that a listener may add or remove listeners.
        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (var d in calls.ToArray()) call(d);
        }
        public override string ToString() { return base.ToString() + " " + GetType().FullName; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(d => ((UnityAction<T0>)d)(arg0)); }
    }
}
