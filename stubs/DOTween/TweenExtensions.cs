// Stand-in for DOTween's tween settings and control extensions (DG.Tweening), written from the callers in src/.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && !t.killed)
                t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.killed && !t.isSequenced)
            {
                t.delay = delay;
                t.elapsedDelay = 0f;
                t.delayComplete = delay <= 0f;
            }
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && !t.killed)
                t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && !t.killed)
                t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && !t.killed)
                t.onComplete = action;
            return t;
        }

        // Swaps the ends: the target jumps to the given end value now and tweens back to where it was.
        public static T From<T>(this T t) where T : Tweener
        {
            if (t != null && !t.killed && !t.startupDone)
                t.From();
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && t != null)
                s.TryAdd(t, null);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && !s.startupDone && !s.killed)
                s.duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && callback != null)
                s.TryAdd(null, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
                t.Kill(complete);
        }

        /// <summary>
        /// Only clears isPlaying, unlike DOTween, which also fires the tween's OnPause callback
        /// when it pauses a playing tween.
        /// </summary>
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed)
                t.isPlaying = false;
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && !t.killed;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && !t.killed && t.isPlaying;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || t.killed)
                return 0f;
            return includeLoops ? t.FullDuration : t.duration;
        }

        // Time played over all loops, delay left out.
        public static float Elapsed(this Tween t)
        {
            if (t == null || t.killed)
                return 0f;
            return t.elapsed;
        }
    }
}
