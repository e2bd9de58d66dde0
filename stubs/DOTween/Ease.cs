// Stand-in for DOTween's easing (DG.Tweening.Ease and its curves), written from the callers in src/.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// Unlike DOTween's enum, this one has no Flash eases or internal values.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    internal static class EaseManager
    {
        // time and duration in seconds; returns the eased progress (may overshoot for Back/Elastic).
        public static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0f)
                return 1f;
            double t = Math.Min(1.0, Math.Max(0.0, time / duration));
            if (ease == Ease.Unset)
                ease = DOTween.defaultEaseType;
            if (ease <= Ease.Linear)
                return (float)t;
            int family = ((int)ease - (int)Ease.InSine) / 3;
            int kind = ((int)ease - (int)Ease.InSine) % 3;
            Func<double, double> f = In(family);
            double r;
            if (kind == 0)
                r = f(t);
            else if (kind == 1)
                r = 1 - f(1 - t);
            else
                r = t < 0.5 ? f(2 * t) / 2 : 1 - f(2 - 2 * t) / 2;
            return (float)r;
        }

        /// <summary>
        /// Back and Elastic have fixed shapes here; DOTween's EaseManager.Evaluate also takes
        /// overshoot-or-amplitude and period arguments that shape them.
        /// </summary>
        static Func<double, double> In(int family)
        {
            switch (family)
            {
                case 0: return t => 1 - Math.Cos(t * Math.PI / 2);
                case 1: return t => t * t;
                case 2: return t => t * t * t;
                case 3: return t => t * t * t * t;
                case 4: return t => t * t * t * t * t;
                case 5: return t => t <= 0 ? 0 : Math.Pow(2, 10 * t - 10);
                case 6: return t => 1 - Math.Sqrt(1 - t * t);
                case 7: return t => t <= 0 ? 0 : t >= 1 ? 1 : -Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3);
                case 8: return t => 2.70158 * t * t * t - 1.70158 * t * t;
                default: return t => 1 - BounceOut(1 - t);
            }
        }

        static double BounceOut(double t)
        {
            const double n = 7.5625, d = 2.75;
            if (t < 1 / d)
                return n * t * t;
            if (t < 2 / d)
                return n * (t -= 1.5 / d) * t + 0.75;
            if (t < 2.5 / d)
                return n * (t -= 2.25 / d) * t + 0.9375;
            return n * (t -= 2.625 / d) * t + 0.984375;
        }
    }
}
