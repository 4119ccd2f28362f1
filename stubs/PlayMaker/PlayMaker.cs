// Stand-in for PlayMaker (PlayMakerFSM and HutongGames.PlayMaker): the state graphs lived in the scenes and are not rebuilt.
// An event enters the state that it names (IDLE -> Idle, TAP_ITEM -> TapItem), or the one that the FSM's transitions give
// for it (from any state, or from the active one, where it may lead nowhere); entering a state sets ActiveStateName and sends
// the message On<State> to the FSM's object (or its nearest parent with a handler). The FSM starts in Init (OnInit) and, when no component handles OnInit, goes on to Idle.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class NamedVariable
    {
        public string Name { get; set; }
        public abstract object RawValue { get; set; }
        public override string ToString() => Convert.ToString(RawValue);
    }
    public class FsmInt : NamedVariable { public int Value; public override object RawValue { get { return Value; } set { Value = Convert.ToInt32(value); } } }
    public class FsmFloat : NamedVariable { public float Value; public override object RawValue { get { return Value; } set { Value = Convert.ToSingle(value); } } }
    public class FsmBool : NamedVariable { public bool Value; public override object RawValue { get { return Value; } set { Value = Convert.ToBoolean(value); } } }
    public class FsmString : NamedVariable { public string Value = ""; public override object RawValue { get { return Value; } set { Value = (string)value; } } }
    public class FsmGameObject : NamedVariable { public GameObject Value; public override object RawValue { get { return Value; } set { Value = (GameObject)value; } } }
    public class FsmObject : NamedVariable { public UnityEngine.Object Value; public override object RawValue { get { return Value; } set { Value = (UnityEngine.Object)value; } } }

    public class FsmEvent
    {
        public string Name { get; }
        public FsmEvent(string name) { Name = name; }
        public override string ToString() => Name;
    }

    /// <summary>The FSM's variables by name: a variable not yet there is made when asked for (the scenes declared them).</summary>
    public class FsmVariables
    {
        readonly Dictionary<string, NamedVariable> vars = new Dictionary<string, NamedVariable>();
        T Get<T>(string name) where T : NamedVariable, new()
        {
            if (vars.TryGetValue(name, out var v) && v is T t) return t;
            t = new T { Name = name };
            vars[name] = t;
            return t;
        }
        public FsmGameObject FindFsmGameObject(string name) => Get<FsmGameObject>(name);
    }

    public class Fsm
    {
        public const string InitState = "Init", IdleState = "Idle";
        public string ActiveStateName { get; private set; } = "";
        public string LastTransitionEvent { get; private set; }
        public FsmVariables Variables { get; } = new FsmVariables();
        public MonoBehaviour Owner { get; internal set; }
        public GameObject GameObject => Owner != null ? Owner.gameObject : null;
        public bool Started { get; private set; }

        /// <summary>Enters Init; goes on to Idle when no component of the object handles OnInit.</summary>
        public void Start()
        {
            if (Started) return;
            Started = true;
            if (!EnterState(InitState)) EnterState(IdleState);
        }

        /// <summary>Enters the state that the event names.</summary>
        public void Event(string fsmEventName)
        {
            if (string.IsNullOrEmpty(fsmEventName)) return;
            Started = true;
            LastTransitionEvent = fsmEventName;
            var owner = Owner as PlayMakerFSM;
            string state = owner != null ? owner.StateOf(fsmEventName) : StateNameOf(fsmEventName);
            if (state.Length > 0) EnterState(state);
        }

        /// <summary>IDLE -> Idle, TAP_ITEM -> TapItem, GoNext -> GoNext.</summary>
        public static string StateNameOf(string eventName)
        {
            var sb = new StringBuilder();
            foreach (var part in eventName.Split(new[] { '_', ' ', '-' }, StringSplitOptions.RemoveEmptyEntries))
            {
                bool allUpper = part.ToUpperInvariant() == part;
                sb.Append(char.ToUpperInvariant(part[0]));
                sb.Append(allUpper ? part.Substring(1).ToLowerInvariant() : part.Substring(1));
            }
            return sb.Length > 0 ? sb.ToString() : eventName;
        }

        /// <summary>Sets the state and sends On&lt;State&gt; to the components of the FSM's object, or, when none there has that
        /// handler, of the nearest parent object that has (a scene's FSM object may sit under the object whose script it
        /// drives). A handler that returns IEnumerator runs as a coroutine, as Unity's messages do. Tells whether one was found.</summary>
        public bool EnterState(string stateName)
        {
            ActiveStateName = stateName;
            string message = "On" + stateName;
            for (var t = GameObject != null ? GameObject.transform : null; t != null; t = t.parent)
            {
                bool handled = false;
                var go = t.gameObject;
                foreach (var c in UnityEngine.StandIn.EngineLoop.LiveComponents())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null || mb.gameObject != go) continue;
                    var m = FindHandler(mb.GetType(), message);
                    if (m == null) continue;
                    handled = true;
                    try
                    {
                        if (m.Invoke(mb, null) is System.Collections.IEnumerator co) mb.StartCoroutine(co);
                    }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
                if (handled) return true;
            }
            return false;
        }

        static MethodInfo FindHandler(Type type, string method)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    readonly HutongGames.PlayMaker.Fsm fsm = new HutongGames.PlayMaker.Fsm();
    /// <summary>The graph's transitions where an event leads to a state other than the one it names: "EVENT=State;..." (a scene-held value),
    /// or "From/EVENT=State" where the event leads elsewhere from the state From ("From/EVENT=": the state has no transition
    /// for the event, which PlayMaker then drops).</summary>
    public string transitions = "";

    /// <summary>The state that the event leads to from the active state.</summary>
    public string StateOf(string eventName)
    {
        string from = fsm.ActiveStateName + "/" + eventName, any = null;
        foreach (var t in transitions.Split(';'))
        {
            int eq = t.IndexOf('=');
            if (eq <= 0) continue;
            string key = t.Substring(0, eq).Trim();
            if (key == from) return t.Substring(eq + 1).Trim();
            if (key == eventName && any == null) any = t.Substring(eq + 1).Trim();
        }
        return any ?? HutongGames.PlayMaker.Fsm.StateNameOf(eventName);
    }

    public HutongGames.PlayMaker.Fsm Fsm { get { fsm.Owner = this; return fsm; } }
    public string ActiveStateName => fsm.ActiveStateName;
    public HutongGames.PlayMaker.FsmVariables FsmVariables => fsm.Variables;

    void Awake() { fsm.Owner = this; }
    void Start() { Fsm.Start(); }

    public void SendEvent(string eventName) => Fsm.Event(eventName);
    public override string ToString() => name + " (PlayMakerFSM " + fsm.ActiveStateName + ")";
}
