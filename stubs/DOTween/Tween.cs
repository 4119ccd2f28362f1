// Replacement for DOTween (DG.Tweening.Tween, Tweener, Sequence): written from the program's calls. Tweens move on the
// engine's frames (TweenManager): delay, then each loop's position runs through the ease; loops Restart, Yoyo, Incremental.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public object target;
        public object id;
        public float timeScale = 1f;
        public bool isIndependentUpdate;
        public TweenCallback onPlay, onRewind, onUpdate, onStepComplete, onComplete, onKill;
        internal TweenCallback onStart;

        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType = DOTween.defaultLoopType;
        internal Ease easeType = DOTween.defaultEaseType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude, easePeriod = DOTween.defaultEasePeriod;
        internal Func<float, float> customEase;
        internal bool isRelative, isSpeedBased, autoKill = DOTween.defaultAutoKill;

        internal bool active = true, isPlaying = true, isComplete, startupDone, playedOnce, isSequenced;
        internal float elapsedDelay, position;
        internal int completedLoops;

        protected Tween() { TweenManager.Add(this); }

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }
        internal float FullPosition { get { return completedLoops * duration + position; } }

        internal virtual void Startup() { }
        // Sets the state for a progress p (0..1) within the current loop, yoyo already applied.
        internal abstract void ApplyAt(float p);
        internal virtual void OnNewLoop() { }
        internal virtual void OnRewound() { }

        internal void ApplyCurrent()
        {
            float p = duration > 0f ? position / duration : 1f;
            if (loopType == LoopType.Yoyo && completedLoops % 2 == 1) p = 1f - p;
            ApplyAt(p);
        }

        internal float Eased(float p)
        {
            if (customEase != null) return customEase(p);
            return EaseCurve.Evaluate(easeType, p, easeOvershootOrAmplitude, easePeriod);
        }

        internal void Update(float dt)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            Advance(dt);
        }

        // Moves forward by dt, through loop ends (OnStepComplete) to completion (OnComplete, then kill if autoKill).
        internal void Advance(float dt)
        {
            if (!active || isComplete) return;
            if (!startupDone) { startupDone = true; Startup(); }
            if (!playedOnce)
            {
                playedOnce = true;
                if (onStart != null) onStart();
                if (onPlay != null) onPlay();
                if (!active) return;
            }
            float t = position + dt;
            while (true)
            {
                if (t < duration) { position = t; ApplyCurrent(); if (onUpdate != null) onUpdate(); return; }
                position = duration;
                ApplyCurrent();
                completedLoops++;
                if (onUpdate != null) onUpdate();
                if (loops >= 0 && completedLoops >= loops)
                {
                    isComplete = true;
                    isPlaying = false;
                    if (onStepComplete != null) onStepComplete();
                    if (onComplete != null) onComplete();
                    if (autoKill && !isSequenced) Kill();
                    return;
                }
                if (onStepComplete != null) onStepComplete();
                if (!active || duration <= 0f) return;
                t -= duration;
                position = 0f;
                OnNewLoop();
            }
        }

        // Places a nested tween at a local time of its parent sequence.
        internal void GotoLocal(float local)
        {
            if (local >= FullPosition && !(isComplete && local < FullDuration)) { Advance(local - FullPosition); return; }
            Reset();
            if (startupDone) ApplyCurrent();
            if (local > 0f) Advance(local);
        }

        internal void Reset()
        {
            position = 0f;
            completedLoops = 0;
            isComplete = false;
            OnRewound();
        }

        internal void Complete()
        {
            if (!active || isComplete || loops < 0) return;
            elapsedDelay = delay;
            if (!startupDone) { startupDone = true; Startup(); }
            Advance(FullDuration - FullPosition);
        }

        internal void Kill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            if (onKill != null) onKill();
            var seq = this as Sequence;
            if (seq != null) seq.KillNested();
        }
    }

    /// <summary>A tween of one value.</summary>
    public abstract class Tweener : Tween { }

    /// <summary>A tween that moves a value of type T from where it starts (read when it starts) to its end value.</summary>
    sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        readonly Func<T, T, float> distance;
        readonly T endSetting;
        T startValue, endValue, firstStart, firstEnd;

        public ValueTweener(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add = null, Func<T, T, float> distance = null)
        {
            this.getter = getter; this.setter = setter; this.lerp = lerp; this.add = add; this.distance = distance;
            endSetting = end;
            this.duration = duration;
        }

        internal override void Startup()
        {
            startValue = getter();
            // A relative end is added to the start only when an add function was given, and
            // speed-based timing needs a distance function; without them this stub treats the end
            // as absolute and the duration as seconds, whereas DOTween applies SetRelative and
            // SetSpeedBased to its numeric and vector tweens.
            endValue = isRelative && add != null ? add(startValue, endSetting) : endSetting;
            if (isSpeedBased && distance != null && duration > 0f) duration = distance(startValue, endValue) / duration;
            firstStart = startValue; firstEnd = endValue;
        }

        internal override void ApplyAt(float p) { setter(lerp(startValue, endValue, Eased(p))); }

        internal override void OnNewLoop()
        {
            // Without an add function, Incremental loops here replay the same start and end like
            // Restart, unlike DOTween, where each Incremental loop moves on by the tween's change.
            if (loopType != LoopType.Incremental || add == null) return;
            var next = lerp(startValue, endValue, 2f);
            startValue = endValue;
            endValue = next;
        }

        internal override void OnRewound() { startValue = firstStart; endValue = firstEnd; }
    }

    /// <summary>A timeline of tweens, intervals and callbacks.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();
        float lastTime, lastInsertAt;

        internal Sequence() { easeType = Ease.Linear; }

        internal Sequence DoInsert(float at, Tween t)
        {
            if (t == null || !t.active || t.isSequenced) return this;
            t.isSequenced = true;
            t.isPlaying = true;
            lastInsertAt = at;
            at += t.delay;
            t.delay = 0f; t.elapsedDelay = 0f;
            if (t.loops < 0) t.loops = 1;
            items.Add(new Item { at = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        internal Sequence DoAppend(Tween t) { return DoInsert(duration, t); }
        internal Sequence DoJoin(Tween t) { return DoInsert(lastInsertAt, t); }

        internal Sequence DoPrepend(Tween t)
        {
            if (t == null || !t.active || t.isSequenced) return this;
            Shift(t.delay + (t.loops < 0 ? t.duration : t.FullDuration));
            return DoInsert(0f, t);
        }

        internal Sequence DoAppendInterval(float interval) { duration += interval; return this; }
        internal Sequence DoPrependInterval(float interval) { Shift(interval); return this; }

        internal Sequence DoInsertCallback(float at, TweenCallback callback)
        {
            items.Add(new Item { at = at, callback = callback });
            duration = Math.Max(duration, at);
            return this;
        }

        void Shift(float by)
        {
            foreach (var i in items) i.at += by;
            duration += by;
        }

        internal override void ApplyAt(float p)
        {
            float time = p * duration;
            if (time < lastTime)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var it = items[i];
                    if (it.tween != null && it.tween.startupDone && time < it.at + it.tween.FullDuration) it.tween.GotoLocal(Math.Max(0f, time - it.at));
                    if (it.callback != null && it.at > time) it.fired = false;
                }
            }
            foreach (var it in items.ToArray())
            {
                if (!active) return;
                if (time < it.at) continue;
                if (it.tween != null) { if (!it.tween.isComplete || time < it.at + it.tween.FullDuration) it.tween.GotoLocal(time - it.at); }
                else if (!it.fired) { it.fired = true; if (it.callback != null) it.callback(); }
            }
            lastTime = time;
        }

        internal void KillNested()
        {
            foreach (var it in items) if (it.tween != null) it.tween.Kill();
        }
    }
}
