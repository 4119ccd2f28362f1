// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): not the engine; coroutines and Invoke on the stand-in's frames
// (StandIn/EngineLoop.cs) for the program's code. Awake, Start, Update... are called by name (StandIn/Life.cs).
using System;
using System.Collections;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine) { return StartCo(routine, null); }
        Coroutine StartCo(IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                // Unity quotes the game object's name; this stub quotes a null name.
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, name);
            Coroutines.Start(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_Root == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }
        public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
    }
}
