// Replacement for DOTween (DG.Tweening.TweenExtensions, TweenSettingsExtensions): written from the program's calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.isSequenced) return;
            if (complete) t.Complete();
            t.Kill();
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || !t.active || t.isSequenced) return;
            t.Reset();
            t.elapsedDelay = includeDelay ? 0f : t.delay;
            if (t.startupDone) t.ApplyCurrent();
            t.isPlaying = true;
        }
        public static bool IsPlaying(this Tween t) { return t != null && t.active && t.isPlaying; }

        /// <summary>For coroutines: waits while the tween is alive and not complete.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new WaitWhile(() => t != null && t.active && !t.isComplete); }
    }

    public static class TweenSettingsExtensions
    {
        static bool Open(Tween t) { return t != null && t.active; }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Open(t)) { t.easeType = ease; t.customEase = null; t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude; t.easePeriod = DOTween.defaultEasePeriod; }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (Open(t)) { t.easeType = ease; t.customEase = null; t.easeOvershootOrAmplitude = overshoot; }
            return t;
        }

        /// <summary>Eases by the curve (its time 0..1 to the progress).</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            // The curve is read at the raw progress, so only its 0..1 span counts; DOTween's own
            // curve ease scales the progress by the time of the curve's last key, so a curve
            // ending at time 2 is read across 0..2 there.
            if (Open(t)) { t.easeType = Ease.INTERNAL_Custom; t.customEase = animCurve == null ? (Func<float, float>)null : p => animCurve.Evaluate(p); }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (Open(t) && !t.isSequenced) t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (Open(t) && !t.isSequenced) { t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; t.loopType = loopType; }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Open(t) && !t.isSequenced) t.delay = delay;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (Open(t) && !t.startupDone) t.isRelative = isRelative;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (Open(t) && !t.startupDone) t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween { if (Open(t)) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (Open(t)) t.target = target; return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (Open(t)) t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onComplete = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (Open(t)) t.onRewind = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { return Open(s) ? s.DoAppend(t) : s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { return Open(s) ? s.DoAppendInterval(interval) : s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return Open(s) ? s.DoInsertCallback(s.duration, callback) : s; }
    }
}
