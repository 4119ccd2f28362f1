// Replacement for DOTween (DG.Tweening.ShortcutExtensions, ShortcutExtensions43, ShortcutExtensions46): the shortcut
// tweens that the program calls, on Transform, RectTransform, Graphic, Image, Text, CanvasGroup, SpriteRenderer, Material.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    static class Shortcut
    {
        internal static Tweener Float(object target, Func<float> get, Action<float> set, float end, float duration, bool snapping = false)
        {
            Action<float> s = snapping ? v => set((float)Math.Round(v)) : set;
            return new ValueTweener<float>(get, s, end, duration, Lerp.Float, (a, b) => a + b, (a, b) => Math.Abs(b - a)).SetTarget(target);
        }

        internal static Tweener Vec3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, bool snapping = false)
        {
            Action<Vector3> s = snapping ? v => set(new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z))) : set;
            return new ValueTweener<Vector3>(get, s, end, duration, Lerp.Vector3, (a, b) => a + b, (a, b) => (b - a).magnitude).SetTarget(target);
        }

        internal static Tweener Vec2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float duration, bool snapping = false)
        {
            Action<Vector2> s = snapping ? v => set(new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y))) : set;
            return new ValueTweener<Vector2>(get, s, end, duration, Lerp.Vector2, (a, b) => a + b, (a, b) => (b - a).magnitude).SetTarget(target);
        }

        internal static Tweener Color(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            return new ValueTweener<Color>(get, set, end, duration, Lerp.Color, (a, b) => a + b).SetTarget(target);
        }

        internal static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float end, float duration)
        {
            return Float(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, end, duration);
        }

        // Euler rotation: Fast takes the shortest way on each axis, FastBeyond360 the full way, the Add modes add.
        internal static Tweener Rotate(object target, Func<Vector3> get, Action<Quaternion> set, Vector3 end, float duration, RotateMode mode)
        {
            Func<Vector3, Vector3, float, Vector3> lerp;
            if (mode == RotateMode.Fast) lerp = (a, b, t) => a + new Vector3(Wrap(b.x - a.x), Wrap(b.y - a.y), Wrap(b.z - a.z)) * t;
            else if (mode == RotateMode.FastBeyond360) lerp = Lerp.Vector3;
            else lerp = (a, b, t) => a + b * t;
            return new ValueTweener<Vector3>(get, v => set(Quaternion.Euler(v)), end, duration, lerp, (a, b) => a + b, (a, b) => (b - a).magnitude).SetTarget(target);
        }

        static float Wrap(float d) { d %= 360f; if (d > 180f) d -= 360f; else if (d < -180f) d += 360f; return d; }

        // Punch and shake: offsets from the start value through decaying waypoints, back to the start at the end.
        internal static Tweener Waypoints(object target, Func<Vector3> get, Action<Vector3> set, Vector3[] tos, float duration, bool snapping = false)
        {
            Func<Vector3, Vector3, float, Vector3> lerp = (start, _, p) =>
            {
                if (p >= 1f) return start;
                if (p < 0f) p = 0f;
                float f = p * tos.Length;
                int k = Math.Min((int)f, tos.Length - 1);
                var from = k == 0 ? Vector3.zero : tos[k - 1];
                return start + from + (tos[k] - from) * (f - k);
            };
            Action<Vector3> s = snapping ? v => set(new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z))) : set;
            return new ValueTweener<Vector3>(get, s, Vector3.zero, duration, lerp).SetTarget(target).SetEase(Ease.Linear);
        }

        internal static Vector3[] Punch(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            float strength = punch.magnitude;
            int n = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / n;
            var tos = new Vector3[n];
            for (int i = 0; i < n - 1; i++)
            {
                if (i == 0) tos[i] = punch;
                else if (i % 2 != 0) tos[i] = -Clamp(punch, strength * Mathf.Clamp01(elasticity));
                else tos[i] = Clamp(punch, strength);
                strength -= decay;
            }
            tos[n - 1] = Vector3.zero;
            return tos;
        }

        internal static Vector3[] Shake(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut, bool in2D)
        {
            int n = Math.Max(2, (int)(vibrato * duration));
            var tos = new Vector3[n];
            float angle = UnityEngine.Random.value * 360f;
            for (int i = 0; i < n - 1; i++)
            {
                float k = fadeOut ? 1f - (float)i / n : 1f;
                angle = angle - 180f + (UnityEngine.Random.value * 2f - 1f) * randomness;
                float rad = angle * Mathf.Deg2Rad;
                var dir = new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), in2D ? 0f : UnityEngine.Random.value * 2f - 1f);
                tos[i] = new Vector3(dir.x * strength.x, dir.y * strength.y, dir.z * strength.z) * k;
            }
            tos[n - 1] = Vector3.zero;
            return tos;
        }

        static Vector3 Clamp(Vector3 v, float max) { float m = v.magnitude; return m > max && m > 0f ? v * (max / m) : v; }

        internal static int Visible(string s)
        {
            int n = 0;
            for (int i = 0; i < s.Length; i++) { if (s[i] == '<') { int c = s.IndexOf('>', i); if (c > i) { i = c; continue; } } n++; }
            return n;
        }

        // Text: the end text appears character by character over the start text (rich-text tags count as no characters).
        internal static string Reveal(string start, string end, float p, bool rich)
        {
            if (p >= 1f) return end;
            if (p <= 0f) return start;
            if (!rich)
            {
                int n = Math.Min(end.Length, (int)Math.Round(end.Length * p));
                return end.Substring(0, n) + (n < start.Length ? start.Substring(n) : "");
            }
            int want = (int)Math.Round(Visible(end) * p);
            var sb = new StringBuilder();
            for (int i = 0, v = 0; i < end.Length; i++)
            {
                if (end[i] == '<') { int c = end.IndexOf('>', i); if (c > i) { sb.Append(end, i, c - i + 1); i = c; continue; } }
                if (v++ >= want) continue;
                sb.Append(end[i]);
            }
            return sb.ToString();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Shortcut.Vec3(t, () => t.position, v => t.position = v, endValue, duration, snapping); }
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) { return Shortcut.Float(t, () => t.position.x, v => { var p = t.position; p.x = v; t.position = p; }, endValue, duration, snapping); }
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) { return Shortcut.Float(t, () => t.position.y, v => { var p = t.position; p.y = v; t.position = p; }, endValue, duration, snapping); }
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) { return Shortcut.Vec3(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, snapping); }
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) { return Shortcut.Float(t, () => t.localPosition.x, v => { var p = t.localPosition; p.x = v; t.localPosition = p; }, endValue, duration, snapping); }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) { return Shortcut.Float(t, () => t.localPosition.y, v => { var p = t.localPosition; p.y = v; t.localPosition = p; }, endValue, duration, snapping); }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) { return Shortcut.Vec3(t, () => t.localScale, v => t.localScale = v, endValue, duration); }
        public static Tweener DOScale(this Transform t, float endValue, float duration) { return DOScale(t, new Vector3(endValue, endValue, endValue), duration); }
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) { return Shortcut.Float(t, () => t.localScale.x, v => { var s = t.localScale; s.x = v; t.localScale = s; }, endValue, duration); }
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) { return Shortcut.Float(t, () => t.localScale.y, v => { var s = t.localScale; s.y = v; t.localScale = s; }, endValue, duration); }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Shortcut.Rotate(t, () => t.eulerAngles, q => t.rotation = q, endValue, duration, mode); }
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) { return Shortcut.Rotate(t, () => t.localEulerAngles, q => t.localRotation = q, endValue, duration, mode); }

        /// <summary>Turns by the given euler angles over the duration, adding to whatever else turns the object.</summary>
        public static Tweener DOBlendableLocalRotateBy(this Transform t, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            float done = 0f;
            return Shortcut.Float(t, () => 0f, v => { t.localRotation = t.localRotation * Quaternion.Euler(byValue * (v - done)); done = v; }, 1f, duration)
                .OnRewind(() => done = 0f);
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Shortcut.Waypoints(t, () => t.localScale, v => t.localScale = v, Shortcut.Punch(punch, duration, vibrato, elasticity), duration);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) { return Shortcut.Alpha(r, () => r.color, c => r.color = c, endValue, duration); }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) { return Shortcut.Vec2(t, () => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration, snapping); }
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) { return Shortcut.Vec2(t, () => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, snapping); }

        public static Tweener DOShakeAnchorPos(this RectTransform t, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Shortcut.Waypoints(t, () => t.anchoredPosition, v => t.anchoredPosition = v, Shortcut.Shake(new Vector3(strength, strength, 0f), duration, vibrato, randomness, fadeOut, true), duration, snapping);
        }

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) { return Shortcut.Color(g, () => g.color, c => g.color = c, endValue, duration); }
        public static Tweener DOFade(this Graphic g, float endValue, float duration) { return Shortcut.Alpha(g, () => g.color, c => g.color = c, endValue, duration); }
        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) { return Shortcut.Float(g, () => g.alpha, v => g.alpha = v, endValue, duration); }

        /// <summary>
        /// The scramble mode and the scramble characters are ignored here, so the text only
        /// reveals. DOTween fills the characters not yet revealed with scrambled ones.
        /// </summary>
        public static Tweener DOText(this Text t, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            endValue = endValue ?? "";
            return new ValueTweener<string>(() => t.text ?? "", v => t.text = v, endValue, duration, (a, b, p) => Shortcut.Reveal(a, b, p, richTextEnabled),
                null, (a, b) => richTextEnabled ? Shortcut.Visible(b) : b.Length).SetTarget(t);
        }
    }
}
