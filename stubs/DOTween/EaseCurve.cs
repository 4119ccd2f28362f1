// Replacement for DOTween (easing): the standard ease equations, over a 0..1 progress.
using System;

namespace DG.Tweening
{
    static class EaseCurve
    {
        const float PiOver2 = (float)(Math.PI / 2), Pi = (float)Math.PI, TwoPi = (float)(Math.PI * 2);

        public static float Evaluate(Ease ease, float t, float overshoot, float period)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: t *= 2f; if (t < 1f) return 0.5f * t * t; t -= 1f; return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.InOutCubic: t *= 2f; if (t < 1f) return 0.5f * t * t * t; t -= 2f; return 0.5f * (t * t * t + 2f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: t -= 1f; return -(t * t * t * t - 1f);
                case Ease.InOutQuart: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t; t -= 2f; return -0.5f * (t * t * t * t - 2f);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: t -= 1f; return t * t * t * t * t + 1f;
                case Ease.InOutQuint: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t * t; t -= 2f; return 0.5f * (t * t * t * t * t + 2f);
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0f || t == 1f) return t;
                    t *= 2f; if (t < 1f) return 0.5f * (float)Math.Pow(2, 10 * (t - 1f));
                    return 0.5f * (2f - (float)Math.Pow(2, -10 * (t - 1f)));
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
                case Ease.InOutCirc: t *= 2f; if (t < 1f) return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f); t -= 2f; return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
                case Ease.InBack: return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack: t -= 1f; return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                case Ease.InOutBack:
                    { float s = overshoot * 1.525f; t *= 2f; if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s)); t -= 2f; return 0.5f * (t * t * ((s + 1f) * t + s) + 2f); }
                case Ease.InElastic: return 1f - Elastic(1f - t, overshoot, period);
                case Ease.OutElastic: return Elastic(t, overshoot, period);
                case Ease.InOutElastic: return t < 0.5f ? 0.5f * (1f - Elastic(1f - 2f * t, overshoot, period)) : 0.5f * Elastic(2f * t - 1f, overshoot, period) + 0.5f;
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                default: return t; // Unset, the Flash family and a custom curve without its curve: linear
            }
        }

        // Out-elastic over 0..1: amplitude from the overshoot setting (at least 1), period 0.3 unless set.
        static float Elastic(float t, float amplitude, float period)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            if (period <= 0f) period = 0.3f;
            float s;
            if (amplitude < 1f) { amplitude = 1f; s = period / 4f; }
            else s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * TwoPi / period) + 1f;
        }

        static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }
}
