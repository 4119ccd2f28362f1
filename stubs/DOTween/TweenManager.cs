// Replacement for DOTween (its update loop): every playing tween moves once a frame, on the engine's OnFrame hook,
// by Time.deltaTime (Time.unscaledDeltaTime after SetUpdate(true)). Tweens whose target object was destroyed are dropped;
// a tween whose setter or callback throws is killed with a warning (DOTween's safe mode).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening
{
    static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.OnFrame += Update;
            EngineLoop.OnReset += () => tweens.Clear();
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        internal static List<Tween> Active()
        {
            tweens.RemoveAll(t => !t.active || t.isSequenced);
            return new List<Tween>(tweens);
        }

        static bool TargetGone(Tween t)
        {
            var o = t.target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        static void Update()
        {
            foreach (var t in Active())
            {
                if (!t.active || !t.isPlaying) continue;
                if (TargetGone(t)) { t.Kill(); continue; }
                float dt = (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale * DOTween.timeScale;
                try { t.Update(dt); }
                catch (Exception e)
                {
                    // Safe mode: the failing tween is killed and the frame goes on.
                    Debug.LogWarning("DOTween: a tween failed and was killed: " + e);
                    t.Kill();
                }
            }
        }
    }
}
