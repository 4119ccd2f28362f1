// Replacement for DOTween (DG.Tweening.DOTween, DOVirtual, IDOTweenInit): written from the program's calls.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        public static bool useSafeMode = true;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static float timeScale = 1f;
        public static bool defaultAutoKill = true;
        public static bool defaultRecyclable;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod;

        sealed class Init_ : IDOTweenInit
        {
            /// <summary>
            /// Both capacities are ignored here, whereas DOTween uses them to size its pools of
            /// tweeners and sequences.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
        }

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (recycleAllByDefault.HasValue) defaultRecyclable = recycleAllByDefault.Value;
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            return new Init_();
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(() => getter(), v => setter(v), endValue, duration, Lerp.Float, (a, b) => a + b, (a, b) => Math.Abs(b - a));
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration, Lerp.Float, (a, b) => a + b, (a, b) => Math.Abs(b - a));
        }

        /// <summary>Kills the tweens whose target or id is the given object; with complete, sends them to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            if (targetOrId == null) return 0;
            foreach (var t in TweenManager.Active())
                if (t.active && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId))) { if (complete) t.Complete(); t.Kill(); n++; }
            return n;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after the delay (real time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence().DoAppendInterval(delay);
            s.onStepComplete = callback;
            s.isIndependentUpdate = ignoreTimeScale;
            return s;
        }
    }

    /// <summary>Unclamped interpolations of the tweened value types (eases may overshoot).</summary>
    static class Lerp
    {
        public static float Float(float a, float b, float t) { return a + (b - a) * t; }
        public static Vector2 Vector2(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
        public static Vector3 Vector3(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
        public static Color Color(Color a, Color b, float t) { return a + (b - a) * t; }
    }
}
