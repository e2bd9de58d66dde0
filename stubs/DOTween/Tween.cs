// Stand-in for DOTween's core (DG.Tweening: DOTween, Tween, Tweener, Sequence), written from the callers in src/.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // Hidden driver that advances every running tween once per frame.
    internal class DOTweenComponent : MonoBehaviour
    {
        float lastUnscaled = -1f;

        void Update()
        {
            // Every tween advances in this Update; DOTween's Late, Fixed and Manual update types
            // are not available in this stub.
            float now = Time.unscaledTime;
            float unscaled = lastUnscaled < 0f ? Time.deltaTime : Mathf.Max(0f, now - lastUnscaled);
            lastUnscaled = now;
            DOTween.Tick(Time.deltaTime, unscaled);
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast }

    /// <summary>
    /// DOTween also has a CubicBezier path type, which is missing here.
    /// </summary>
    public enum PathType { Linear, CatmullRom }

    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;

        static readonly List<Tween> running = new List<Tween>();
        static DOTweenComponent driver;

        public static Sequence Sequence()
        {
            return Register(new Sequence());
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Register(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Register(new TweenerCore<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Register(new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped));
        }

        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration)
        {
            // Here the end is a Quaternion reached by slerp; DOTween's Quaternion overload of To
            // takes its end as Euler angles in a Vector3.
            return Register(new TweenerCore<Quaternion>(getter, setter, endValue, duration, Quaternion.SlerpUnclamped));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Register(new TweenerCore<Color>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));
        }

        // Virtual tween: drives a setter from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float v = startValue;
            var t = new TweenerCore<float>(() => v, x => { v = x; setter(x); }, endValue, duration, (a, b, p) => a + (b - a) * p);
            t.SetStart(startValue);
            return Register(t);
        }

        internal static T Register<T>(T t) where T : Tween
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            running.Add(t);
            return t;
        }

        internal static void Unregister(Tween t)
        {
            running.Remove(t);
        }

        internal static List<Tween> Find(Func<Tween, bool> match)
        {
            var list = new List<Tween>();
            foreach (var t in running)
            {
                if (!t.killed && match(t))
                    list.Add(t);
            }
            return list;
        }

        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in running.ToArray())
            {
                if (t.killed || t.isSequenced || !t.isPlaying)
                    continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.Kill(false);
                    continue;
                }
                // No global or per-tween time scale is applied to dt here, unlike DOTween, which
                // has DOTween.timeScale and Tween.timeScale.
                float dt = t.unscaled ? unscaledDeltaTime : deltaTime;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay)
                        continue;
                    dt = t.elapsedDelay - t.delay;
                    t.delayComplete = true;
                }
                try
                {
                    t.Goto(t.elapsed + dt, true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill(false);
                    continue;
                }
                if (t.isComplete && t.autoKill && !t.killed)
                    t.Kill(false);
            }
        }
    }

    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool unscaled;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool killed;
        internal bool startupDone;
        internal bool delayComplete = true;
        internal bool playedOnce;
        internal bool isSequenced;
        internal bool fromUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback onStart;
        internal TweenCallback onKill;
        internal TweenCallback onStepComplete;

        // Elapsed time over all loops, without the delay.
        public float fullPosition
        {
            get { return elapsed; }
            set { Goto(value, false); }
        }

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        int LoopsDone(float at)
        {
            if (loops >= 0 && at >= FullDuration)
                return loops;
            return duration > 0f ? (int)(at / duration) : 0;
        }

        internal void Goto(float to, bool fromUpdate)
        {
            this.fromUpdate = fromUpdate;
            to = Mathf.Clamp(to, 0f, FullDuration);
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (fromUpdate && !playedOnce)
            {
                playedOnce = true;
                onStart?.Invoke();
            }
            int before = LoopsDone(elapsed);
            elapsed = to;
            bool done = loops >= 0 && to >= FullDuration;
            int now = LoopsDone(to);
            int loopIndex = done ? Math.Max(0, loops - 1) : now;
            float pos = done ? duration : to - now * duration;
            // Only Yoyo changes the position; Incremental loops replay like Restart in this stub,
            // whereas DOTween shifts each Incremental loop by the whole change of the previous
            // one.
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1)
                pos = duration - pos;
            Apply(duration > 0f ? pos / duration : 1f, pos, loopIndex);
            if (!done)
                isComplete = false;
            for (int i = before; i < now && !killed; i++)
                onStepComplete?.Invoke();
            if (done && !isComplete)
            {
                isComplete = true;
                isPlaying = false;
                onComplete?.Invoke();
            }
        }

        internal abstract void Startup();

        // progress: 0..1 through one loop; position: seconds into the loop.
        internal abstract void Apply(float progress, float position, int loopIndex);

        internal virtual void Kill(bool complete)
        {
            if (killed)
                return;
            if (complete)
                Complete();
            if (killed)
                return;
            killed = true;
            isPlaying = false;
            DOTween.Unregister(this);
            onKill?.Invoke();
        }

        internal void Complete()
        {
            if (killed || isComplete || loops < 0)
                return;
            delayComplete = true;
            Goto(FullDuration, false);
            if (autoKill && !isSequenced)
                Kill(false);
        }

        internal void Play()
        {
            if (!killed && !isComplete)
                isPlaying = true;
        }

        internal void Rewind(bool includeDelay)
        {
            if (killed)
                return;
            isPlaying = false;
            if (startupDone)
                Goto(0f, false);
            isComplete = false;
            if (includeDelay)
            {
                elapsedDelay = 0f;
                delayComplete = delay <= 0f;
            }
        }

        internal void Restart(bool includeDelay)
        {
            if (killed)
                return;
            Rewind(includeDelay);
            isPlaying = true;
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void From();
    }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T start;
        T end;
        bool hasStart;

        public TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = Mathf.Max(0f, duration);
            this.lerp = lerp;
        }

        internal void SetStart(T value)
        {
            start = value;
            hasStart = true;
        }

        internal override void Startup()
        {
            if (!hasStart)
                SetStart(getter());
        }

        internal override void From()
        {
            T current = getter();
            SetStart(end);
            end = current;
            setter(start);
        }

        internal override void Apply(float progress, float position, int loopIndex)
        {
            setter(lerp(start, end, EaseManager.Evaluate(ease, position, duration)));
        }
    }

    public sealed class Sequence : Tween
    {
        class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        readonly List<Item> items = new List<Item>();
        float lastPosition = -1f;
        int lastLoop = -1;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal bool TryAdd(Tween t, TweenCallback callback)
        {
            if (startupDone || killed)
            {
                Debug.LogError("DOTween: a Sequence can only take new elements before it starts");
                return false;
            }
            if (t != null)
            {
                if (t.killed || t.isSequenced)
                    return false;
                t.isSequenced = true;
                DOTween.Unregister(t);
                items.Add(new Item { at = duration + t.delay, tween = t });
                t.delay = 0f;
                t.delayComplete = true;
                if (t.loops >= 0)
                    duration = Math.Max(duration, items[items.Count - 1].at + t.FullDuration);
            }
            else
            {
                items.Add(new Item { at = duration, callback = callback });
            }
            return true;
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float progress, float position, int loopIndex)
        {
            if (loopIndex != lastLoop)
            {
                lastLoop = loopIndex;
                lastPosition = -1f;
            }
            float at = EaseManager.Evaluate(ease, position, duration) * duration;
            foreach (var item in items.ToArray())
            {
                if (killed)
                    return;
                if (item.tween != null)
                {
                    // A sequence at or past a tween's end puts it at its end, whatever the rounding, so it completes.
                    if (at >= item.at || item.tween.startupDone)
                        item.tween.Goto(at >= item.at + item.tween.FullDuration ? item.tween.FullDuration : Mathf.Clamp(at - item.at, 0f, item.tween.FullDuration), fromUpdate);
                }
                else if (fromUpdate && lastPosition < item.at && item.at <= at)
                {
                    item.callback?.Invoke();
                }
            }
            lastPosition = fromUpdate || at > 0f ? at : -1f;
        }

        internal override void Kill(bool complete)
        {
            if (killed)
                return;
            base.Kill(complete);
            foreach (var item in items)
            {
                if (item.tween != null)
                    item.tween.Kill(false);
            }
        }
    }
}
